/*
 * Wraps an inner date picker in the shared input layout, adding an optional drop-down icon and a
 * tappable caption that both open the picker. Most public properties forward straight to the inner
 * picker. IsEnabled, Date, FontSize and FontFamily also go through bindable properties whose
 * change callbacks repeat the setter's work, so direct assignment and bindings end in the same
 * state. Theme defaults are applied once in the constructor, before the final Init call builds the
 * row. The inner picker's value and focus events are raised again from this control, with this
 * control as sender for focus.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelDatePicker : talrarelBaseInput
	{
        /// <summary>
        /// Kept as a field so enabling and disabling can detach it from the caption and attach it
        /// again without creating a new recognizer.
        /// </summary>
        private readonly TapGestureRecognizer tapGestureCaption;
        /// <summary>
        /// The picker that does the actual date entry; it is created first in the constructor
        /// because the theme code and Init both use it.
        /// </summary>
        private readonly talrarelBaseDatePicker baseDatePicker;
        /// <summary>
        /// Only created inside Init when ShowDropDownButton is true, so the enable and colour code
        /// checks it for null before touching it.
        /// </summary>
        private talrarelIcon iconDropDown;
        /// <summary>
        /// Starts as true, so the icon is built unless the theme or a caller turns it off.
        /// </summary>
        private bool showDropDownButton = true;
        public talrarelDatePicker()
		{
            baseDatePicker = new talrarelBaseDatePicker();
            baseDatePicker.Focused += Focused;
            baseDatePicker.Unfocused += Unfocused;
            // A user change clears earlier validation messages and copies the picker's own value
            // into the base input before raising the shared ValueChanged event, so handlers
            // already see the new value.
            baseDatePicker.ValueChanged += (sender, args) =>
            {
                errorMessages.Clear();
                inputValue = baseDatePicker.InputValue;
                RaiseEvent(sender, args, talrarelBaseInputEvents.ValueChanged);
            };

            tapGestureCaption = new TapGestureRecognizer();
            // Tapping the caption opens the picker: on Android it sets HasFocus on the inner
            // picker, and on other platforms it calls Focus. The drop-down icon in Init uses the
            // same split.
            tapGestureCaption.Tapped += (a, c) => {
                if (Device.RuntimePlatform == Device.Android)
                {
                    baseDatePicker.HasFocus = true;
                }
                else
                {
                    baseDatePicker.Focus();
                }
            };

            CaptionLabelLayout.GestureRecognizers.Add(tapGestureCaption);

            // Theme values apply only when theming is on, and each one is skipped when its string
            // is blank, leaving the control's current value.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.TextColor))
                {
                    baseDatePicker.TextColor = Theme.GetColor(talrarelStyle.Input.DefaultValues.TextColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontSize))
                {
                    // Parsed with the invariant culture, so a theme value such as 14.5 reads the
                    // same on a device whose culture uses a comma as decimal separator; a
                    // non-numeric string throws here.
                    baseDatePicker.FontSize = float.Parse(talrarelStyle.Input.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.BorderType))
                {
                    // Assigning BorderType reruns the IsBorderLess logic, so the border visuals
                    // follow the theme at once.
                    BorderType = Util.GetEnum<BorderTypes>(talrarelStyle.Input.DefaultValues.BorderType);
                }
                // The ShowDropDownButton setter calls Init, so the row is built here and again at
                // the end of the constructor; Init clears the children first, so nothing is
                // duplicated.
                ShowDropDownButton = talrarelStyle.Input.Picker.ShowDropDownButton;
                // The picker-specific alignment wins, and the general input default is used only
                // when the picker value is blank; caption position below follows the same rule.
                if (string.IsNullOrWhiteSpace(talrarelStyle.Input.Picker.HorizontalTextAlignment))
                {
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.HorizontalTextAlignment))
                    {
                        HorizontalTextAlignment = Util.GetEnum<TextAlignment>(talrarelStyle.Input.DefaultValues.HorizontalTextAlignment);
                    }
                }
                else
                {
                    HorizontalTextAlignment = Util.GetEnum<TextAlignment>(talrarelStyle.Input.Picker.HorizontalTextAlignment);
                }

                if (string.IsNullOrWhiteSpace(talrarelStyle.Input.Picker.CaptionPosition))
                {
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.CaptionPosition))
                    {
                        CaptionPosition = Util.GetEnum<CaptionPositions>(talrarelStyle.Input.DefaultValues.CaptionPosition);
                    }
                }
                else
                {
                    CaptionPosition = Util.GetEnum<CaptionPositions>(talrarelStyle.Input.Picker.CaptionPosition);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontFamily))
                {
                    FontFamily = Util.GetFontFamily(talrarelStyle.Input.DefaultValues.FontFamily);
                }
            }
            // Builds the row even when theming is off, where the ShowDropDownButton setter above
            // never ran.
            Init();
		}

        /// <summary>
        /// Lays out the input row from scratch: a horizontal row with no spacing, the picker
        /// filling the width, and the optional icon after it. Clearing the children first means
        /// repeated calls replace the row instead of appending to it.
        /// </summary>
        private void Init()
        {
            input.Orientation = StackOrientation.Horizontal;
            this.input.Spacing = 0;
            this.input.Children.Clear();
            this.input.Children.Add(baseDatePicker);
            this.input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;

            if (ShowDropDownButton)
            {
                iconDropDown = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Icon = IconSet.md_Arrow_Drop_Down
                };
                // The icon starts in the caption text colour; enabling or disabling later switches
                // it to the input text colour or the disabled colour.
                iconDropDown.IconColor = Theme.GetColor(talrarelStyle.Text.Caption.TextColor);
                iconDropDown.IconBackgroundColor = Color.Transparent;
                iconDropDown.IconPadding = 0;
                iconDropDown.BackgroundColor = Color.Transparent;
                iconDropDown.IconClicked += (a, c) => {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        baseDatePicker.HasFocus = true;
                    }
                    else
                    {
                        baseDatePicker.Focus();
                    }
                };

                this.input.Children.Add(iconDropDown);
            }
        }

        /// <summary>
        /// Raised from Focused and Unfocused with this control as sender instead of the inner
        /// picker.
        /// </summary>
        internal event EventHandler FocusedEventHandler;
        internal event EventHandler UnfocusedEventHandler;

        /// <summary>
        /// Change callbacks run only when the stored value actually changes, so the IsEnabled
        /// setter also does the same work itself before calling SetValue.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(
            propertyName: nameof(IsEnabled),
            returnType: typeof(bool),
            declaringType: typeof(talrarelDatePicker),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnIsEnabledChanged);

        /// <summary>
        /// Runs when IsEnabled changes through binding or SetValue. It enables or disables the
        /// picker and icon, recolours both from the theme, and detaches the caption tap so a
        /// disabled control cannot be opened from its caption. The Contains checks keep the
        /// recognizer from being added twice or removed when absent.
        /// </summary>
        private static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelDatePicker control = (talrarelDatePicker)bindable;

            if (newValue != null && control != null && control.baseDatePicker != null)
            {
                control.baseDatePicker.IsEnabled = (bool)newValue;
                if (control.iconDropDown != null)
                {
                    control.iconDropDown.IsEnabled = control.baseDatePicker.IsEnabled;
                }
                if (control.baseDatePicker.IsEnabled)
                {
                    // When the theme colour string is empty, the current text and icon colours are
                    // left as they were.
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        control.baseDatePicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        if (control.iconDropDown != null)
                        {
                            control.iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        }
                    }
                    if (control.tapGestureCaption != null)
                    {
                        if (!control.CaptionLabelLayout.GestureRecognizers.Contains(control.tapGestureCaption))
                        {
                            control.CaptionLabelLayout.GestureRecognizers.Add(control.tapGestureCaption);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                    {
                        control.baseDatePicker.TextColor = Theme.GetColor( Theme.talrarelStyle.Variables.Colors.DisabledText);
                        if (control.iconDropDown != null)
                        {
                            control.iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                        }
                    }
                    if (control.tapGestureCaption != null)
                    {
                        if (control.CaptionLabelLayout.GestureRecognizers.Contains(control.tapGestureCaption))
                        {
                            control.CaptionLabelLayout.GestureRecognizers.Remove(control.tapGestureCaption);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The getter reports the inner picker's state rather than the bindable value. The setter
        /// repeats OnIsEnabledChanged's work, so a direct assignment takes effect even when
        /// SetValue sees no change and skips the callback.
        /// </summary>
        public bool IsEnabled
        {
            get { return baseDatePicker.IsEnabled; }
            set {

                baseDatePicker.IsEnabled = value;
                SetValue(IsEnabledProperty, value);

                if (iconDropDown != null)
                {
                    iconDropDown.IsEnabled = value;
                }
                if (value)
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        baseDatePicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        if (iconDropDown != null)
                        {
                            iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        }
                    }
                    if (tapGestureCaption != null)
                    {
                        if (!CaptionLabelLayout.GestureRecognizers.Contains(tapGestureCaption))
                        {
                            CaptionLabelLayout.GestureRecognizers.Add(tapGestureCaption);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                    {
                        baseDatePicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                        if (iconDropDown != null)
                        {
                            iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                        }
                    }
                    if (tapGestureCaption != null)
                    {
                        if (CaptionLabelLayout.GestureRecognizers.Contains(tapGestureCaption))
                        {
                            CaptionLabelLayout.GestureRecognizers.Remove(tapGestureCaption);
                        }
                    }
                }
            }
        }

        public Color BackgroundColor
        {
            get { return baseDatePicker.BackgroundColor; }
            set { baseDatePicker.BackgroundColor = value; }
        }

        public Color TextColor
        {
            get { return baseDatePicker.TextColor; }
            set { baseDatePicker.TextColor = value; }
        }

        public DateTime MaximumDate
        {
            get { return baseDatePicker.MaximumDate; }
            set { baseDatePicker.MaximumDate = value; }
        }

        public DateTime MinimumDate
        {
            get { return baseDatePicker.MinimumDate; }
            set { baseDatePicker.MinimumDate = value; }
        }

        /// <summary>
        /// Nullable so the field can show no date. The callback sets both Date and NullableDate on
        /// the inner picker when a value arrives, but on null it clears only NullableDate and
        /// leaves Date at its last value.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(
            propertyName: nameof(Date),
            returnType: typeof(DateTime?),
            declaringType: typeof(talrarelDatePicker),
            defaultValue: default(DateTime?),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnDateChanged);

        private static void OnDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (talrarelDatePicker)bindable;
            var baseDatePicker = control.baseDatePicker;

            if (baseDatePicker != null)
            {
                if (newValue != null && ((DateTime?)newValue).HasValue)
                {
                    baseDatePicker.Date = ((DateTime?)newValue).Value;
                    baseDatePicker.NullableDate = ((DateTime?)newValue).Value;
                }
                else
                {
                    baseDatePicker.NullableDate = null;
                }
            }
        }

        /// <summary>
        /// Reads NullableDate, so it returns null when nothing is picked, even though the inner
        /// Date may still hold an earlier value.
        /// </summary>
        public DateTime? Date
        {
            get { return baseDatePicker.NullableDate; }
            set
            {
                if (value.HasValue)
                {
                    baseDatePicker.Date = value.Value;
                }
                baseDatePicker.NullableDate = value;
                errorMessages.Clear();
                // Nullable ToString gives an empty string when there is no value; otherwise it
                // gives the date in the current culture's default format.
                inputValue = baseDatePicker.NullableDate.ToString();
                // SetValue runs OnDateChanged when the value differs, which repeats the two picker
                // assignments above.
                SetValue(DateProperty, value);
            }
        }

        /// <summary>
        /// Sets the watermark of the field.
        /// </summary>
        public string Placeholder
        {
            // Write-only: the text is handed to the inner picker and cannot be read back from this
            // control.
            set
            {
                baseDatePicker.Placeholder = value;
            }
        }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        public string Format
        {
            get { return baseDatePicker.Format; }
            set { baseDatePicker.Format = value; }
        }

        /// <summary>
        /// Defaults to 16. The getter reads this bindable value, not the inner picker, so a font
        /// size the theme assigns to the picker in the constructor is not reflected by it.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            propertyName: nameof(FontSize),
            returnType: typeof(double),
            declaringType: typeof(talrarelDatePicker),
            defaultValue: Convert.ToDouble(16),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnFontSizeChanged);

        private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (talrarelDatePicker)bindable;
            var baseDatePicker = control.baseDatePicker;

            if (newValue != null && baseDatePicker != null)
            {
                baseDatePicker.FontSize = (double)newValue;
            }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set
            {
                this.baseDatePicker.FontSize = value;
                SetValue(FontSizeProperty, value);
            }
        }

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
            propertyName: nameof(FontFamily),
            returnType: typeof(string),
            declaringType: typeof(talrarelDatePicker),
            defaultValue: Entry.FontFamilyProperty.DefaultValue,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnFontFamilyChanged);

        private static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (talrarelDatePicker)bindable;
            var baseDatePicker = control.baseDatePicker;

            if (newValue != null && baseDatePicker != null)
            {
                baseDatePicker.FontFamily = Util.GetFontFamily((string)newValue);
            }
        }

        /// <summary>
        /// The setter resolves the name through Util.GetFontFamily before storing it.
        /// OnFontFamilyChanged then passes that stored value through GetFontFamily again on its way
        /// to the picker.
        /// </summary>
        public string FontFamily
        {
            get { return baseDatePicker.FontFamily; }
            set
            {
                var fontFamily = Util.GetFontFamily(value);
                this.baseDatePicker.FontFamily = fontFamily;
                SetValue(FontFamilyProperty, fontFamily);
            }
        }

        /// <summary>
        /// Gets or sets horizontal text alignment.
        /// </summary>
        /// <value>The horizontal text alignment.</value>
        public TextAlignment HorizontalTextAlignment
        {
            get { return baseDatePicker.HorizontalTextAlignment; }
            set { baseDatePicker.HorizontalTextAlignment = value; }
        }

        private bool isBorderLess;
        /// <summary>
        /// Gives one of three outcomes. True hides both the picker's own border and the drawn
        /// border box. False with BorderType None lets the picker draw its own border and hides the
        /// box. False with any other type turns the picker's border off and shows the box instead.
        /// </summary>
        public bool IsBorderLess {
            get { return isBorderLess; }
            set {
                isBorderLess = value;
                if (value)
                {
                    this.baseDatePicker.IsBorderLess = true;
                    this.boxViewInputBorder.IsVisible = false;
                }
                else
                {
                    if (BorderType == BorderTypes.None)
                    {
                        this.baseDatePicker.IsBorderLess = false;
                        this.boxViewInputBorder.IsVisible = false;
                    }
                    else
                    {
                        this.baseDatePicker.IsBorderLess = true;
                        this.boxViewInputBorder.IsVisible = true;
                    }
                }
            }
        }

        BorderTypes borderType;
        public BorderTypes BorderType
        {
            get { return borderType; }
            set
            {
                borderType = value;
                // Assigning IsBorderLess to itself reruns its setter so the visuals match the new
                // type; the field is set first because that setter reads BorderType.
                this.IsBorderLess = this.IsBorderLess;
            }
        }

        public bool ShowDropDownButton
        {
            get { return showDropDownButton; }
            set
            {
                showDropDownButton = value;
                // Every change rebuilds the row through Init, which adds the icon or leaves it
                // out.
                this.Init();
            }
        }

        public string AccessibilityID
        {
            get { return baseDatePicker.AccessibilityID; }
            set { baseDatePicker.AccessibilityID = value; }
        }

        /// <summary>
        /// Virtual so subclasses can react. The base version raises the inner picker's focus again
        /// as FocusedEventHandler, with this control as sender.
        /// </summary>
        public virtual void Focused(object sender, FocusEventArgs e)
        {
            FocusedEventHandler?.Invoke(this, e);
        }

        public virtual void Unfocused(object sender, FocusEventArgs e)
        {
            UnfocusedEventHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Passes straight through to the inner picker.
        /// </summary>
        public void Dismiss()
        {
            baseDatePicker.Dismiss();
        }
    }
}
