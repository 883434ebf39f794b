using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// talrarel badge.
    /// </summary>
    public class talrarelBadge : AbsoluteLayout
    {
        /// <summary>
        /// The is enabled property.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(propertyName: nameof(IsEnabled), returnType: typeof(bool), declaringType: typeof(talrarelBadge), defaultValue: true, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnIsEnabledChanged);

        /// <summary>
        /// The text property.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: nameof(Text), returnType: typeof(string), declaringType: typeof(talrarelBadge), defaultValue: "", defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The text color property.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(propertyName: nameof(TextColor), returnType: typeof(Color), declaringType: typeof(talrarelBadge), defaultValue: Color.White, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The corner radius property.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(propertyName: nameof(CornerRadius), returnType: typeof(float), declaringType: typeof(talrarelBadge), defaultValue: Convert.ToSingle(0), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The box border color property.
        /// </summary>
        public static readonly BindableProperty BoxBorderColorProperty = BindableProperty.Create(propertyName: nameof(BoxBorderColor), returnType: typeof(Color), declaringType: typeof(talrarelBadge), defaultValue: Color.Default, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The box color property.
        /// </summary>
        public static readonly BindableProperty BoxColorProperty = BindableProperty.Create(propertyName: nameof(BoxColor), returnType: typeof(Color), declaringType: typeof(talrarelBadge), defaultValue: Color.Default, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The tag property.
        /// </summary>
        public static readonly BindableProperty TagProperty = BindableProperty.Create(propertyName: nameof(Tag), returnType: typeof(string), declaringType: typeof(talrarelBadge), defaultValue: "", defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The accessibility ID property.
        /// </summary>
        public static readonly BindableProperty AccessibilityIDProperty = BindableProperty.Create(propertyName: nameof(AccessibilityID), returnType: typeof(string), declaringType: typeof(talrarelBadge), defaultValue: "", defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Is enabled or not?
        /// </summary>
        private bool isEnabled = true;

        /// <summary>
        /// Whether the badge keeps proportionate dimensions.
        /// </summary>
        private readonly bool ProportionateDimensions = true;

        /// <summary>
        /// The tap gesture recognizer.
        /// </summary>
        private readonly TapGestureRecognizer tapGestureRecognizer;

        /// <summary>
        /// The clicked event handler.
        /// </summary>
        public event EventHandler Clicked;

        /// <summary>
        /// The box.
        /// </summary>
        protected talrarelFrame Box;

        /// <summary>
        /// The label.
        /// </summary>
        protected Xamarin.Forms.Label Label;

        /// <summary>
        /// On the is enabled changed.
        /// </summary>
        /// <param name="bindable">Bindable.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        private static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Runs only when IsEnabledProperty itself changes, through a binding or SetValue. The
            // IsEnabled wrapper keeps its own field and repeats this logic, so both paths must
            // stay in step.
            talrarelBadge badge = (talrarelBadge)bindable;

            if (newValue != null && badge != null)
            {
                badge.isEnabled = (bool)newValue;
                // The recognizer is created last in the constructor. A change that arrives before
                // then only updates the flag.
                if (badge.tapGestureRecognizer != null)
                {
                    if (badge.isEnabled)
                    {
                        // Checked first so the collection holds at most one copy of the
                        // recognizer, however often the value is set true.
                        if (!badge.GestureRecognizers.Contains(badge.tapGestureRecognizer))
                        {
                            badge.GestureRecognizers.Add(badge.tapGestureRecognizer);
                        }
                    }
                    else
                    {
                        if (badge.GestureRecognizers.Contains(badge.tapGestureRecognizer))
                        {
                            badge.GestureRecognizers.Remove(badge.tapGestureRecognizer);
                        }
                    }
                }
            }
        }

        #region property wrappers

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }

            set
            {
                isEnabled = value;
                if (tapGestureRecognizer != null)
                {
                    if (isEnabled)
                    {
                        if (!GestureRecognizers.Contains(tapGestureRecognizer))
                        {
                            GestureRecognizers.Add(tapGestureRecognizer);
                        }
                    }
                    else
                    {
                        if (GestureRecognizers.Contains(tapGestureRecognizer))
                        {
                            GestureRecognizers.Remove(tapGestureRecognizer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }

            set
            {
                // Null is stored as empty. Visibility follows the text only when it is set through
                // this wrapper. A value written to TextProperty directly, for example by the
                // two-way label binding, leaves IsVisible as it was.
                var val = value ?? string.Empty;
                SetValue(TextProperty, val);
                // Empty text hides the whole badge: "" hides it, "3" shows it.
                if (val.Length == 0)
                {
                    IsVisible = false;
                }
                else
                {
                    IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of the text.
        /// </summary>
        /// <value>The color of the text.</value>
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }

            set
            {
                SetValue(TextColorProperty, value);
                // Label must already exist. The constructor only sets TextColor after creating it.
                Label.TextColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the corner radius.
        /// </summary>
        /// <value>The corner radius.</value>
        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }

            set
            {
                // A non-zero value also turns off the automatic rounding in OnSizeAllocated.
                Box.CornerRadius = value;
                SetValue(CornerRadiusProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the border thickness of box.
        /// </summary>
        /// <value>The border thickness of box.</value>
        public float BoxBorderThickness
        {
            // This is not a bindable property; reads and writes go straight to the box.
            get
            {
                return Box.BorderThickness;
            }

            set
            {
                Box.BorderThickness = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the box border.
        /// </summary>
        /// <value>The color of the box border.</value>
        public Color BoxBorderColor
        {
            get { return (Color)GetValue(BoxBorderColorProperty); }

            set
            {
                SetValue(BoxBorderColorProperty, value);
                Box.BorderColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the box.
        /// </summary>
        /// <value>The color of the box.</value>
        public Color BoxColor
        {
            get { return (Color)GetValue(BoxColorProperty); }

            set
            {
                SetValue(BoxColorProperty, value);
                Box.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>The size of the font.</value>
        public double FontSize
        {
            get
            {
                return Label.FontSize;
            }

            set
            {
                Label.FontSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the badge text padding.
        /// </summary>
        /// <value>The badge text padding.</value>
        public Thickness BadgeTextPadding
        {
            get
            {
                return Label.Margin;
            }

            set
            {
                Label.Margin = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        /// <value>The color of the background.</value>
        public Color BackgroundColor
        {
            // Hides the inherited BackgroundColor. Through a talrarelBadge reference it colours
            // the box, while a VisualElement reference or BackgroundColorProperty still reaches
            // the layout itself.
            get
            {
                return BoxColor;
            }

            set
            {
                BoxColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the elevation.
        /// </summary>
        /// <value>The elevation.</value>
        internal float Elevation { get; set; }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>The tag.</value>
        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        /// <summary>
        /// Gets or sets the accessibility ID.
        /// </summary>
        /// <value>The accessibility ID.</value>
        public string AccessibilityID
        {
            get { return (string)GetValue(AccessibilityIDProperty); }

            set
            {
                // The prefix is added unless the text already contains it. So "cart" becomes
                // "acc_id_badge_cart", and setting that result again leaves it unchanged. A null
                // value throws at Contains.
                if (!value.Contains("acc_id_badge"))
                {
                    value = "acc_id_badge_" + value;
                }

                SetValue(AccessibilityIDProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Ons the size allocated.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            // The base runs first so Width and Height hold the new allocation.
            base.OnSizeAllocated(width, height);
            // Automatic rounding applies only while CornerRadius is still its default of 0 and a
            // real height is known.
            if (CornerRadius == 0 && Height > 0)
            {
                // On iOS the radius is half the height, so a height of 20 gives 10. On other
                // platforms a height of 20 gives 50.
                Box.CornerRadius = Device.RuntimePlatform == Device.iOS ? (float)Height / 2 : (float)Height * 2.5f;

                if (ProportionateDimensions)
                {
                    // Makes the badge square by raising the smaller side. A badge 20 high and 12
                    // wide requests width 20; one 30 wide and 20 high requests height 30. Equal
                    // sides take neither branch, so repeated allocations settle.
                    if (Height > Width && Width > 0)
                    {
                        WidthRequest = Height;
                    }
                    else if (Width > Height)
                    {
                        HeightRequest = Width;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TALRAREL.Mobile.Controls.talrarelBadge"/> class.
        /// </summary>
        /// <param name="proportionateDimensions">If set to <c>true</c> proportionate dimensions.</param>
        public talrarelBadge(bool proportionateDimensions = true)
       {
            ProportionateDimensions = proportionateDimensions;
            // Stays hidden until non-empty Text is set through the Text property.
            IsVisible = false;
            // Box and label ignore input, so taps fall through to the layout's own recognizer and
            // raise Clicked.
            Box = new talrarelFrame { Elevation = 0, InputTransparent = true };
            // Must come after Box is created, because the BoxColor setter writes
            // Box.BackgroundColor.
            BoxColor = Color.Red;
            Box.SetBinding(BoxView.CornerRadiusProperty, new Binding("CornerRadius", source: this));
            Box.SetBinding(talrarelBoxView.BorderColorProperty, new Binding("BoxBorderColor", source: this));
            Box.SetBinding(BoxView.ColorProperty, new Binding("BoxColor", source: this));
            // Proportional flags with (0, 0, 1, 1) stretch the box over the whole badge.
            Children.Add(Box, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;

            Label = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true,
                Margin = new Thickness(2, 2, 2, 2)
            };

            Label.SetBinding(Label.TextProperty, new Binding("Text", BindingMode.TwoWay, source: this));
            Box.Content = Label;

            // Theme values are strings. Numbers parse with InvariantCulture, so "0.5" reads the
            // same under every device locale, and a malformed number throws from the constructor.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Badge.DefaultValues.BackgroundColor))
                {
                    BoxColor = Theme.GetColor(talrarelStyle.Badge.DefaultValues.BackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.Badge.DefaultValues.FontSize))
                {
                    FontSize = double.Parse(talrarelStyle.Badge.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.Badge.DefaultValues.TextColor))
                {
                    TextColor = Theme.GetColor(talrarelStyle.Badge.DefaultValues.TextColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.Badge.DefaultValues.Opacity))
                {
                    Box.Opacity = double.Parse(talrarelStyle.Badge.DefaultValues.Opacity, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.Badge.DefaultValues.BorderColor))
                {
                    Box.BorderColor = Theme.GetColor(talrarelStyle.Badge.DefaultValues.BorderColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.Badge.DefaultValues.BorderThickness))
                {
                    Box.BorderThickness = float.Parse(talrarelStyle.Badge.DefaultValues.BorderThickness, System.Globalization.CultureInfo.InvariantCulture);
                }

                // On iOS the thickness is halved whether or not the theme set one, so 2 becomes 1.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Box.BorderThickness /= 2;
                }
            }

            if (HeightRequest > 0)
            {
                Box.CornerRadius = Device.RuntimePlatform == Device.iOS ? (float)HeightRequest / 2 : (float)HeightRequest * 2.5f;
            }

            // Created last, after Box and Label exist; until then the IsEnabled paths skip the
            // recognizer. Handlers receive the badge, not the recognizer, as sender.
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (object o, EventArgs e) => { Clicked?.Invoke(this, e); };
            GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
