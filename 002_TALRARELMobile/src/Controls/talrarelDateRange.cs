/*
 * Places two date pickers, a from date and a to date, side by side in the input row and checks
 * that together they form a valid range. Any value change in either picker runs ValidateDate.
 * ValidateDate fills the shared error list and marks the stored input value as invalid when a date
 * is missing or the order is wrong. Shared appearance settings are written to the from picker and
 * then copied from it to the to picker, so both stay alike and most getters read just the from
 * picker.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelDateRange : talrarelBaseInput
    {
        private talrarelDatePicker dateFrom;
        private talrarelDatePicker dateTo;

        public talrarelDateRange()
        {
            dateFrom = new talrarelDatePicker() { CaptionWidth = 0 };
            // Each picker's ValueChanged reruns the range check, so editing either end revalidates
            // the whole range.
            dateFrom.ValueChanged += (sender, args) =>
            {
                ValidateDate();
            };

            dateTo = new talrarelDatePicker() { CaptionWidth = 0 };
            dateTo.ValueChanged += (sender, args) =>
            {
                ValidateDate();
            };

            // Added before the layout settings below, which index Children 0 and 1 and would throw
            // on an empty row.
            input.Children.Add(dateFrom);
            input.Children.Add(dateTo);
            input.Orientation = StackOrientation.Horizontal;
            this.input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;
            this.input.Children[1].HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// Setters write the from picker first and copy its resulting value to the to picker, so
        /// the to picker ends with whatever the from picker holds.
        /// </summary>
        public bool IsEnabled
        {
            get { return dateFrom.IsEnabled; }
            set
            {
                dateFrom.IsEnabled = value;
                dateTo.IsEnabled = dateFrom.IsEnabled;
            }
        }

        public Color BackgroundColor
        {
            get { return dateFrom.BackgroundColor; }
            set
            {
                dateFrom.BackgroundColor = value;
                dateTo.BackgroundColor = dateFrom.BackgroundColor;
            }
        }

        public Color TextColor
        {
            get { return dateFrom.TextColor; }
            set
            {
                dateFrom.TextColor = value;
                dateTo.TextColor = dateFrom.TextColor;
            }
        }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        public string Format
        {
            get { return dateFrom.Format; }
            set
            {
                dateFrom.Format = value;
                dateTo.Format = dateFrom.Format;
            }
        }


        /// <summary>
        /// Defaults to 16; the FontSize getter reads the from picker rather than this bindable
        /// value.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            propertyName: nameof(FontSize),
            returnType: typeof(double),
            declaringType: typeof(talrarelDateRange),
            defaultValue: Convert.ToDouble(16),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnFontSizeChanged);

        private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (talrarelDateRange)bindable;
            var dateFrom = control.dateFrom;
            var dateTo = control.dateTo;

            if (newValue != null && dateFrom != null)
            {
                dateFrom.FontSize = (double)newValue;
            }
            if (newValue != null && dateTo != null)
            {
                dateTo.FontSize = (double)newValue;
            }
        }

        public double FontSize
        {
            get { return this.dateFrom.FontSize; }
            set
            {
                this.dateFrom.FontSize = value;
                this.dateTo.FontSize = value;
                SetValue(FontSizeProperty, value);
            }
        }

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
            propertyName: nameof(FontFamily),
            returnType: typeof(string),
            declaringType: typeof(talrarelDateRange), 
            defaultValue: Entry.FontFamilyProperty.DefaultValue,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnFontFamilyChanged);

        /// <summary>
        /// Passes the raw name on; each picker's own FontFamily setter resolves it through
        /// Util.GetFontFamily.
        /// </summary>
        private static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (talrarelDateRange)bindable;
            var dateFrom = control.dateFrom;
            var dateTo = control.dateTo;

            if (newValue != null && dateFrom != null)
            {
                dateFrom.FontFamily = (string)newValue;
            }
            if (newValue != null && dateTo != null)
            {
                dateTo.FontFamily = (string)newValue;
            }
        }

        public string FontFamily
        {
            get { return this.dateFrom.FontFamily; }
            set
            {
                this.dateFrom.FontFamily = value;
                this.dateTo.FontFamily = value;
                SetValue(FontFamilyProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets horizontal text alignment.
        /// </summary>
        /// <value>The horizontal text alignment.</value>
        public TextAlignment HorizontalTextAlignment
        {
            get { return dateFrom.HorizontalTextAlignment; }
            set
            {
                dateFrom.HorizontalTextAlignment = value;
                dateTo.HorizontalTextAlignment = dateFrom.HorizontalTextAlignment;
            }
        }

        /// <summary>
        /// The getter reads the to picker while MinimumDate reads the from picker; both pickers
        /// hold the same value after either setter.
        /// </summary>
        public DateTime MaximumDate
        {
            get { return dateTo.MaximumDate; }
            set
            {
                dateFrom.MaximumDate = value;
                dateTo.MaximumDate = dateFrom.MaximumDate;
            }
        }

        public DateTime MinimumDate
        {
            get { return dateFrom.MinimumDate; }
            set
            {
                dateFrom.MinimumDate = value;
                dateTo.MinimumDate = dateFrom.MinimumDate;
            }
        }

        /// <summary>
        /// Each date goes straight to its own picker with no check against the other end, since
        /// ValidateDate is called only from the pickers' ValueChanged handlers.
        /// </summary>
        public DateTime? DateFrom
        {
            get { return dateFrom.Date; }
            set
            {
                dateFrom.Date = value;
            }
        }

        public DateTime? DateTo
        {
            get { return dateTo.Date; }
            set
            {
                dateTo.Date = value;
            }
        }

        public bool IsBorderLess
        {
            get { return dateFrom.IsBorderLess; }
            set
            {
                dateFrom.IsBorderLess = value; dateTo.IsBorderLess = dateFrom.IsBorderLess;
            }
        }

        public BorderTypes BorderType
        {
            get { return dateFrom.BorderType; }
            set
            {
                dateFrom.BorderType = value;
                dateTo.BorderType = dateFrom.BorderType;
            }
        }

        public bool ShowDropDownButton
        {
            get { return dateFrom.ShowDropDownButton; }
            set
            {
                dateFrom.ShowDropDownButton = value;
                dateTo.ShowDropDownButton = dateFrom.ShowDropDownButton;
            }
        }

        /// <summary>
        /// The two pickers keep separate accessibility ids, so each end of the range can be
        /// addressed on its own.
        /// </summary>
        public string DateFromAccessibilityID {
            get { return dateFrom.AccessibilityID; }
            set { dateFrom.AccessibilityID = value; }
        }

        public string DateToAccessibilityID {
            get { return dateTo.AccessibilityID; }
            set { dateTo.AccessibilityID = value; }
        }

        /// <summary>
        /// Clears earlier messages, then adds at most one missing-date message, checking from
        /// before to. The order check needs both dates: from.CompareTo(to) is positive only when
        /// from is later, so equal dates pass. Example: a from date one day after the to date gives
        /// a positive result and the order message.
        /// </summary>
        private void ValidateDate()
        {
            errorMessages.Clear();
            var isValidFrom = true;
            DateTime from;
            DateTime to;
            // Convert.ToString turns a null date into an empty string, so TryParse fails and the
            // date counts as missing; a set date is formatted and parsed back under the current
            // culture.
            var hasFrom = DateTime.TryParse(Convert.ToString(dateFrom.Date), out from);
            var hasTo = DateTime.TryParse(Convert.ToString(dateTo.Date), out to);
            if (!hasFrom)
            {
                isValidFrom = false;
                errorMessages.Add("Please select a from date.");
            }
            else if (!hasTo)
            {
                isValidFrom = false;
                errorMessages.Add("Please select a to date.");
            }
            // Computed even when a date is missing, where the failed parse leaves DateTime's
            // default value; the hasFrom and hasTo checks below keep that result from being used.
            var validate = from.CompareTo(to);
            if (hasFrom && hasTo && validate > 0)
            {
                isValidFrom = false;
                errorMessages.Add("From date cannot be greater than To date.");
            }

            // Only an invalid range overwrites inputValue with the marker. A valid range leaves
            // inputValue as it was, and only the error list has been cleared.
            if (!isValidFrom)
            {
                inputValue = "~INVALID~";
            }
        }
    }
}
