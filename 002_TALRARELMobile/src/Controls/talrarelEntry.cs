/*
 * Builds an input control that hosts one text entry inside the inherited input layout, forwards
 * its appearance properties to that entry, and checks and reformats typed text according to the
 * chosen input type. The entry's focus, unfocus, text-change and completion events are routed into
 * this control. Focusing strips display formatting for editing, unfocusing puts currency or phone
 * formatting back, and each text change is checked and copied into inputValue and Text. The flag
 * bIsFocused is shared between the focus handlers and the Text setter, so currency text is
 * reformatted only while the entry is not being edited. Errors collect in errorMessages, and a
 * failed check replaces inputValue with a marker string.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using talrarelForms = Xamarin.Forms.PlatformConfiguration;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using System.Globalization;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// The bindable properties below mirror their values onto baseEntry, which is created in the
    /// constructor; the plain accessors dereference baseEntry without a null check.
    /// </summary>
    public class talrarelEntry : talrarelBaseInput
    {
        /// <summary>
        /// Two-way bindable Text defaulting to an empty string; bound changes are pushed onto the
        /// inner entry by OnTextChanged.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: "Text", returnType: typeof(String), declaringType: typeof(talrarelEntry), defaultValue: "", defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: OnTextChanged);

        /// <summary>
        /// Copies a bound value onto the inner entry; a null new value is ignored, so the entry
        /// keeps whatever it showed before.
        /// </summary>
        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var baseEntry = ((talrarelEntry)bindable).baseEntry;
            if (newValue != null && baseEntry != null)
            {
                baseEntry.Text = (String)newValue;
            }
        }

        public String Text
        {
            get{return (String)GetValue(TextProperty);}
            set
            {
                // The entry is updated before the bindable value so the currency formatting below
                // can read and overwrite baseEntry.Text; the bindable value keeps the text as
                // passed in.
                baseEntry.Text = value;
                SetValue(TextProperty, value);
                // Currency text is reformatted only when a culture is configured and the user is
                // not editing; while focused, OnFocused has stripped the symbol, and reformatting
                // here would put it back mid-edit.
                if (InputType == talrarelInputType.Currency && talrarelConfigurations.CultureInfo != null && !bIsFocused)
                {
                    // An empty sTextFormat makes Changed skip its pattern-based currency checks
                    // and take its culture branch.
                    sTextFormat = "";
                    if (String.IsNullOrEmpty(value))
                    {
                        // Empty text shows a formatted zero, for example "$0.00" under an en-US
                        // culture.
                        baseEntry.Text = string.Format(talrarelConfigurations.CultureInfo, "{0:C}", decimal.Parse("0"));
                    }
                    else
                    {
                        // The currency symbol is removed before parsing, so "$1,234.5" becomes
                        // "1,234.5".
                        value = baseEntry.Text.Replace(talrarelConfigurations.CultureInfo.NumberFormat.CurrencySymbol, "");
                        decimal amount;
                        // Parentheses are excluded from the accepted styles, so "(5)" does not
                        // parse and is left as entered; a successful parse such as 1234.5 is shown
                        // as "$1,234.50" under en-US.
                        if (decimal.TryParse(value, NumberStyles.Currency & ~NumberStyles.AllowParentheses, talrarelConfigurations.CultureInfo, out amount))
                        {
                            baseEntry.Text = string.Format(talrarelConfigurations.CultureInfo, "{0:C}", amount);
                        }
                    }
                }
            }
        }
        public String Placeholder 
        {
            get{ return baseEntry.Placeholder;}
            set{ baseEntry.Placeholder = value;}
        }

        public Boolean IsPassword 
        {
            get{ return baseEntry.IsPassword;}
            set{ baseEntry.IsPassword = value;}
        }

        /// <summary>
        /// Two-way bindable IsEnabled defaulting to true; changes go through OnIsEnabledChanged.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(propertyName: "IsEnabled",returnType: typeof(Boolean),declaringType: typeof(talrarelEntry),defaultValue: true,defaultBindingMode: BindingMode.TwoWay,validateValue: null,propertyChanged: OnIsEnabledChanged);

        /// <summary>
        /// Applies the enabled state to the inner entry and switches its text colour between the
        /// theme's input colour and its disabled colour. It also adds or removes the caption tap
        /// gesture, so tapping the caption of a disabled control no longer focuses the entry.
        /// Colours change only when the theme supplies a non-empty value; the Contains checks keep
        /// the gesture from being added twice or removed when absent.
        /// </summary>
        private static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        { 
            talrarelEntry ent = (talrarelEntry)bindable;
            if (newValue != null && ent != null && ent.baseEntry != null)
            {
                ent.baseEntry.IsEnabled = (Boolean)newValue;
                if(ent.baseEntry.IsEnabled)
                {
                    if(!String.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        ent.baseEntry.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                    }
                    if(ent.tapGestureCaption != null && !ent.CaptionLabelLayout.GestureRecognizers.Contains(ent.tapGestureCaption))
                    {
                        ent.CaptionLabelLayout.GestureRecognizers.Add(ent.tapGestureCaption);
                    }
                }
                else
                {
                    if(!String.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                    {
                        ent.baseEntry.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                    }
                    if(ent.tapGestureCaption != null && ent.CaptionLabelLayout.GestureRecognizers.Contains(ent.tapGestureCaption))
                    {
                        ent.CaptionLabelLayout.GestureRecognizers.Remove(ent.tapGestureCaption);
                    }
                }   
            }
        }

        public Boolean IsEnabled 
        {
            get{return baseEntry.IsEnabled;}
            // Performs the same steps as OnIsEnabledChanged, but sets colours through the
            // TextColor property, so TextColorProperty is updated too.
            set{
                 baseEntry.IsEnabled = value;
                 SetValue(IsEnabledProperty, value);
                 if (value)
                 {
                     if (!String.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                     {
                         TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                     }
                     if (tapGestureCaption != null && !CaptionLabelLayout.GestureRecognizers.Contains(tapGestureCaption))
                     {
                         CaptionLabelLayout.GestureRecognizers.Add(tapGestureCaption);
                     }
                 }
                 else
                 {
                     if (!String.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                     {
                         TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                     }
                     if (tapGestureCaption != null && CaptionLabelLayout.GestureRecognizers.Contains(tapGestureCaption))
                     {
                         CaptionLabelLayout.GestureRecognizers.Remove(tapGestureCaption);
                     }
                 }
            }
        }
        /// <summary>
        /// Caption tap handler that focuses the inner entry; created once in the constructor and
        /// attached or detached as IsEnabled changes.
        /// </summary>
        private readonly TapGestureRecognizer tapGestureCaption;

	    /// <summary>
	    /// The wrapped entry that actually receives input.
	    /// </summary>
	    private readonly talrarelBaseEntry baseEntry;

        /// <summary>
        /// Transparent, one-unit-wide drop-down icon placed after the entry in the input row.
        /// </summary>
        private readonly talrarelIcon iconDropDown;
        
        /// <summary>
        /// Allowed fraction digits for Number and Currency input. Zero or less is replaced by a
        /// positive theme value when InputType is set, and zero makes Changed reject any decimal
        /// point.
        /// </summary>
        public Int16 DecimalPlaces { get; set; }

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(propertyName: "TextColor", returnType: typeof(Color), declaringType: typeof(talrarelEntry), defaultValue: Color.Default, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: OnTextColorChanged);

        /// <summary>
        /// Non-null colours are copied to the inner entry.
        /// </summary>
        private static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var baseEntry = ((talrarelEntry)bindable).baseEntry;
            if (newValue != null && baseEntry != null)
            {
                baseEntry.TextColor = (Color)newValue;
            }
        }

        public Color TextColor
        {
            get { return baseEntry.TextColor; }
            set
            {
                baseEntry.TextColor = value;
                SetValue(TextColorProperty, value);
            }
        }

        /// <summary>
        /// The default font family is taken from the standard Entry's own default.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(propertyName: "FontFamily", returnType: typeof(String), declaringType: typeof(talrarelEntry), defaultValue: Entry.FontFamilyProperty.DefaultValue, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: OnFontFamilyChanged);

        /// <summary>
        /// The bound name is resolved through Util.GetFontFamily before being applied to the inner
        /// entry.
        /// </summary>
        private static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var baseEntry = ((talrarelEntry)bindable).baseEntry;
            if (newValue != null && baseEntry != null)
            {
                baseEntry.FontFamily = Util.GetFontFamily((string)newValue);
            }
        }

        public String FontFamily
        {
            get { return baseEntry.FontFamily;}
            set 
            {
                // The resolved name, not the one passed in, is what gets stored in
                // FontFamilyProperty.
                var name = Util.GetFontFamily(value);
                baseEntry.FontFamily = name;
                SetValue(FontFamilyProperty, name);
            }
        }

        /// <summary>
        /// Font size defaults to 16; non-null bound sizes are copied to the inner entry.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(propertyName: "FontSize", returnType: typeof(Double), declaringType: typeof(talrarelEntry), defaultValue: Convert.ToDouble(16), defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: OnFontSizeChanged);

        private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var baseEntry = ((talrarelEntry)bindable).baseEntry;
            if (newValue != null && baseEntry != null)
            {
                baseEntry.FontSize = (Double)newValue;
            }
        }

        public Double FontSize
        {
            get { return baseEntry.FontSize; }
            set 
            {
                baseEntry.FontSize = value;
                SetValue(FontSizeProperty, value);
            }
        }

		/// <summary>
		/// Selects keyboard, display pattern and validation rules; applied by the InputType setter
		/// and read by the focus handlers and Changed.
		/// </summary>
		public enum talrarelInputType
        { Text, Number, Currency, Email, Telephone }
		
        /// <summary>
        /// Holds Text, the first member, until InputType is assigned; the field's default does not
        /// run the setter, so no keyboard is chosen for it.
        /// </summary>
        private talrarelInputType inputType;
        public talrarelInputType InputType 
        { 
            get
            { return inputType;} 
            set
            { 
                // Each case picks the keyboard and, where the type needs one, the pattern in
                // sTextFormat; Email and Text leave sTextFormat as it was.
                inputType = value;
                switch (inputType)
                {
                    case talrarelInputType.Number:
                        baseEntry.Keyboard = Keyboard.Numeric;
                        String ts;
                        // Number input builds its pattern from the theme's Format.Currency value,
                        // falling back to "#".
                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Variables.Format.Currency))
						{
							ts = Theme.talrarelStyle.Variables.Format.Currency;
						}
						else
						{
							ts = "#";
						}
                        // sTextFormat is built only here, so setting DecimalPlaces after InputType
                        // changes validation in Changed but not this pattern.
                        if(Theme.talrarelStyle.Variables.Format.DecimalPlaces > 0 && DecimalPlaces <= 0)
						{
							DecimalPlaces = Theme.talrarelStyle.Variables.Format.DecimalPlaces;
						}
						if(DecimalPlaces > 0)
                        {
                            // With the fallback "#" and two places this yields "{0:#.##}"; with no
                            // places it is "{0:#}".
                            sTextFormat = "{0:" + ts + "." + new string('#', DecimalPlaces) + "}";
                        }
						else
						{
                            sTextFormat = "{0:" + ts + "}";
						}
                        break;
                    case talrarelInputType.Currency:
                        baseEntry.Keyboard = Keyboard.Numeric;
                        // With a culture configured, currency uses the culture's standard currency
                        // format instead of a pattern, and the current text is reformatted at
                        // once.
                        if(talrarelConfigurations.CultureInfo != null)
                        {
                            sTextFormat = "";
                            if (String.IsNullOrEmpty(baseEntry.Text))
                            {
                                baseEntry.Text = string.Format(talrarelConfigurations.CultureInfo, "{0:C}", decimal.Parse("0"));
                            }
                            else
                            {
                                // The existing text is parsed without a provider, so it must be a
                                // number in the thread's current culture or decimal.Parse throws;
                                // parentheses are not accepted.
                                baseEntry.Text = string.Format(talrarelConfigurations.CultureInfo, "{0:C}", decimal.Parse(baseEntry.Text, NumberStyles.Currency & ~NumberStyles.AllowParentheses));
                            }
                        } 
                        else
                        {
                            // Without a culture the pattern is built the same way as for Number,
                            // but from the theme's Format.Number value.
                            String ts2;
                            if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Variables.Format.Number))
                            {
                                ts2 = Theme.talrarelStyle.Variables.Format.Number;
                            }
                            else
                            {
                                ts2 = "#";
                            }
                            if (Theme.talrarelStyle.Variables.Format.DecimalPlaces > 0 && DecimalPlaces <= 0)
                            {
                                DecimalPlaces = Theme.talrarelStyle.Variables.Format.DecimalPlaces;
                            }
                            if(DecimalPlaces > 0)
                            {
                                sTextFormat = "{0:" + ts2 + "." + new string('#', DecimalPlaces) + "}";
                            }
                            else
                            {
                                sTextFormat = "{0:" + ts2 + "}";
                            }
                        }            
                        break;
                    case talrarelInputType.Email:
                        baseEntry.Keyboard = Keyboard.Email;
                        break;
                    case talrarelInputType.Telephone:
                        baseEntry.Keyboard = Keyboard.Telephone;
                        // The phone pattern comes from the theme, or defaults to ten digit
                        // placeholders grouped as (###) ###-####.
                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Variables.Format.PhoneNumber))
                        {
                            sTextFormat = "{0:" + Theme.talrarelStyle.Variables.Format.PhoneNumber + "}";
                        }
                        else
                        {
                            sTextFormat = "{0:(###) ###-####}";
                        }
                        break;
                    case talrarelInputType.Text:
                        baseEntry.Keyboard = Keyboard.Default;
                        break;
                }
            }
        }

        /// <summary>
        /// Composite format pattern used by Changed for Number, Currency and Telephone; empty means
        /// culture-based currency formatting or no pattern.
        /// </summary>
        private String sTextFormat = "";

        public TextAlignment HorizontalTextAlignment 
        { 
            get{return baseEntry.HorizontalTextAlignment;} 
            set{ baseEntry.HorizontalTextAlignment = value;}
        }

        /// <summary>
        /// Range bounds for Number and Currency; when both are zero, no range check is made.
        /// </summary>
        public Double MinValue {get;set;}
        public Double MaxValue {get;set;}

        /// <summary>
        /// Maximum character count checked in Changed; zero or less disables the check.
        /// </summary>
        public int MaxLength {get; set;}

        /// <summary>
        /// Hides the base class member of the same name; BorderType reads and writes this field.
        /// </summary>
        new BorderTypes borderType;
        public Boolean IsBorderLess 
        {
            get{ return baseEntry.IsBorderLess;}
            // Three outcomes: true hides every border; false with BorderType None shows the
            // entry's own border; false with any other type turns off the entry's border and shows
            // boxViewInputBorder in its place.
            set
            {
                if(value == true)
                {
                    baseEntry.IsBorderLess = true;
                    boxViewInputBorder.IsVisible = false;
                }
                else
                {
                    if(BorderType == BorderTypes.None)
                    {
                        baseEntry.IsBorderLess = false;
                        boxViewInputBorder.IsVisible = false;
                    }        
                    else
                    {
                        baseEntry.IsBorderLess = true;
                        boxViewInputBorder.IsVisible = true;
                    }
                }
            }
        }

        public BorderTypes BorderType
        {
			get
			{ return borderType; }
            // Re-applies IsBorderLess after the change. It stays true only if the control was
            // fully borderless before; otherwise false is passed so the border is redrawn for the
            // new type. Switching from a type that showed boxViewInputBorder to None gives false,
            // and the entry's own border becomes visible.
            set
            {
                borderType = value;
                this.IsBorderLess = baseEntry.IsBorderLess && !boxViewInputBorder.IsVisible;
            }
        }

		/// <summary>
		/// Raised by OnCompleted with this control as sender.
		/// </summary>
		public event EventHandler Completed;

		/// <summary>
		/// True between OnFocused and OnUnfocused; the Text setter checks it to avoid reformatting
		/// currency while the user types.
		/// </summary>
		bool bIsFocused = false;

        public String AccessibilityID
        {
            get{return baseEntry.AccessibilityID;}
            set{baseEntry.AccessibilityID = value;}
        }
        
        /// <summary>
        /// Creates the inner entry, hooks its events, adds it and the drop-down icon to the input
        /// row, and attaches the caption tap gesture.
        /// </summary>
        public talrarelEntry()
        {
            baseEntry = new talrarelBaseEntry() { VerticalOptions = LayoutOptions.Center };
            // The handlers pass this control, not the inner entry, as sender, which is what lets
            // OnUnfocused cast its sender to talrarelEntry.
            baseEntry.Focused +=  (o,e)=>{OnFocused(this, e);};
            baseEntry.Unfocused+=  (o,e)=>{OnUnfocused(this, e);};
            baseEntry.TextChanged += Changed;
            baseEntry.Completed += (o, e) => { OnCompleted(this, e); };

			input.Orientation = StackOrientation.Horizontal;
            // Theme defaults for border type and alignment apply only when theming is enabled and
            // the theme value is not blank.
            if(talrarelConfigurations.ApplyTheme)
            {
				if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.BorderType))
				{
					this.BorderType = Util.GetEnum<BorderTypes>(Theme.talrarelStyle.Input.DefaultValues.BorderType);
				}
				if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment))
				{
					this.HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment);
				}
            }

            // Read-only rendering disables the inner entry directly, bypassing the IsEnabled
            // property, so colours and the caption gesture are not changed here.
            baseEntry.IsEnabled = !RenderAsReadOnly;
            baseEntry.Margin = 0;
			input.Children.Add(baseEntry);
			// Index 0 is baseEntry, added just above, which is stretched to fill the row.
			input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;
			input.Padding = 0;

            iconDropDown = new talrarelIcon(
	            "FontAwesome_Pro_Regular.otf"
            ) 
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Icon = IconSet.md_Arrow_Drop_Down,
                IconColor = Color.Transparent,
                IconBackgroundColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                IconPadding = 0,
                WidthRequest = 1
            };
			input.Children.Add(iconDropDown);

            tapGestureCaption = new TapGestureRecognizer();
            tapGestureCaption.Tapped += (a, c) => { baseEntry.Focus();};
            // Attached regardless of state, even when RenderAsReadOnly disabled the entry above.
            CaptionLabelLayout.GestureRecognizers.Add(tapGestureCaption);
        }

		/// <summary>
		/// Prepares the text for editing: errors from the last check are cleared, and currency or
		/// phone display formatting is removed.
		/// </summary>
		void OnFocused(Object sender, FocusEventArgs e)
		{
			this.errorMessages.Clear();
            // Set before Text is assigned at the end, so the Text setter leaves the stripped
            // currency text alone.
            bIsFocused = true;
            switch (this.InputType)
            {
                case talrarelInputType.Currency:
                    // Without a culture the currency text is left as it is.
                    if (talrarelConfigurations.CultureInfo == null)
                    {
                        break;
                    }
                    // Empty or "0" becomes the formatted zero, which keeps its symbol, e.g.
                    // "$0.00"; other text loses only the symbol, so "$1,234.50" becomes
                    // "1,234.50".
                    if (String.IsNullOrEmpty(baseEntry.Text) || baseEntry.Text == "0")
                    {
                        baseEntry.Text = string.Format(talrarelConfigurations.CultureInfo, "{0:C}", decimal.Parse("0"));
                    }
                    else
                    {
                        baseEntry.Text = baseEntry.Text.Replace(talrarelConfigurations.CultureInfo.NumberFormat.CurrencySymbol, "");
                    }                                
                    break;
                case talrarelInputType.Telephone:
                    // Text starting with "~" is cleared; other text loses spaces, parentheses and
                    // dashes, so "(123) 456-7890" becomes "1234567890".
                    if (String.IsNullOrEmpty(baseEntry.Text) || baseEntry.Text.StartsWith("~", StringComparison.CurrentCulture))
                    {
                        baseEntry.Text = "";
                    }
                    else
                    {
                        baseEntry.Text = baseEntry.Text.Trim();
                        baseEntry.Text = baseEntry.Text.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "");
                    }
                    break;
            }
            // inputValue and Text are synchronised with the edited text before the Focused event
            // is raised.
            this.inputValue = baseEntry.Text;
            this.Text = baseEntry.Text;

			RaiseEvent(sender, e, talrarelBaseInput.talrarelBaseInputEvents.Focused);
        }

	    /// <summary>
	    /// Restores display formatting once editing ends and runs the required-phone length check.
	    /// </summary>
	    void OnUnfocused(Object sender, FocusEventArgs e)
		{
			// Cleared first, so the Text assignment at the end can reformat currency through the
			// Text setter.
			bIsFocused = false;
        	talrarelEntry this_sender = (talrarelEntry)sender;
            switch (this.InputType)
            {
                case talrarelInputType.Currency:                
						this.errorMessages.Clear();
                        // Empty text becomes the formatted zero; text that parses under the
                        // configured culture is shown as currency, e.g. 1234.5 as "$1,234.50"
                        // under en-US; unparsable text stays as typed.
                        if (String.IsNullOrEmpty(baseEntry.Text))
                        {
                            baseEntry.Text = string.Format(talrarelConfigurations.CultureInfo, "{0:C}", decimal.Parse("0"));
                        }
                        else
                        {
                            decimal amount;
                            if (decimal.TryParse(baseEntry.Text, NumberStyles.Currency & ~NumberStyles.AllowParentheses, talrarelConfigurations.CultureInfo, out amount))
                            {
                                baseEntry.Text = string.Format(talrarelConfigurations.CultureInfo, "{0:C}", amount);
                            }
                        }
                    break;
                case talrarelInputType.Telephone:
					this.errorMessages.Clear();
                    // For a required field the current Text must be 10 to 16 characters long;
                    // otherwise an error is recorded and the break skips formatting.
                    if (this_sender.IsRequired == true)
                    {
                        if (this.Text.Length < 10 || this.Text.Length > 16)
                        {
                            errorMessages.Add(this.Caption + " has invalid phone number.");
                            break;
                        }
                    }
                    String s = "";
                    // Only exactly ten characters are grouped: "1234567890" becomes "(123)
                    // 456-7890"; any other length is kept as typed.
                    if (!String.IsNullOrEmpty(baseEntry.Text) && baseEntry.Text.Length == 10)
                    {
                        s = s + "(" + baseEntry.Text.Substring(0, 3) + ")";
                        s = s + " " + baseEntry.Text.Substring(3, 3) + "-";
                        s = s + baseEntry.Text.Substring(6, 4);
                        baseEntry.Text = s;
                    }
                    break;
            }
            this.inputValue = baseEntry.Text;
            this.Text = baseEntry.Text;

			RaiseEvent(sender, e, talrarelBaseInput.talrarelBaseInputEvents.Unfocused);
		}

		/// <summary>
		/// On Android the keyboard is closed through the registered IForceKeyboardDismissalService
		/// before Completed is raised with this control as sender.
		/// </summary>
		internal virtual void OnCompleted(Object sender, EventArgs e)
		{
			if(Device.RuntimePlatform == "Android")
			{
				DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
			}
			Completed?.Invoke(this, e);
		}

        /// <summary>
        /// Runs on every text change of the inner entry. It reports the change, copies the text
        /// into inputValue and Text, and checks it for the current InputType. Valid Number,
        /// pattern-based Currency and Telephone text is then rewritten through sTextFormat.
        /// </summary>
        void Changed(Object sender, TextChangedEventArgs e)
        {
            // Null old or new text is reported as an empty string.
            ValueChangedEventArgs v = new ValueChangedEventArgs { oValue = ((e.OldTextValue == null) ? "" : e.OldTextValue), nValue = ((e.NewTextValue == null) ? "" : e.NewTextValue) };
            RaiseEvent(sender, v, talrarelBaseInput.talrarelBaseInputEvents.ValueChanged);

            // Errors are rebuilt on each change, so only problems with the current text remain.
            this.errorMessages.Clear();
			// Starts valid; the checks below decide the final value.
			Boolean bIsValid = true;
            this.inputValue = baseEntry.Text;
            this.Text = baseEntry.Text;

            switch (this.InputType)
            {
                case talrarelInputType.Number:
                    if (!String.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        Double d;
                        bIsValid = Double.TryParse(e.NewTextValue, out d);
                        // The range applies only when at least one bound is non-zero. With
                        // MinValue 0 and MaxValue 100, "150" fails, and the break skips the
                        // decimal checks and formatting; MaxLength is still checked after the
                        // switch.
                        if (bIsValid && (this.MinValue != 0 || this.MaxValue != 0))
                        {
                            if ((d < this.MinValue) || (d > this.MaxValue))
                            {
                                bIsValid = false;
                                errorMessages.Add(this.Caption + ": valid range is " + this.MinValue.ToString() + " - " + this.MaxValue.ToString());
                                break;
                            }
                        }
                        // With no decimal places any '.' makes the value invalid, e.g. "3.5".
                        if (this.DecimalPlaces == 0)
                        {
                            bIsValid = !e.NewTextValue.Contains(".");
                            if (!bIsValid)
                            {
                                errorMessages.Add(this.Caption + " cannot have decimals.");
                            }
                        }
                        else
                        {
                            String ts = e.NewTextValue;
                            // A lone "." is reported as an invalid number. Other text is
                            // normalised before the decimal check, so "12." is tested as "12.0"
                            // and ".5" as "0.5".
                            if (ts.Contains(".") && ts.IndexOf(".") == 0 && ts.Length == 1)
                            {
                                this.errorMessages.Add(this.Caption + " has invalid Number");
                            }
                            else
                            {
                                if (ts.Contains(".") && ts.LastIndexOf(".") == ts.Length - 1)
                                {
                                    ts = ts + "0";
                                }
                                else if (ts.IndexOf(".") == 0 && ts.Length > 1)
                                {
                                    ts = "0" + ts;
                                }
                                bIsValid = Util.IsDecimalNumberValid(ts, this.DecimalPlaces.ToString());
                                if (!bIsValid)
                                {
                                    this.errorMessages.Add(this.Caption + " cannot have more than " + this.DecimalPlaces.ToString() + " decimals.");
                                }
                            }
                        }
                        // Valid text is rewritten through the pattern built by InputType.
                        if (bIsValid)
                        {
                            baseEntry.Text = string.Format(sTextFormat, baseEntry.Text);
                        }
                    }
                    break;
                case talrarelInputType.Currency:
                    // Pattern checks run only when sTextFormat is non-empty, which InputType
                    // arranges only when no culture is configured; with a culture, text takes the
                    // branch below.
                    if (!String.IsNullOrWhiteSpace(e.NewTextValue) && !String.IsNullOrEmpty(sTextFormat))
                    {
                        Double d;
                        bIsValid = Double.TryParse(e.NewTextValue, out d);
                        if (bIsValid && (this.MinValue != 0 || this.MaxValue != 0))
                        {
                            if ((d < this.MinValue) || (d > this.MaxValue))
                            {
                                bIsValid = false;
                                errorMessages.Add(this.Caption + ": valid range is " + this.MinValue.ToString() + " - " + this.MaxValue.ToString());
                                break;
                            }
                        }
                        if (this.DecimalPlaces == 0)
                        {
                            bIsValid = !e.NewTextValue.Contains(".");
                            if (!bIsValid)
                            {
                                errorMessages.Add(this.Caption + " cannot have decimals.");
                            }
                        }
                        else
                        {
                            String ts = e.NewTextValue;
                            if (ts.Contains(".") && ts.IndexOf(".") == 0 && ts.Length == 1)
                            {
                                this.errorMessages.Add(this.Caption + " has invalid Number");
                            }
                            else
                            {
                                if (ts.Contains(".") && ts.LastIndexOf(".") == ts.Length - 1)
                                {
                                    ts = ts + "0";
                                }
                                else if (ts.IndexOf(".") == 0 && ts.Length > 1)
                                {
                                    ts = "0" + ts;
                                }
                                bIsValid = Util.IsDecimalNumberValid(ts, this.DecimalPlaces.ToString());
                                if (!bIsValid)
                                {
                                    this.errorMessages.Add(this.Caption + " cannot have more than " + this.DecimalPlaces.ToString() + " decimals.");
                                }
                            }
                        }
                        if (bIsValid)
                        {
                            baseEntry.Text = string.Format(sTextFormat, baseEntry.Text);
                        }
                    }
                    else
                    {
                        // In this branch the input counts as valid; only a lone "." records an
                        // error.
                        bIsValid = true;
                        String s = e.NewTextValue;
                        if (s.Contains(".") && s.IndexOf(".") == 0 && s.Length == 1)
                        {
                            this.errorMessages.Add(this.Caption + " has invalid Number");
                        }
                        else if (s.Contains(".") && s.LastIndexOf(".") == s.Length - 1)
                        {
                            s = "" + s + "0";
                        }
                        else if (s.IndexOf(".") == 0 && s.Length > 1)
                        {
                            s = "0" + s;
                        }

                    }
                    break;
                case talrarelInputType.Email:
                    // Blank text is accepted; other text must pass Util.IsEmailValid.
                    if (!String.IsNullOrWhiteSpace(e.NewTextValue) && !Util.IsEmailValid(e.NewTextValue))
                    {
                        bIsValid = false;
                        errorMessages.Add(this.Caption + " has invalid email id.");
                    }
                    break;
                case talrarelInputType.Telephone:
                    if (!String.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        // A '+' anywhere but the first position fails, as in "1+234567". Otherwise
                        // the text must be 7 to 20 characters long and pass Util.IsPhoneValid, so
                        // "12345" is too short.
                        bIsValid = e.NewTextValue.IndexOf('+') > 0 ? false : e.NewTextValue.Length > 6 && e.NewTextValue.Length <= 20 && Util.IsPhoneValid(e.NewTextValue);
                        if (bIsValid)
                        {
                            baseEntry.Text = string.Format(sTextFormat, baseEntry.Text);
                        }
                        else
                        {
                            errorMessages.Add(this.Caption + " has invalid phone number.");
                        }
                    }
                    break;
            }

			// Measured on inputValue, the raw text copied before any reformatting, and applied to
			// every input type; the breaks above only leave the switch, so this check still runs.
			if(MaxLength > 0 && inputValue.Length > MaxLength)
		    {
                bIsValid = false;
                errorMessages.Add(this.Caption + " cannot have more than " + this.MaxLength + " characters.");
            }
			
			// A failed check replaces inputValue with the marker "~INVALID~".
			if(!bIsValid)
			{
				this.inputValue = "~INVALID~";
			}
        }
    }
}
