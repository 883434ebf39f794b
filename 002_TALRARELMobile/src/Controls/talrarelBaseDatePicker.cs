/*
 * Extends the platform DatePicker so that a date can be left empty. Alongside the picker's own
 * Date it keeps a nullable NullableDate, a formatted InputValue text and bindable placeholder
 * settings. AssignValue is the single step that brings these in line with Date and then raises
 * ValueChanged. Dismiss only raises an event for listeners to close the picker.
 */
using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    internal class talrarelBaseDatePicker : DatePicker
    {
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public event EventHandler DismissPickerHandler;

        /// <summary>
        /// Date text defaults to month/day/year with two-digit month and day and a four-digit year;
        /// both InputValue and the displayed date use Format.
        /// </summary>
        public talrarelBaseDatePicker() { Format = "MM/dd/yyyy"; }

        public TextAlignment HorizontalTextAlignment { get; set; }

        public string InputValue { get; set; }

        /// <summary>
        /// Private bindable backing for the internal focus flag, default false.
        /// </summary>
        private static readonly BindableProperty HasFocusedProperty = BindableProperty.Create(nameof(HasFocus), typeof(bool), typeof(talrarelBaseDatePicker), false);
        internal bool HasFocus
        {
            get { return (bool)GetValue(HasFocusedProperty); }
            set { SetValue(HasFocusedProperty, value); }
        }

        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(propertyName: "NullableDate", returnType: typeof(DateTime?), declaringType: typeof(talrarelBaseDatePicker), defaultValue: null);
        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            // Only calls SetValue when the value actually changes, so assigning an equal date does
            // not notify bindings.
            set { if (value != NullableDate) SetValue(NullableDateProperty, value); }
        }

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(propertyName: "Placeholder", returnType: typeof(string), declaringType: typeof(talrarelBaseDatePicker), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create(propertyName: "PlaceholderTextColor", returnType: typeof(Color), declaringType: typeof(talrarelBaseDatePicker), defaultValue: Color.Default, defaultBindingMode: BindingMode.TwoWay);
        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }

        public bool IsBorderLess { get; set; }

        public string AccessibilityID { get; set; }

        internal void OnValueChanged(ValueChangedEventArgs e) { ValueChanged?.Invoke(this, e); }
        /// <summary>
        /// A blank NewValue clears the picker's date, giving null and empty text. Otherwise the
        /// current Date is copied and formatted with Format. Listeners then get the raw old and new
        /// strings.
        /// </summary>
        internal void AssignValue(string OldValue, string NewValue)
        {
            if (string.IsNullOrWhiteSpace(NewValue)) { NullableDate = null; InputValue = ""; }
            else { NullableDate = this.Date; InputValue = this.Date.ToString(this.Format); }
            OnValueChanged(new ValueChangedEventArgs { oValue = OldValue, nValue = NewValue });
        }
        /// <summary>
        /// Passes null as the event arguments, so handlers must not use them.
        /// </summary>
        public void Dismiss() { DismissPickerHandler?.Invoke(this, null); }
    }
}
