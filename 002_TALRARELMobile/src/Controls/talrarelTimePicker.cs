/*
 * Builds a time input control on talrarelBaseInput by placing a talrarelBaseTimePicker, plus an
 * optional drop-down icon, in the inherited input layout and forwarding time, font, colour, format
 * and border settings to it. The inner picker's NullableTime holds the time, and its ValueChanged
 * clears validation messages, copies the formatted text into inputValue and re-raises the event
 * through RaiseEvent. Tapping the caption or the icon opens the picker, and enabling or disabling
 * the control switches the theme colours and adds or removes that caption tap. When
 * talrarelConfigurations.ApplyTheme is set, the constructor applies theme defaults before Init
 * builds the layout.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelTimePicker : talrarelBaseInput
    {
        /// <summary>
        /// Kept in a field so IsEnabled can detach it from the caption while disabled and attach it
        /// again afterwards.
        /// </summary>
        private readonly TapGestureRecognizer tapGestureCaption;
        private readonly talrarelBaseTimePicker baseTimepicker;

        /// <summary>
        /// Replaced by a new icon on each Init run with the drop-down shown; null until the first
        /// such run.
        /// </summary>
        talrarelIcon iconDropDown;

        bool showDropDownButton = true;

        TALRAREL.Mobile.Utils.BorderTypes borderType;

        internal event EventHandler FocusedEventHandler, UnfocusedEventHandler;

        /// <summary>
        /// Runs only when the bound IsEnabled value changes and repeats the setter's logic, so a
        /// binding gets the same colour and caption-tap updates as a direct assignment.
        /// </summary>
        static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = ((talrarelTimePicker)bindable);
            if (newValue != null && ctrl != null && ctrl.baseTimepicker != null)
            {
                ctrl.baseTimepicker.IsEnabled = (bool)newValue;

                if (ctrl.iconDropDown != null)
                {
                    ctrl.iconDropDown.IsEnabled = ctrl.baseTimepicker.IsEnabled;
                }

                // Theme Customization
                if (ctrl.baseTimepicker.IsEnabled)
                {
                    // Colours are changed only when the theme supplies a value; otherwise the
                    // picker keeps whatever colour it had.
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        ctrl.baseTimepicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);

                        if (ctrl.iconDropDown != null)
                        {
                            ctrl.iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        }
                    }

                    if (ctrl.tapGestureCaption != null && !ctrl.CaptionLabelLayout.GestureRecognizers.Contains(ctrl.tapGestureCaption))
                    {
                        ctrl.CaptionLabelLayout.GestureRecognizers.Add(ctrl.tapGestureCaption);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                    {
                        ctrl.baseTimepicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);

                        if (ctrl.iconDropDown != null)
                        {
                            ctrl.iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                        }
                    }

                    if (ctrl.tapGestureCaption != null && ctrl.CaptionLabelLayout.GestureRecognizers.Contains(ctrl.tapGestureCaption))
                    {
                        ctrl.CaptionLabelLayout.GestureRecognizers.Remove(ctrl.tapGestureCaption);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the inner picker first, then the bindable value; if that value changed,
        /// OnIsEnabledChanged repeats the same updates.
        /// </summary>
        public bool IsEnabled
        {
            get { return baseTimepicker.IsEnabled; }
            set
            {
                baseTimepicker.IsEnabled = value;
                // The setter goes through this class's own IsEnabledProperty, whose default is
                // true, so bindings to this property stay in step with direct assignments.
                SetValue(IsEnabledProperty, value);
                if (iconDropDown != null)
                {
                    iconDropDown.IsEnabled = value;
                }

                // Theme Customization
                if (value)
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        baseTimepicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);

                        if (iconDropDown != null)
                        {
                            iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        }
                    }

                    // The Contains check keeps repeated enable calls from attaching the same
                    // recognizer more than once.
                    if (tapGestureCaption != null && !CaptionLabelLayout.GestureRecognizers.Contains(tapGestureCaption))
                    {
                        CaptionLabelLayout.GestureRecognizers.Add(tapGestureCaption);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                    {
                        baseTimepicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);

                        if (iconDropDown != null)
                        {
                            iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                        }
                    }

                    if (tapGestureCaption != null && CaptionLabelLayout.GestureRecognizers.Contains(tapGestureCaption))
                    {
                        CaptionLabelLayout.GestureRecognizers.Remove(tapGestureCaption);
                    }
                }
            }
        }

        public Color BackgroundColor
        {
            get { return baseTimepicker.BackgroundColor; }
            set { baseTimepicker.BackgroundColor = value; }
        }


        public Color TextColor
        {
            get { return baseTimepicker.TextColor; }
            set { baseTimepicker.TextColor = value; }
        }

        public static readonly BindableProperty IsEnabledProperty =
          BindableProperty.Create(
                nameof(IsEnabled),
                typeof(bool),
                typeof(talrarelTimePicker),
                true,
                BindingMode.TwoWay,
                propertyChanged: OnIsEnabledChanged);

        /// <summary>
        /// Pushes a bound time into the inner picker; a null or value-less TimeSpan? clears
        /// NullableTime while leaving the picker's last Time in place.
        /// </summary>
        static void OnTimeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = ((talrarelTimePicker)bindable).baseTimepicker;
            if (newValue != null && ctrl != null && ((TimeSpan?)newValue).HasValue)
            {
                // Time is set before NullableTime so the inner picker's own UpdateTime copies a
                // value that already matches.
                ctrl.Time = ((TimeSpan?)newValue).Value;
                ctrl.NullableTime = ((TimeSpan?)newValue).Value;
            }
            else if (ctrl != null)
            {
                ctrl.NullableTime = null;
            }
        }

        /// <summary>
        /// BindableProperty
        /// </summary>
        public static readonly BindableProperty TimeProperty =
            BindableProperty.Create(
                propertyName: "Time",
                returnType: typeof(TimeSpan?),
                declaringType: typeof(talrarelTimePicker),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnTimeChanged);



        /// <summary>
        /// Time
        /// </summary>
        public TimeSpan? Time
        {
            get
            {
                return this.baseTimepicker.NullableTime;
            }
            set
            {
                if (value.HasValue)
                {
                    this.baseTimepicker.Time = value.Value;
                }
                // Null is passed through here, which marks the input as empty while the displayed
                // base Time keeps its previous value.
                this.baseTimepicker.NullableTime = value;
                // Clears validation messages, because a newly assigned time makes earlier errors
                // stale.
                errorMessages.Clear();
                // A TimeSpan? without a value gives an empty string, so clearing the time also
                // empties inputValue; 09:05 gives "09:05:00".
                inputValue = baseTimepicker.NullableTime.ToString();
                // Runs last so OnTimeChanged sees the inner picker already updated and only writes
                // the same values again.
                SetValue(TimeProperty, value);
            }
        }

        public string Placeholder
        {
            set
            {
                baseTimepicker.Placeholder = value;
            }
        }

        public string Format
        {
            get
            {
                return baseTimepicker.Format;
            }
            set
            {
                baseTimepicker.Format = value;
            }
        }


        static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = ((talrarelTimePicker)bindable).baseTimepicker;
            if (newValue != null && ctrl != null)
            {
                ctrl.FontSize = (double)newValue;
            }
        }

        /// <summary>
        /// Starts at 16; OnFontSizeChanged copies any new value to the inner picker.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(
                propertyName: "FontSize",
                returnType: typeof(double),
                declaringType: typeof(talrarelTimePicker),
                defaultValue: Convert.ToDouble(16),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnFontSizeChanged);



        /// <summary>
        /// FontSize
        /// </summary>
        public double FontSize
        {
            set
            {
                baseTimepicker.FontSize = value;
                SetValue(FontSizeProperty, value);
            }
            // Returns the bindable value, so a theme font size that the constructor writes
            // straight to the inner picker does not show up here.
            get
            {
                return (double)GetValue(FontSizeProperty);
            }
        }

        static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = ((talrarelTimePicker)bindable).baseTimepicker;
            if (newValue != null && ctrl != null)
            {
                ctrl.FontFamily = Util.GetFontFamily((string)newValue);
            }
        }

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(
                nameof(FontFamily),
                typeof(string),
                typeof(talrarelTimePicker),
                Entry.FontFamilyProperty.DefaultValue,
                BindingMode.TwoWay,
                propertyChanged: OnFontFamilyChanged);


        /// <summary>
        /// FontFamily
        /// </summary>
        public string FontFamily
        {
            get => baseTimepicker.FontFamily;
            set
            {
                // The mapped name is both applied and stored, so OnFontFamilyChanged then runs
                // Util.GetFontFamily again on that stored name.
                var fontName = Util.GetFontFamily(value);
                baseTimepicker.FontFamily = fontName;
                SetValue(FontFamilyProperty, fontName);
            }
        }

        /// <summary>
        /// HorizontalTextAlignment
        /// </summary>
        public TextAlignment HorizontalTextAlignment
        {
            get => baseTimepicker.HorizontalTextAlignment;
            set => baseTimepicker.HorizontalTextAlignment = value;
        }

        /// <summary>
        /// The getter reports only the inner picker's flag, which is also true when this control
        /// draws its own border.
        /// </summary>
        public bool IsBorderLess
        {
            get { return this.baseTimepicker.IsBorderLess; }
            set
            {
                // True hides this control's border box so no border is drawn by either element.
                if (value)
                {
                    this.baseTimepicker.IsBorderLess = true;
                    this.boxViewInputBorder.IsVisible = false;

                    return;
                }

                // With BorderType None, the inner picker is marked as bordered and the drawn box
                // is hidden.
                if (BorderType == BorderTypes.None)
                {
                    this.baseTimepicker.IsBorderLess = false;
                    this.boxViewInputBorder.IsVisible = false;
                    return;
                }

                // For any other BorderType, the inner picker's own border is turned off and this
                // control's box view draws the border instead.
                this.baseTimepicker.IsBorderLess = true;
                this.boxViewInputBorder.IsVisible = true;
            }
        }

        public BorderTypes BorderType
        {
            get
            { return this.borderType; }
            set
            {
                this.borderType = value;

                // Re-runs the IsBorderLess rules for the new type: an explicitly borderless
                // control (flag true, box hidden) stays borderless, while one showing the box
                // (flag true, box visible) or set to None (flag false) evaluates to false and is
                // rebuilt from the new BorderType.
                this.IsBorderLess = this.IsBorderLess && !this.boxViewInputBorder.IsVisible;
            }
        }

        public bool ShowDropDownButton
        {
            get
            {
                return showDropDownButton;
            }
            set
            {
                this.showDropDownButton = value;
                // Rebuilds the whole layout, so a change takes effect at once and recreates the
                // icon if it is shown.
                this.Init();
            }
        }
        public string AccessibilityID
        {
            get
            {
                return this.baseTimepicker.AccessibilityID;
            }
            set
            {
                this.baseTimepicker.AccessibilityID = value;
            }
        }
        public talrarelTimePicker()
        {
            // Created first, because every forwarding property and the theme block below
            // dereference it.
            baseTimepicker = new talrarelBaseTimePicker();

            baseTimepicker.Focused += Focused;
            baseTimepicker.Unfocused += Unfocused;

            // Keeps this control's inputValue equal to the picker's formatted text and clears old
            // validation errors before listeners are told.
            baseTimepicker.ValueChanged += (sender, args) =>
            {
                errorMessages.Clear();

                inputValue = baseTimepicker.InputValue;

                RaiseEvent(sender, args, talrarelBaseInputEvents.ValueChanged);
            };

            tapGestureCaption = new TapGestureRecognizer();
            tapGestureCaption.Tapped += (object a, EventArgs c) =>
            {
                // On Android the picker is opened by setting the two-way HasFocus property; other
                // platforms call Focus directly.
                if (Device.RuntimePlatform == Device.Android)
                {
                    baseTimepicker.HasFocus = true;
                }
                else
                {
                    baseTimepicker.Focus();
                }
            };

            // Attached by default because IsEnabledProperty defaults to true; IsEnabled later
            // removes or restores it.
            this.CaptionLabelLayout.GestureRecognizers.Add(tapGestureCaption);

            //App Theme
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                {
                    baseTimepicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.FontSize))
                {
                    // Parsed with the invariant culture, so a theme value such as "14.5" reads the
                    // same on every device locale.
                    baseTimepicker.FontSize = float.Parse(Theme.talrarelStyle.Input.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.BorderType))
                {
                    // Goes through the BorderType setter, which also re-evaluates IsBorderLess
                    // against the border box.
                    BorderType = Utils.Util.GetEnum<BorderTypes>(Theme.talrarelStyle.Input.DefaultValues.BorderType);
                }

                // This setter already runs Init, and the constructor calls Init again at the end;
                // clearing the children in Init keeps the picker from being added twice.
                ShowDropDownButton = Theme.talrarelStyle.Input.Picker.ShowDropDownButton;

                // A picker-specific alignment wins; the general input default is used only when
                // the picker value is blank. CaptionPosition below follows the same rule.
                if (string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.HorizontalTextAlignment))
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment))
                    {
                        HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment);
                    }
                }
                else
                {
                    HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.Picker.HorizontalTextAlignment);
                }

                if (string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.CaptionPosition))
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition))
                    {
                        this.CaptionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition);
                    }
                }
                else
                {
                    this.CaptionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.Picker.CaptionPosition);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.FontFamily))
                {
                    this.FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Input.DefaultValues.FontFamily);
                }
            }

            this.Init();
        }

        /// <summary>
        /// Builds the layout from scratch on each call: the children are cleared, the picker is
        /// added to fill the row, and an icon is added after it only when ShowDropDownButton is
        /// true.
        /// </summary>
        private void Init()
        {
            input.Orientation = StackOrientation.Horizontal;
            input.Spacing = 0;
            input.Children.Clear();

            input.Children.Add(baseTimepicker);

            // Index 0 is the picker just added, so it takes the free width and the icon keeps only
            // its own size.
            input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;

            if (this.ShowDropDownButton)
            {
                iconDropDown = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Icon = IconSet.md_Arrow_Drop_Down
                };

                // The icon starts in the caption text colour; the enabled and disabled theme
                // colours replace it only when IsEnabled is later set.
                iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Text.Caption.TextColor);
                iconDropDown.IconBackgroundColor = Color.Transparent;
                iconDropDown.IconPadding = 0;
                iconDropDown.BackgroundColor = Color.Transparent;

                // Opens the picker the same way as the caption tap, including the Android HasFocus
                // path.
                iconDropDown.IconClicked += (object a, EventArgs c) =>
                {

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        baseTimepicker.HasFocus = true;
                    }
                    else
                    {
                        baseTimepicker.Focus();
                    }
                };

                input.Children.Add(iconDropDown);
            }
        }

        /// <summary>
        /// Re-raises the inner picker's focus events with this control as the sender, so handlers
        /// never see the inner picker.
        /// </summary>
        public virtual void Focused(object sender, FocusEventArgs e)
        {
            FocusedEventHandler?.Invoke(this, e);
        }

        public virtual void Unfocused(object sender, FocusEventArgs e)
        {
            UnfocusedEventHandler?.Invoke(this, e);
        }

        public void Dismiss()
        {
            this.baseTimepicker.Dismiss();
        }
    }
}
