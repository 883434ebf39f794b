/*
 * Wraps a talrarelBaseEditor (a multi-line editor) inside the caption-and-input layout inherited
 * from talrarelBaseInput, and adds a bindable property surface on top of it. Each bindable
 * property has a change callback that pushes the new value into baseEditor, and most CLR setters
 * also write baseEditor directly before calling SetValue. Most getters read baseEditor rather than
 * the stored bindable value. The constructor builds baseEditor first, forwards its focus, text and
 * completion events through RaiseEvent and OnCompleted, applies theme defaults, and places the
 * caption left, right, top or bottom. TextChanged keeps the Text property in sync and enforces
 * MaxLength by trimming text and recording an error message.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelEditor : talrarelBaseInput
    {
        /// <summary>
        /// Created at the end of the constructor, so it is null until then; the IsEnabled code
        /// checks for null before adding or removing it from the caption layout.
        /// </summary>
        TapGestureRecognizer tapGestureCaption;
        /// <summary>
        /// The inner editor that all forwarding properties read and write. The change callbacks
        /// skip it while it is null.
        /// </summary>
        talrarelBaseEditor baseEditor;
        /// <summary>
        /// Two-way by default, so edits made in the inner editor and copied into Text by
        /// TextChanged flow back to a bound source.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: "Text", returnType: typeof(string), declaringType: typeof(talrarelEditor), defaultValue: "", defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnTextChanged);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(propertyName: "TextColor", returnType: typeof(Color), declaringType: typeof(talrarelEditor), defaultValue: Color.Black, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnTextColorChanged);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(propertyName: "BackgroundColor", returnType: typeof(Color), declaringType: typeof(talrarelEditor), defaultValue: Color.Black, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnBackgroundColorChanged);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(propertyName: "IsEnabled", returnType: typeof(bool), declaringType: typeof(talrarelEditor), defaultValue: true, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnIsEnabledChanged);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(propertyName: "Placeholder", returnType: typeof(string), declaringType: typeof(talrarelEditor), defaultValue: "", defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnPlaceHolderChanged);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(propertyName: "FontFamily", returnType: typeof(string), declaringType: typeof(talrarelEditor), defaultValue: Editor.FontFamilyProperty.DefaultValue, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnFontFamilyChanged);
        /// <summary>
        /// Default of 16 is stored as a double because the property's return type is double, and a
        /// boxed int would not match it.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(propertyName: "FontSize", returnType: typeof(double), declaringType: typeof(talrarelEditor), defaultValue: Convert.ToDouble(16), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnFontSizeChanged);

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var baseEditor = ((talrarelEditor)bindable).baseEditor;
            if (newValue != null && baseEditor != null)
            {
                baseEditor.Text = (string)newValue;
            }
        }
        /// <summary>
        /// Unlike the other getters, this reads the stored bindable value. TextChanged keeps that
        /// value equal to the inner editor's text.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                baseEditor.Text = value;
                SetValue(TextProperty, value);
            }
        }

        private static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var baseEditor = ((talrarelEditor)bindable).baseEditor;
            if (newValue != null && baseEditor != null)
            {
                baseEditor.TextColor = (Color)newValue;
            }
        }
        /// <summary>
        /// The getter reports the inner editor's current color, which the IsEnabled logic may have
        /// replaced with a theme color.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return baseEditor.TextColor;
            }
            set
            {
                baseEditor.TextColor = value;
                SetValue(TextColorProperty, value);
            }
        }

        private static void OnBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var baseEditor = ((talrarelEditor)bindable).baseEditor;
            if (newValue != null && baseEditor != null)
            {
                baseEditor.BackgroundColor = (Color)newValue;
            }
        }

        public Color BackgroundColor
        {
            get
            {
                return baseEditor.BackgroundColor;
            }
            set
            {
                baseEditor.BackgroundColor = value;
                SetValue(BackgroundColorProperty, value);
            }
        }

        public TextAlignment HorizontalTextAlignment
        {
            get
            {
                return baseEditor.HorizontalTextAlignment;
            }
            set { baseEditor.HorizontalTextAlignment = value; }
        }
        /// <summary>
        /// Zero or a negative value means no limit; only TextChanged reads this.
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Also runs for bindings and styles that bypass the CLR setter. Enabling applies the theme
        /// input text color and reattaches the caption tap. Disabling applies the theme
        /// disabled-text color and detaches the tap, so tapping the caption no longer focuses the
        /// editor. The Contains checks keep the recognizer from being added twice or removed when
        /// absent.
        /// </summary>
        private static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var editor = (talrarelEditor)bindable;
            if (newValue != null && editor != null && editor.baseEditor != null)
            {
                editor.baseEditor.IsEnabled = (bool)newValue;
                if (editor.baseEditor.IsEnabled)
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                        editor.baseEditor.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                    if (editor.tapGestureCaption != null && !editor.CaptionLabelLayout.GestureRecognizers.Contains(editor.tapGestureCaption))
                    {
                        editor.CaptionLabelLayout.GestureRecognizers.Add(editor.tapGestureCaption);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                        editor.baseEditor.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                    if (editor.tapGestureCaption != null && editor.CaptionLabelLayout.GestureRecognizers.Contains(editor.tapGestureCaption))
                    {
                        editor.CaptionLabelLayout.GestureRecognizers.Remove(editor.tapGestureCaption);
                    }
                }
            }
        }

        /// <summary>
        /// The setter writes the inner editor before SetValue. SetValue then runs
        /// OnIsEnabledChanged only when the value differs, and the setter repeats the color and
        /// gesture handling itself, so the result is the same whether or not the callback ran.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return baseEditor.IsEnabled;
            }
            set
            {
                baseEditor.IsEnabled = value;
                SetValue(IsEnabledProperty, value);
                if (value)
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                        this.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                    if (this.tapGestureCaption != null && !CaptionLabelLayout.GestureRecognizers.Contains(this.tapGestureCaption))
                    {
                        CaptionLabelLayout.GestureRecognizers.Add(this.tapGestureCaption);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                        this.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                    if (this.tapGestureCaption != null && CaptionLabelLayout.GestureRecognizers.Contains(this.tapGestureCaption))
                    {
                        CaptionLabelLayout.GestureRecognizers.Remove(this.tapGestureCaption);
                    }
                }
            }
        }

        private static void OnPlaceHolderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var baseEditor = ((talrarelEditor)bindable).baseEditor;
            if (newValue != null && baseEditor != null)
            {
                baseEditor.Placeholder = (string)newValue;
            }
        }
        public string Placeholder
        {
            get
            {
                return baseEditor.Placeholder;
            }
            set
            {
                baseEditor.Placeholder = value;
                SetValue(PlaceholderProperty, value);
            }
        }

        private static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var baseEditor = ((talrarelEditor)bindable).baseEditor;
            if (newValue != null && baseEditor != null)
            {
                baseEditor.FontFamily = Util.GetFontFamily((string)newValue);
            }
        }
        /// <summary>
        /// Names go through Util.GetFontFamily before they reach the inner editor, and the setter
        /// stores the converted name as the bindable value.
        /// </summary>
        public string FontFamily
        {
            get
            {
                return baseEditor.FontFamily;
            }
            set
            {
                string font = Util.GetFontFamily(value);
                baseEditor.FontFamily = font;
                SetValue(FontFamilyProperty, font);
            }
        }
        private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var baseEditor = ((talrarelEditor)bindable).baseEditor;
            if (newValue != null && baseEditor != null)
            {
                baseEditor.FontSize = (double)newValue;
            }
        }
        public double FontSize
        {
            get
            {
                return baseEditor.FontSize;
            }
            set
            {
                baseEditor.FontSize = value;
                SetValue(FontSizeProperty, value);
            }
        }

        /// <summary>
        /// The TextArea border and corner properties, like HorizontalTextAlignment and
        /// AccessibilityID, are plain pass-throughs to the inner editor with no bindable backing.
        /// </summary>
        public LineStyles TextAreaBorderStyle
        {
            get
            {
                return baseEditor.BorderStyle;
            }
            set
            {
                baseEditor.BorderStyle = value;
            }
        }

        public Color TextAreaBorderColor
        {
            get
            {
                return baseEditor.BorderColor;
            }
            set
            {
                baseEditor.BorderColor = value;
            }
        }

        public float TextAreaBorderThickness
        {
            get
            {
                return baseEditor.BorderThickness;
            }
            set
            {
                baseEditor.BorderThickness = value;
            }
        }
        public float TextAreaCornerRadius
        {
            get
            {
                return baseEditor.CornerRadius;
            }
            set
            {
                baseEditor.CornerRadius = value;
            }
        }

        /// <summary>
        /// Raised from OnCompleted with this control, not the inner editor, as sender.
        /// </summary>
        public event EventHandler Completed;

        /// <summary>
        /// The requested value is kept in isBorderLess so that BorderType can reapply it. If
        /// borderless was requested, both borders are hidden. Otherwise the Default border type
        /// uses the inner editor's own border, and any other type hides it and shows
        /// boxViewInputBorder. The getter returns the inner editor's flag, so it reads true when
        /// false was requested but BorderType is not Default.
        /// </summary>
        public bool IsBorderLess
        {
            get
            {
                return baseEditor.IsBorderLess;
            }
            set
            {
                isBorderLess = value;
                if (value)
                {
                    baseEditor.IsBorderLess = true;
                    this.boxViewInputBorder.IsVisible = false;
                }
                else
                {
                    if (this.BorderType == BorderTypes.Default)
                    {
                        baseEditor.IsBorderLess = false;
                        this.boxViewInputBorder.IsVisible = false;
                    }
                    else
                    {
                        baseEditor.IsBorderLess = true;
                        this.boxViewInputBorder.IsVisible = true;
                    }
                }
            }
        }

        bool isBorderLess;
        BorderTypes borderType;
        /// <summary>
        /// Reassigning IsBorderLess from the cached flag recalculates which of the two borders is
        /// visible for the new type.
        /// </summary>
        public BorderTypes BorderType
        {
            get
            {
                return borderType;
            }
            set
            {
                borderType = value;
                IsBorderLess = isBorderLess;
            }
        }

        /// <summary>
        /// Write-only. True lets the editor grow as text changes; false turns automatic sizing off.
        /// </summary>
        public bool AutoSize
        {
            set
            {
                this.baseEditor.AutoSize = value ? EditorAutoSizeOption.TextChanges : EditorAutoSizeOption.Disabled;
            }
        }

        CaptionPositions captionPosition;
        /// <summary>
        /// Hides the base property. Left and Right are laid out here by RenderByCaptionPosition,
        /// while Top and Bottom are passed to the base class. The !isRendered test forces the
        /// layout to be applied even when the same value is assigned again before rendering.
        /// </summary>
        public new CaptionPositions CaptionPosition
        {
            get
            {
                return captionPosition;
            }
            set
            {
                if (captionPosition != value || !isRendered)
                {
                    captionPosition = value;
                    if (captionPosition == CaptionPositions.Left || captionPosition == CaptionPositions.Right)
                    {
                        RenderByCaptionPosition();
                    }
                    if (captionPosition == CaptionPositions.Top || captionPosition == CaptionPositions.Bottom)
                        base.CaptionPosition = captionPosition;
                }
            }
        }

        public string AccessibilityID
        {
            get
            {
                return baseEditor.AccessibilityID;
            }
            set
            {
                baseEditor.AccessibilityID = value;
            }
        }

        /// <summary>
        /// The inner editor is created before anything else because the theme defaults below assign
        /// BorderType, HorizontalTextAlignment and CaptionPosition, whose setters use baseEditor.
        /// </summary>
        public talrarelEditor()
        {
            baseEditor = new talrarelBaseEditor()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            baseEditor.Focused += (object o, FocusEventArgs e) => { RaiseEvent(o, e, talrarelBaseInputEvents.Focused); };
            baseEditor.Unfocused += (object o, FocusEventArgs e) => { RaiseEvent(o, e, talrarelBaseInputEvents.Unfocused); };
            baseEditor.TextChanged += TextChanged;
            baseEditor.Completed += (object o, EventArgs e) => { OnCompleted(this, e); };
            // Theme defaults are applied only when theming is enabled, and only for settings that
            // are not blank.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.BorderType))
                {
                    this.BorderType = Util.GetEnum<BorderTypes>(Theme.talrarelStyle.Input.DefaultValues.BorderType);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment))
                {
                    this.HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition))
                {
                    this.CaptionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.PlaceholderColor))
                {
                    this.baseEditor.PlaceholderColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.PlaceholderColor);
                }
            }

            // Read-only rendering starts the editor disabled, using the inner editor directly
            // without the theme color and gesture handling of the IsEnabled setter.
            this.baseEditor.IsEnabled = !this.RenderAsReadOnly;
            this.input.Children.Add(baseEditor);

            // Repeats the side layout for a caption position that is already Left or Right at this
            // point, so that the grid is rebuilt after the editor has been added to input.
            if (captionPosition == CaptionPositions.Left || captionPosition == CaptionPositions.Right)
            {
                RenderByCaptionPosition();
            }

            tapGestureCaption = new TapGestureRecognizer();
            // Tapping the caption moves focus into the editor.
            tapGestureCaption.Tapped += (sender, args) =>
            {
                this.baseEditor.Focus();
            };
            CaptionLabelLayout.GestureRecognizers.Add(tapGestureCaption);
        }

        /// <summary>
        /// Builds a one-row grid with the caption and input side by side and makes it the only
        /// child of layoutMaster. The old grid's children are cleared first, so layoutLabel and
        /// layoutInput are detached from their previous parent before they are added to the new
        /// grid.
        /// </summary>
        void RenderByCaptionPosition()
        {
            if (this.layoutMaster.Children.Count > 0 && this.layoutMaster.Children[0] is Grid oldMaster)
                oldMaster.Children.Clear();
            this.layoutMaster.Children.Clear();

            Grid master = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            master.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            master.HorizontalOptions = LayoutOptions.FillAndExpand;

            this.input.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.input.VerticalOptions = LayoutOptions.FillAndExpand;

            // Left uses an Auto column for the caption and a Star column for the input, so the
            // input takes the remaining width. Right reverses the columns and aligns the caption
            // label to the end.
            if (captionPosition == CaptionPositions.Left)
            {
                master.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                master.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

                master.Children.Add(layoutLabel, 0, 0);
                master.Children.Add(layoutInput, 1, 0);
            }
            else if (this.CaptionPosition == CaptionPositions.Right)
            {
                this.labelCaption.HorizontalOptions = LayoutOptions.End;

                master.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                master.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                master.Children.Add(layoutInput, 0, 0);
                master.Children.Add(layoutLabel, 1, 0);
            }


            this.layoutMaster.Children.Add(master);
        }
        /// <summary>
        /// On Android the keyboard is dismissed through a platform service from DependencyService
        /// before subscribers are notified.
        /// </summary>
        internal virtual void OnCompleted(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "Android")
            {
                var forceKeyboard = DependencyService.Get<IForceKeyboardDismissalService>();
                forceKeyboard.DismissKeyboard();
            }
            if (Completed != null)
                Completed(this, e);
        }

        /// <summary>
        /// Replaces TextChanged from the base class and is wired to the inner editor's TextChanged
        /// event.
        /// </summary>
        public virtual new void TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null old or new text is reported as an empty string, so ValueChanged handlers
            // always receive non-null strings.
            ValueChangedEventArgs valueChangedEventArgs = new ValueChangedEventArgs()
            {
                oValue = e.OldTextValue == null ? "" : e.OldTextValue,
                nValue = e.NewTextValue == null ? "" : e.NewTextValue
            };
            this.RaiseEvent(sender, valueChangedEventArgs, talrarelBaseInputEvents.ValueChanged);
            // Errors from the previous edit are discarded before the new text is checked.
            this.errorMessages.Clear();
            inputValue = baseEditor.Text;
            // Copies the editor text into the bindable Text property, so two-way bindings see
            // every edit.
            Text = this.baseEditor.Text;
            // Only the last character is removed on each call. For example, with MaxLength 5,
            // "abcdef" becomes "abcde" and the message "<Caption> cannot have more than 5
            // characters." is added.
            if (MaxLength > 0 && inputValue.Length > MaxLength)
            {
                baseEditor.Text = baseEditor.Text.Remove(inputValue.Length - 1, 1);
                this.errorMessages.Add(this.Caption + " cannot have more than " + MaxLength + " characters.");
            }
        }
    }

    /// <summary>
    /// An Entry subclass with two plain settable properties and no behavior of its own.
    /// </summary>
    class talrarelBaseEntry : Entry
    {
        public bool IsBorderLess { get; set; }
        public string AccessibilityID { get; set; }
    }
}
