/*
 * Extends the time picker so it can hold "no time": NullableTime is the bound value, and it is
 * copied into the base Time only when it has a value. AssignValue turns an incoming string into
 * that state, stores formatted text in InputValue and then raises ValueChanged with the old and
 * new strings. Dismiss only raises DismissPickerHandler; any handling of it lives with the
 * handlers.
 */
using System;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    class talrarelBaseTimePicker : TimePicker
    {
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public event EventHandler DismissPickerHandler;

        public TextAlignment HorizontalTextAlignment { get; set; }
        public string InputValue { get; set; }

        static readonly BindableProperty HasFocusedProperty =
                BindableProperty.Create(
                    nameof(HasFocus),
                    typeof(bool),
                    typeof(talrarelBaseDatePicker), default(bool),
                                        BindingMode.TwoWay);

        internal bool HasFocus
        {
            get { return (bool)GetValue(HasFocusedProperty); }
            set { SetValue(HasFocusedProperty, value); }
        }

        public static readonly BindableProperty NullableTimeProperty =
                BindableProperty.Create(
                    nameof(NullableTime),
                    typeof(TimeSpan?),
                    typeof(talrarelBaseTimePicker),
                    null,
                    BindingMode.TwoWay,
                    propertyChanged: (bindable, oldValue, newValue) => ((talrarelBaseTimePicker)bindable).UpdateTime());

        public TimeSpan? NullableTime
        {
            get
            {
                return (TimeSpan?)GetValue(NullableTimeProperty);
            }
            set
            {
                // Skipping an equal value avoids a redundant SetValue; when the value does change,
                // both this explicit call and the property-changed callback run UpdateTime, which
                // is harmless because copying the same time twice gives the same result.
                if (value != NullableTime)
                {
                    SetValue(NullableTimeProperty, value);
                    UpdateTime();
                }
            }
        }

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(
                nameof(Placeholder),
                typeof(string),
                typeof(talrarelBaseTimePicker),
                string.Empty,
                BindingMode.OneWay);

        public string Placeholder
        {
            get
            {
                return (string)GetValue(PlaceholderProperty);
            }
            set
            {
                SetValue(PlaceholderProperty, value);
            }
        }

        public static readonly BindableProperty PlaceholderTextColorProperty =
        BindableProperty.Create(
            nameof(PlaceholderTextColor),
            typeof(Color),
            typeof(talrarelBaseTimePicker),
            Color.Default,
            BindingMode.OneWay);

        public Color PlaceholderTextColor
        {
            get
            {
                return (Color)GetValue(PlaceholderTextColorProperty);
            }
            set
            {
                SetValue(PlaceholderTextColorProperty, value);
            }
        }

        public bool IsBorderLess { get; set; }

        public string AccessibilityID { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            UpdateTime();
        }

        /// <summary>
        /// A null NullableTime leaves the base Time at its last value, so clearing the nullable
        /// time never resets what the base picker holds.
        /// </summary>
        private void UpdateTime()
        {
            if (this.NullableTime.HasValue)
            {
                this.Time = this.NullableTime.Value;
            }
        }

        internal void OnValueChanged(ValueChangedEventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only NewValue decides the branch: null, empty or whitespace clears both NullableTime and
        /// InputValue; anything else adopts the picker's current Time, not the parsed string.
        /// </summary>
        internal void AssignValue(string OldValue, string NewValue)
        {
            if (string.IsNullOrWhiteSpace(NewValue))
            {
                this.NullableTime = null;
                this.InputValue = "";
            }
            else
            {
                this.NullableTime = this.Time;
                // Adds the time to today's date so the standard date format string applies; for
                // example 14:30 with Format "HH:mm" gives "14:30".
                this.InputValue = DateTime.Today.Add(this.Time).ToString(this.Format);
            }
            this.OnValueChanged(new ValueChangedEventArgs { oValue = OldValue, nValue = NewValue });
        }

        public void Dismiss()
        {
            DismissPickerHandler?.Invoke(this, null);
        }
    }
}
