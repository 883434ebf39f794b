/*
 * Builds a tappable tile from an icon and an optional text label, stacked inside a frame whose
 * order and orientation follow the chosen text position. The text position splits every styling
 * decision: for the four inside positions, background, elevation and sizing go to the outer frame,
 * and for the outside positions and DoNotShow they go to the icon while the frame stays
 * transparent. Setters that depend on that split are reapplied whenever TextPosition changes, so
 * the position can be set before or after them. Taps on the frame and taps on the icon both lead
 * to one handler, which animates the tile and then raises TileClicked.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelIconTile : talrarelFrame
    {
        /// <summary>
        /// Values set through a binding reach the icon through OnBadgeTextChanged, and the CLR
        /// setter below also writes the icon directly.
        /// </summary>
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(talrarelIconTile), "", BindingMode.OneWay, null,
                OnBadgeTextChanged);

        public static readonly BindableProperty IconSizeProperty =
              BindableProperty.Create(nameof(IconSize), typeof(double), typeof(talrarelIconTile), Convert.ToDouble(24), BindingMode.OneWay, null,
                  OnIconSizeChanged);

        /// <summary>
        /// Only the CLR setter copies Tag to the icon, so a value set through a binding stays on
        /// the tile and does not reach the icon.
        /// </summary>
        public static readonly BindableProperty TagProperty =
          BindableProperty.Create(nameof(Tag), typeof(string), typeof(talrarelIconTile), string.Empty, BindingMode.OneWay);

        /// <summary>
        /// Kept in a field so IsEnabled can detach this same recognizer from GestureRecognizers and
        /// reattach it later without creating a new one.
        /// </summary>
        private readonly TapGestureRecognizer tapGestureRecognizer;
        private readonly talrarelIcon tileIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf");

        /// <summary>
        /// Hidden until Text receives a non-blank value, so a tile without text lays out as the
        /// icon alone.
        /// </summary>
        private readonly talrarelLabel tileText = new talrarelLabel
        {
            IsVisible = false,
            LineBreakMode = LineBreakMode.WordWrap
        };

        /// <summary>
        /// Padding from the theme; RenderIconTile decides for each text position whether it goes to
        /// the frame, the icon, or both.
        /// </summary>
        private Thickness tilePadding = 0;
        private readonly talrarelStackLayout stkContent = new talrarelStackLayout { Spacing = 0 };

        /// <summary>
        /// Only remembers the last value given to HasShadow, because the visible shadow comes from
        /// the icon's elevation.
        /// </summary>
        private bool _hasShadow;

        /// <summary>
        /// Separate from the base IsEnabled, which the property below hides; ClickEvent checks this
        /// flag.
        /// </summary>
        private bool isEnabled = true;
        /// <summary>
        /// Remembered so TextPosition can reassign the color to the frame or to the icon after the
        /// position changes.
        /// </summary>
        private Color backgroundColor = Color.Transparent;

        public talrarelIconTile()
        {
            // Field initializers have already set textPosition to OutsideBelowIcon, so the default
            // elevation lands on the icon and the frame gets 0.
            Elevation = talrarelConfigurations.DefaultElevation;

            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ClickEvent;
            GestureRecognizers.Add(tapGestureRecognizer);
            // Icon clicks are routed to the same handler as frame taps, so both paths end in
            // ClickEvent.
            tileIcon.IconClicked += ClickEvent;

            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;

            tileIcon.HorizontalOptions = LayoutOptions.Center;
            tileText.HorizontalOptions = LayoutOptions.Center;

            tileIcon.VerticalOptions = LayoutOptions.Center;
            tileText.VerticalOptions = LayoutOptions.Center;

            tileText.VerticalTextAlignment = TextAlignment.Center;

            tileIcon.IsVisible = true;

            stkContent.HorizontalOptions = LayoutOptions.Center;
            stkContent.VerticalOptions = LayoutOptions.Center;

            Content = stkContent;

            // Each theme default is applied only when its string is non-blank, and the built-in
            // value is kept otherwise; numbers are parsed with the invariant culture, so "4.5"
            // reads as 4.5 under any device locale, and a malformed number throws FormatException
            // from the constructor.
            if (talrarelConfigurations.ApplyTheme)
            {
                TextFontAttributes = (talrarelStyle.IconTile.DefaultValues.TextBold ? FontAttributes.Bold : FontAttributes.None)
                                      | (talrarelStyle.IconTile.DefaultValues.TextItalic ? FontAttributes.Italic : FontAttributes.None);

                if (!string.IsNullOrWhiteSpace(talrarelStyle.IconTile.DefaultValues.Spacing))
                {
                    Spacing = double.Parse(talrarelStyle.IconTile.DefaultValues.Spacing, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.IconTile.DefaultValues.Padding))
                {
                    // Only stored here; it takes effect when RenderIconTile runs at the end of the
                    // constructor.
                    tilePadding = Util.GetThickness(talrarelStyle.IconTile.DefaultValues.Padding);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.IconTile.DefaultValues.IconSize))
                {
                    // Goes through the IconSize setter, which also reapplies the tile shape and
                    // the auto-size rules.
                    IconSize = double.Parse(talrarelStyle.IconTile.DefaultValues.IconSize, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.IconTile.DefaultValues.IconColor))
                {
                    IconColor = Theme.GetColor(talrarelStyle.IconTile.DefaultValues.IconColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.IconTile.DefaultValues.TextColor))
                {
                    TextColor = Theme.GetColor(talrarelStyle.IconTile.DefaultValues.TextColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.IconTile.DefaultValues.TextSize))
                {
                    TextSize = double.Parse(talrarelStyle.IconTile.DefaultValues.TextSize, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.IconTile.DefaultValues.TileColor))
                {
                    // Under the default outside position, this colors the icon and leaves the
                    // frame transparent.
                    BackgroundColor = Theme.GetColor(talrarelStyle.IconTile.DefaultValues.TileColor);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.IconTile.DefaultValues.TileShape))
                {
                    TileShape = Util.GetShape(talrarelStyle.IconTile.DefaultValues.TileShape);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.IconTile.DefaultValues.ShadowColor))
                {
                    ShadowColor = Theme.GetColor(talrarelStyle.IconTile.DefaultValues.ShadowColor);
                }
            }
            // Must run last: it uses tilePadding from the theme and fills the stack, which is
            // empty until now.
            RenderIconTile();
        }

        /// <summary>
        /// While true, AdjustShape sizes the tile from IconSize; SetDimensions sets it to false.
        /// </summary>
        public bool AutoSize { get; set; } = true;

        /// <summary>
        /// Layout branches compare against OutsideAboveIcon, and values below it mean the frame
        /// carries the visual styling.
        /// </summary>
        private TextPositions textPosition = TextPositions.OutsideBelowIcon;

        /// <summary>
        /// Declared async void so it can await the tap animation before raising TileClicked; the
        /// original sender and arguments are passed through unchanged.
        /// </summary>
        private async void ClickEvent(object sender, EventArgs e)
        {
            // Checked here as well as in the IsEnabled setter, so a click that still reaches this
            // method while the tile is disabled raises nothing.
            if (isEnabled)
            {
                await talrarelAnimations.TapAnimations(this, 100);
                TileClicked?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Hides the base IsEnabled rather than overriding it, so code that holds the tile as a
        /// base type sets the base property, and none of this runs.
        /// </summary>
        public new bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                tileIcon.IsEnabled = value;
                if (tapGestureRecognizer != null)
                {
                    if (isEnabled)
                    {
                        if (!GestureRecognizers.Contains(tapGestureRecognizer))
                        {
                            GestureRecognizers.Add(tapGestureRecognizer);
                        }
                        // Removing before adding keeps exactly one subscription, even when true is
                        // assigned repeatedly after the constructor has already subscribed.
                        tileIcon.IconClicked -= ClickEvent;
                        tileIcon.IconClicked += ClickEvent;
                    }
                    else
                    {
                        if (GestureRecognizers.Contains(tapGestureRecognizer))
                        {
                            GestureRecognizers.Remove(tapGestureRecognizer);
                        }
                        tileIcon.IconClicked -= ClickEvent;
                    }
                }
            }
        }

        public FontAttributes TextFontAttributes
        {
            get => tileText.FontAttributes;
            set => tileText.FontAttributes = value;
        }

        public double Spacing
        {
            get => stkContent.Spacing;
            set => stkContent.Spacing = value;
        }

        /// <summary>
        /// Runs only when the bindable value actually changes, which includes binding updates that
        /// skip the CLR setter; a null new value is not forwarded here.
        /// </summary>
        private static void OnBadgeTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelIcon tileIcon = ((talrarelIconTile)bindable).tileIcon;
            if (newValue != null && tileIcon != null)
            {
                tileIcon.BadgeText = (string)newValue;
            }
        }

        public string BadgeText
        {
            get => (string)GetValue(BadgeTextProperty);
            set
            {
                // Written directly as well, because SetValue fires the callback only when the
                // value differs; a null assigned here still reaches the icon.
                tileIcon.BadgeText = value;
                SetValue(BadgeTextProperty, value);
            }
        }

        private static void OnIconSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelIconTile iconTile = (talrarelIconTile)bindable;
            if (newValue != null && iconTile != null && iconTile.tileIcon != null)
            {
                double size = (double)newValue;
                iconTile.tileIcon.IconSize = size;
            }
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set
            {
                // Sets the icon size first, then reapplies the shape and the auto-size rules, and
                // stores the bindable value last, which also fires OnIconSizeChanged.
                tileIcon.IconSize = value;
                TileShape = tileIcon.IconShape;
                AdjustShape();
                SetValue(IconSizeProperty, value);
            }
        }

        public Color IconColor
        {
            get => tileIcon.IconColor;
            set => tileIcon.IconColor = value;
        }

        public Color IconFillColor
        {
            get => tileIcon.FillColor;
            set => tileIcon.FillColor = value;
        }

        public string Tag
        {
            get => (string)GetValue(TagProperty);
            set
            {
                SetValue(TagProperty, value);
                tileIcon.Tag = value;
            }
        }

        public float Elevation
        {
            get => tileIcon.Elevation;
            set
            {
                // Inside positions raise the frame and flatten the icon, and outside positions do
                // the reverse, so only one of the two casts a shadow; the getter reads the icon,
                // so it returns 0 for inside positions.
                if (textPosition < TextPositions.OutsideAboveIcon)
                {
                    tileIcon.Elevation = 0;
                    base.Elevation = value;
                }
                else
                {
                    tileIcon.Elevation = value;
                    base.Elevation = 0;
                }
            }
        }

        public new bool HasShadow
        {
            get => _hasShadow;
            set
            {
                // The built-in shadows of both frame and icon are turned off; true gives the icon
                // an elevation of 10 instead, and false leaves the icon's current elevation as it
                // is.
                _hasShadow = value;
                base.HasShadow = false;
                tileIcon.HasShadow = false;
                if (value)
                {
                    tileIcon.Elevation = 10;
                }
            }
        }

        public new Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                backgroundColor = value;
                // Example: with InsideBelowIcon (1, below 4) a red value fills the frame and
                // clears the icon's background; with OutsideBelowIcon (5) the icon turns red and
                // the frame goes transparent.
                if (textPosition < TextPositions.OutsideAboveIcon)
                {
                    tileIcon.IconBackgroundColor = Color.Transparent;
                    base.BackgroundColor = value;
                }
                else
                {
                    tileIcon.IconBackgroundColor = value;
                    base.BackgroundColor = Color.Transparent;
                }
            }
        }

        public double TextSize
        {
            get => tileText.FontSize;
            set => tileText.FontSize = value;
        }

        public Color TextColor
        {
            get => tileText.TextColor;
            set => tileText.TextColor = value;
        }

        public string Text
        {
            get => tileText.Text;
            set
            {
                // Null or blank text hides the label, so it takes no room in the stack.
                tileText.IsVisible = !string.IsNullOrWhiteSpace(value);
                tileText.Text = value;
            }
        }

        public IconSet TileIcon
        {
            get => tileIcon.Icon;
            set => tileIcon.Icon = value;
        }

        public Color IconBorderColor
        {
            get => tileIcon.BorderColor;
            set => tileIcon.BorderColor = value;
        }

        public float IconBorderThickness
        {
            get => tileIcon.BorderThickness;
            set => tileIcon.BorderThickness = value;
        }

        public Shapes TileShape
        {
            get => tileIcon.IconShape;
            set
            {
                tileIcon.IconShape = value;
                // Outside positions leave the frame transparent, so its corners are flattened and
                // the shape is carried by the icon alone.
                if (TextPosition >= TextPositions.OutsideAboveIcon) CornerRadius = 0;
                else
                {
                    switch (value)
                    {
                        case Shapes.Default:
                            CornerRadius = 0;
                            break;
                        case Shapes.Circle:
                            // On Android the corner radius is made large enough to round the frame
                            // fully: WidthRequest 72 with Width still -1 before layout, IconSize
                            // 24 and an unmeasured text width of -1 give max(72, 23) × 2.5 = 180.
                            // Other platforms set the frame's Shape instead. A shape value with no
                            // case here leaves CornerRadius unchanged.
                            if (Device.RuntimePlatform == Device.Android) CornerRadius = (float)(Math.Max(Math.Max(base.WidthRequest, base.Width), (IconSize + tileText.Width)) * 2.5);
                            else Shape = Shapes.Circle;
                            break;
                        case Shapes.Square:
                            CornerRadius = 0;
                            break;
                    }
                }
            }
        }

        public TextPositions TextPosition
        {
            get => textPosition;
            set
            {
                textPosition = value;
                // Rebuilds the stack first, then reapplies shape and background, because both
                // choose between frame and icon from textPosition and would otherwise keep the old
                // split.
                RenderIconTile();
                TileShape = tileIcon.IconShape;
                BackgroundColor = backgroundColor;
            }
        }

        private void AdjustShape()
        {
            if (AutoSize)
            {
                // Only circles and squares inside the frame get a fixed size, three times IconSize
                // on each side (24 gives 72 × 72); every other case clears the requests with -1,
                // so the layout sizes the tile from its content.
                if (TileShape == Shapes.Circle || TileShape == Shapes.Square)
                {
                    if (textPosition < TextPositions.OutsideAboveIcon)
                    {
                        HeightRequest = IconSize * 3;
                        WidthRequest = IconSize * 3;
                        MinimumHeightRequest = IconSize * 3;
                        MinimumWidthRequest = IconSize * 3;
                    }
                    else
                    {
                        WidthRequest = -1;
                        HeightRequest = -1;
                        MinimumHeightRequest = -1;
                        MinimumWidthRequest = -1;
                    }
                }
                else
                {
                    WidthRequest = -1;
                    HeightRequest = -1;
                    MinimumHeightRequest = -1;
                    MinimumWidthRequest = -1;
                }
            }
        }

        public bool IsIconVisible
        {
            get => tileIcon.IsVisible;
            set => tileIcon.IsVisible = value;
        }

        public string AccessibilityID
        {
            get => tileIcon.AccessibilityID;
            set
            {
                // Icon and label get the same id, and the getter returns the icon's.
                tileIcon.AccessibilityID = value;
                tileText.AccessibilityID = value;
            }
        }

        public void SetDimensions(double dimensions)
        {
            SetDimensions(dimensions, dimensions);
        }

        public void SetDimensions(double width, double height)
        {
            // With AutoSize off, later IconSize or TextPosition changes can no longer overwrite
            // these requests through AdjustShape.
            AutoSize = false;
            // Inside positions size the frame and outside positions size the icon, matching where
            // the background is drawn.
            if (textPosition < TextPositions.OutsideAboveIcon)
            {
                WidthRequest = width;
                HeightRequest = height;
                MinimumHeightRequest = height;
                MinimumWidthRequest = width;
            }
            else
            {
                tileIcon.WidthRequest = width;
                tileIcon.HeightRequest = height;
                tileIcon.MinimumHeightRequest = height;
                tileIcon.MinimumWidthRequest = width;
            }
            // The self-assignment reruns the TileShape setter, so the Android corner radius is
            // recomputed from the new WidthRequest.
            TileShape = TileShape;
        }

        public event EventHandler TileClicked;

        private void RenderIconTile()
        {
            // Clears the children and resets both paddings to 0, so nothing from the previous
            // position survives before the chosen case adds them back.
            stkContent.Children.Clear();
            Padding = 0;
            tileIcon.IconPadding = 0;
            // The four side positions and OutsideAboveIcon pad the frame itself; InsideAboveIcon,
            // InsideBelowIcon, OutsideBelowIcon and DoNotShow pad only the icon.
            switch (textPosition)
            {
                case TextPositions.InsideAboveIcon:
                    tileIcon.IconPadding = tilePadding;
                    stkContent.Orientation = StackOrientation.Vertical;
                    RenderTextStart();
                    break;
                case TextPositions.InsideBelowIcon:
                    tileIcon.IconPadding = tilePadding;
                    stkContent.Orientation = StackOrientation.Vertical;
                    RenderTextEnd();
                    break;
                case TextPositions.InsideLeftOfIcon:
                    Padding = tilePadding;
                    tileIcon.IconPadding = tilePadding;
                    // Forcing the default shape makes the TileShape setter set CornerRadius to 0
                    // for side-by-side layouts.
                    TileShape = Shapes.Default;
                    stkContent.Orientation = StackOrientation.Horizontal;
                    RenderTextStart();
                    break;
                case TextPositions.InsideRightOfIcon:
                    Padding = tilePadding;
                    tileIcon.IconPadding = tilePadding;
                    TileShape = Shapes.Default;
                    stkContent.Orientation = StackOrientation.Horizontal;
                    RenderTextEnd();
                    break;
                case TextPositions.OutsideAboveIcon:
                    Padding = tilePadding;
                    tileIcon.IconPadding = tilePadding;
                    stkContent.Orientation = StackOrientation.Vertical;
                    RenderTextStart();
                    break;
                case TextPositions.OutsideBelowIcon:
                    tileIcon.IconPadding = tilePadding;
                    stkContent.Orientation = StackOrientation.Vertical;
                    RenderTextEnd();
                    break;
                case TextPositions.OutsideLeftOfIcon:
                    Padding = tilePadding;
                    tileIcon.IconPadding = tilePadding;
                    stkContent.Orientation = StackOrientation.Horizontal;
                    RenderTextStart();
                    break;
                case TextPositions.OutsideRightOfIcon:
                    Padding = tilePadding;
                    tileIcon.IconPadding = tilePadding;
                    stkContent.Orientation = StackOrientation.Horizontal;
                    RenderTextEnd();
                    break;
                // Leaves the label out of the stack entirely, so Text has no visible effect in
                // this position.
                case TextPositions.DoNotShow:
                    tileIcon.IconPadding = tilePadding;
                    DoNotRenderText();
                    break;
            }
            // Sizing depends on the new position, so it is reapplied after every rebuild.
            AdjustShape();
        }

        /// <summary>
        /// Text goes before the icon: above it in a vertical stack, left of it in a horizontal one.
        /// </summary>
        private void RenderTextStart()
        {
            stkContent.Children.Add(tileText);
            stkContent.Children.Add(tileIcon);
        }

        private void RenderTextEnd()
        {
            stkContent.Children.Add(tileIcon);
            stkContent.Children.Add(tileText);
        }

        private void DoNotRenderText()
        {
            stkContent.Children.Add(tileIcon);
        }

        /// <summary>
        /// Order matters: values below OutsideAboveIcon are treated as inside positions where the
        /// frame is styled, so DoNotShow counts as outside, and new values must keep that split.
        /// </summary>
        public enum TextPositions
        {
            InsideAboveIcon = 0,
            InsideBelowIcon,
            InsideLeftOfIcon,
            InsideRightOfIcon,
            OutsideAboveIcon,
            OutsideBelowIcon,
            OutsideLeftOfIcon,
            OutsideRightOfIcon,
            DoNotShow,
            /// <summary>
            /// Alias with the same value as InsideRightOfIcon, so both names behave the same
            /// everywhere.
            /// </summary>
            InsideRightInStack = InsideRightOfIcon
        }
    }
}
