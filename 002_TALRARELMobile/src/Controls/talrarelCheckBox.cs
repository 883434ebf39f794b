/*
 * Draws a checkbox or radio button as an icon glyph inside a talrarelIcon placed next to a caption
 * label. Tapping either the icon or the caption goes through OnToggled, which flips IsChecked and
 * raises both the base ValueChanged event and the internal Toggled event. The icons and colours in
 * use live in private fields mirrored from bindable properties. Each public setter and each
 * property-changed callback writes its field and then reassigns IsChecked to itself, which redraws
 * the glyph. CheckBoxType picks the default icon pair, and ApplyTheme can then replace it with
 * themed values when theming is switched on.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelCheckBox : talrarelBaseInput
    {
        /// <summary>
        /// The getter reads the icon control rather than the bindable value. When disabled, the
        /// caption tap recognizer is removed so the caption cannot toggle the box. The Contains
        /// checks stop the recognizer being added twice.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(talrarelCheckBox), true, BindingMode.OneWay, propertyChanged: OnIsEnabledChanged);
        public bool IsEnabled
        {
            get { return checkBoxControl.IsEnabled; }
            set { checkBoxControl.IsEnabled = value; SetValue(IsEnabledProperty, value);  if (value) { if (tapGestureCaption != null && !labelCaption.GestureRecognizers.Contains(tapGestureCaption)) { labelCaption.GestureRecognizers.Add(tapGestureCaption); } } else { if (tapGestureCaption != null && labelCaption.GestureRecognizers.Contains(tapGestureCaption)) { labelCaption.GestureRecognizers.Remove(tapGestureCaption); } } }
        }

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(talrarelCheckBox), false, BindingMode.OneWay, propertyChanged: OnIsCheckedChanged);
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            // inputValue holds "True" or "False", the text form of the state. The icon and colour
            // are chosen from the checked or unchecked pair kept in the fields.
            set { isChecked = value; inputValue = isChecked.ToString(); SetValue(IsCheckedProperty, value);
                if (isChecked) { checkBoxControl.Icon = iconChecked; checkBoxControl.IconColor = colorChecked; }
                else  { checkBoxControl.Icon = iconUnchecked; checkBoxControl.IconColor = colorUnchecked; }
            }
        }

        /// <summary>
        /// Default glyph size is 16, applied to the icon's IconSize.
        /// </summary>
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(talrarelCheckBox), Convert.ToDouble(16), BindingMode.OneWay, propertyChanged: OnSizeChanged);
        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { checkBoxControl.IconSize = value; SetValue(SizeProperty, value); }
        }

        public static readonly BindableProperty IconCheckedProperty = BindableProperty.Create(nameof(IconChecked), typeof(IconSet), typeof(talrarelCheckBox), IconSet.md_Check_Box, BindingMode.OneWay, propertyChanged: OnIconCheckedChanged);
        public IconSet IconChecked
        {
            get { return (IconSet)GetValue(IconCheckedProperty); }
            // Reassigning IsChecked to its current value redraws, so a new checked icon shows at
            // once if the box is checked and is stored for later if not.
            set { iconChecked = value; IsChecked = isChecked; SetValue(IconCheckedProperty, value); }
        }

        public static readonly BindableProperty IconUncheckedProperty = BindableProperty.Create(nameof(IconUnchecked), typeof(IconSet), typeof(talrarelCheckBox), IconSet.md_Check_Box_Outline_Blank, BindingMode.OneWay, propertyChanged: OnIconUncheckedChanged);
        public IconSet IconUnchecked
        {
            get { return (IconSet)GetValue(IconUncheckedProperty); }
            set { iconUnchecked = value; IsChecked = isChecked; SetValue(IconUncheckedProperty, value); }
        }

        public static readonly BindableProperty ColorCheckedProperty = BindableProperty.Create(nameof(ColorChecked), typeof(Color), typeof(talrarelCheckBox), Color.Default, BindingMode.OneWay, propertyChanged: OnColorCheckedChanged);
        public Color ColorChecked
        {
            get { return (Color)GetValue(ColorCheckedProperty); }
            set { colorChecked = value; IsChecked = isChecked; SetValue(ColorCheckedProperty, value); }
        }

        public static readonly BindableProperty ColorUncheckedProperty = BindableProperty.Create(nameof(ColorUnchecked), typeof(Color), typeof(talrarelCheckBox), Color.Default, BindingMode.OneWay, propertyChanged: OnColorUncheckedChanged);
        public Color ColorUnchecked
        {
            get { return (Color)GetValue(ColorUncheckedProperty); }
            set { colorUnchecked = value; IsChecked = isChecked; SetValue(ColorUncheckedProperty, value); }
        }

        public enum CheckBoxTypes
        {
            CheckBox,
            RadioButton
        }

        /// <summary>
        /// Switching type resets both icons to that type's defaults, redraws, and then reapplies
        /// the theme for the new type. Custom icons set before the type change are replaced.
        /// </summary>
        public CheckBoxTypes CheckBoxType
        {
            get { return checkBoxType; }
            set
            {
                checkBoxType = value;
                switch (checkBoxType)
                {
                    case CheckBoxTypes.CheckBox:
                        iconChecked = IconSet.md_Check_Box;
                        iconUnchecked = IconSet.md_Check_Box_Outline_Blank;
                        break;
                    case CheckBoxTypes.RadioButton:
                        iconChecked = IconSet.md_Radio_Button_Checked;
                        iconUnchecked = IconSet.md_Radio_Button_Unchecked;
                        break;
                }
                IsChecked = isChecked;
                ApplyTheme();
            }
        }

        /// <summary>
        /// Free-form string with no change callback, for callers to attach their own data.
        /// </summary>
        public static readonly BindableProperty TagProperty = BindableProperty.Create(nameof(Tag), typeof(string), typeof(talrarelCheckBox), "", BindingMode.OneWay);
        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        /// <summary>
        /// The icon and colour currently used for drawing, read by every redraw. Initial values
        /// match the bindable defaults.
        /// </summary>
        IconSet iconChecked = IconSet.md_Check_Box;
        IconSet iconUnchecked = IconSet.md_Check_Box_Outline_Blank;
        Color colorChecked = Color.Default;
        Color colorUnchecked = Color.Default;

        /// <summary>
        /// Created once in the constructor so that the same instance can be removed from and
        /// re-added to the caption.
        /// </summary>
        readonly TapGestureRecognizer tapGestureCaption;
        readonly talrarelIcon checkBoxControl;
        /// <summary>
        /// Copy of the checked state that redraws rely on, because the IsChecked getter reads the
        /// bindable store instead.
        /// </summary>
        bool isChecked;
        CheckBoxTypes checkBoxType;

        /// <summary>
        /// Raised after the base ValueChanged event, with the same arguments.
        /// </summary>
        internal event EventHandler<ValueChangedEventArgs> Toggled;

        /// <summary>
        /// The icon control and the tap recognizer must exist before CheckBoxType is set, because
        /// that setter redraws through checkBoxControl. Setting the type also runs ApplyTheme, so
        /// the theme is applied once there and once more at the end.
        /// </summary>
        public talrarelCheckBox()
        {
            checkBoxControl = new talrarelIcon("FontAwesome_Pro_Regular.otf") { BackgroundColor = Color.Transparent, BorderColor = Color.Transparent, IconColor = Color.Black };
            checkBoxControl.IconClicked += (o, e) => OnToggled(this, e);
            tapGestureCaption = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGestureCaption.Tapped += (o, e) => OnToggled(this, e);
            labelCaption.GestureRecognizers.Add(tapGestureCaption);
            CheckBoxType = CheckBoxTypes.CheckBox;
            IsChecked = false;
            inputValue = IsChecked.ToString();
            input.Children.Add(checkBoxControl);
            HorizontalOptions = LayoutOptions.Start;
            ApplyTheme();
        }

        /// <summary>
        /// Captures the old state before flipping it. For an unchecked box, oValue is "False" and
        /// nValue is "True". Sender is always the checkbox itself, because both wiring lambdas pass
        /// this.
        /// </summary>
        internal virtual void OnToggled(object sender, EventArgs e)
        {
            var args = new ValueChangedEventArgs { oValue = IsChecked.ToString() };
            IsChecked = !IsChecked;
            inputValue = IsChecked.ToString();
            args.nValue = IsChecked.ToString();
            RaiseEvent(sender, args, talrarelBaseInputEvents.ValueChanged);
            Toggled?.Invoke(this, args);
        }

        /// <summary>
        /// Runs when IsEnabled changes through a binding. It repeats the setter's work so that the
        /// icon control and the caption recognizer match the new value.
        /// </summary>
        static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var checkbox = bindable as talrarelCheckBox;
            if (newValue != null && checkbox != null)
            {
                checkbox.IsEnabled = (bool)newValue;
                if (checkbox.IsEnabled)
                {
                    if (checkbox.tapGestureCaption != null && !checkbox.labelCaption.GestureRecognizers.Contains(checkbox.tapGestureCaption)) { checkbox.labelCaption.GestureRecognizers.Add(checkbox.tapGestureCaption); }
                }
                else
                {
                    if (checkbox.tapGestureCaption != null && checkbox.labelCaption.GestureRecognizers.Contains(checkbox.tapGestureCaption)) { checkbox.labelCaption.GestureRecognizers.Remove(checkbox.tapGestureCaption); }
                }
            }
        }

        /// <summary>
        /// Mirrors the IsChecked setter for changes that arrive through a binding or style, which
        /// skip the CLR setter. It updates the field, inputValue and the glyph.
        /// </summary>
        static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var checkbox = bindable as talrarelCheckBox;
            if (newValue != null && checkbox != null)
            {
                checkbox.isChecked = (bool)newValue;
                checkbox.inputValue = checkbox.isChecked.ToString();
                if (checkbox.isChecked)
                {
                    checkbox.checkBoxControl.Icon = checkbox.iconChecked; 
                    checkbox.checkBoxControl.IconColor = checkbox.colorChecked; 
                }
                else
                {
                    checkbox.checkBoxControl.Icon = checkbox.iconUnchecked; 
                    checkbox.checkBoxControl.IconColor = checkbox.colorUnchecked; 
                }
            }
        }

        /// <summary>
        /// Applies a Size set through a binding to the glyph size.
        /// </summary>
        static void OnSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var icon = (bindable as talrarelCheckBox).checkBoxControl;
            if (newValue != null && icon != null) { icon.IconSize = (double)newValue; }
        }

        static void OnIconCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var checkbox = bindable as talrarelCheckBox;
            // Like the other icon and colour callbacks, this stores the new value in the drawing
            // field and then redraws by reassigning IsChecked.
            if (newValue != null && checkbox != null) { checkbox.iconChecked = (IconSet)newValue; checkbox.IsChecked = checkbox.isChecked; }
        }

        static void OnIconUncheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var checkbox = bindable as talrarelCheckBox;
            if (newValue != null && checkbox != null) { checkbox.iconUnchecked = (IconSet)newValue; checkbox.IsChecked = checkbox.isChecked; }
        }

        static void OnColorCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var checkbox = bindable as talrarelCheckBox;
            if (newValue != null && checkbox != null) { checkbox.colorChecked = (Color)newValue; checkbox.IsChecked = checkbox.isChecked; }
        }

        static void OnColorUncheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var checkbox = bindable as talrarelCheckBox;
            if (newValue != null && checkbox != null) { checkbox.colorUnchecked = (Color)newValue; checkbox.IsChecked = checkbox.isChecked; }
        }

        /// <summary>
        /// Forwarded to the inner icon control, so the identifier sits on the tappable glyph.
        /// </summary>
        public string AccessibilityID
        {
            get { return checkBoxControl.AccessibilityID; }
            set { checkBoxControl.AccessibilityID = value; }
        }

        /// <summary>
        /// Does nothing unless the global theme flag is on. Each theme string that is not blank
        /// overrides one setting, and blank ones keep the current value. Icon names are turned into
        /// IconSet values, and colours are resolved through Theme.GetColor. Sizes are parsed with
        /// the invariant culture, so "16.5" reads the same on any device locale. Every icon and
        /// colour setter redraws right away.
        /// </summary>
        void ApplyTheme()
        {
            if (talrarelConfigurations.ApplyTheme)
            {
                switch (checkBoxType)
                {
                    case CheckBoxTypes.CheckBox:
                        // Settings for the plain checkbox type; the caption font size is set
                        // directly on the caption label.
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.IconUnchecked)) { IconUnchecked = Util.GetEnum<IconSet>(Theme.talrarelStyle.CheckBox.CheckBoxValues.IconUnchecked); }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.IconChecked)) { IconChecked = Util.GetEnum<IconSet>(Theme.talrarelStyle.CheckBox.CheckBoxValues.IconChecked); }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.Size)) { Size = double.Parse(Theme.talrarelStyle.CheckBox.CheckBoxValues.Size, System.Globalization.CultureInfo.InvariantCulture); }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.ColorChecked)) { ColorChecked = Theme.GetColor(Theme.talrarelStyle.CheckBox.CheckBoxValues.ColorChecked); }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.ColorUnchecked)) { ColorUnchecked = Theme.GetColor(Theme.talrarelStyle.CheckBox.CheckBoxValues.ColorUnchecked); }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.CaptionFontSize)) { labelCaption.FontSize = double.Parse(Theme.talrarelStyle.CheckBox.CheckBoxValues.CaptionFontSize, System.Globalization.CultureInfo.InvariantCulture); }
                        break;
                    case CheckBoxTypes.RadioButton:
                        // Same settings read from the radio-button section of the theme.
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.IconUnchecked)) { IconUnchecked = Util.GetEnum<IconSet>(Theme.talrarelStyle.CheckBox.RadioButtonValues.IconUnchecked); }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.IconChecked)) { IconChecked = Util.GetEnum<IconSet>(Theme.talrarelStyle.CheckBox.RadioButtonValues.IconChecked); }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.Size)) { Size = double.Parse(Theme.talrarelStyle.CheckBox.RadioButtonValues.Size, System.Globalization.CultureInfo.InvariantCulture); }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.ColorChecked)) { ColorChecked = Theme.GetColor(Theme.talrarelStyle.CheckBox.RadioButtonValues.ColorChecked); }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.ColorUnchecked)) { ColorUnchecked = Theme.GetColor(Theme.talrarelStyle.CheckBox.RadioButtonValues.ColorUnchecked); }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.CaptionFontSize)) { labelCaption.FontSize = double.Parse(Theme.talrarelStyle.CheckBox.RadioButtonValues.CaptionFontSize, System.Globalization.CultureInfo.InvariantCulture); }
                        break;
                }
            }
        }
    }
}
