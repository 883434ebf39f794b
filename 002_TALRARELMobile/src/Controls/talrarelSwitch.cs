/*
 * Wraps a Xamarin Switch in the base input and keeps its last value as text in inputValue. On each
 * toggle it reports the old and new text through the base ValueChanged event, then through
 * Toggled. Tapping the caption flips the switch.
 */
using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// An on/off switch with a caption; IsToggled changes (by the user or the code) raise ValueChanged and Toggled.
    /// </summary>
    public class talrarelSwitch : talrarelBaseInput
    {
        readonly Switch switchControl;

        public event EventHandler<ValueChangedEventArgs> Toggled;

        public bool IsToggled
        {
            get { return switchControl.IsToggled; }
            set { switchControl.IsToggled = value; }
        }

        public talrarelSwitch()
        {
            switchControl = new Switch { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
            switchControl.Toggled += OnToggled;
            TapGestureRecognizer tapGestureCaption = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The caption tap goes through IsToggled, so it reaches OnToggled and raises the same
            // events as a direct flip.
            tapGestureCaption.Tapped += (o, e) => IsToggled = !IsToggled;
            labelCaption.GestureRecognizers.Add(tapGestureCaption);
            // inputValue starts as "False", so the first toggle reports oValue "False" and nValue
            // "True".
            inputValue = IsToggled.ToString();
            input.Children.Add(switchControl);
        }

        void OnToggled(object sender, ToggledEventArgs e)
        {
            var args = new ValueChangedEventArgs { oValue = inputValue, nValue = e.Value.ToString() };
            // inputValue is updated before the events are raised, so handlers that read it see the
            // new value.
            inputValue = args.nValue;
            RaiseEvent(this, args, talrarelBaseInputEvents.ValueChanged);
            Toggled?.Invoke(this, args);
        }
    }
}
