/*
 * Extends BoxView into a themed box or divider. DisplayType picks which theme section applies:
 * horizontal and vertical dividers read their own color, corner radius, opacity and border values
 * and size themselves by thickness, while Box falls back to the shared defaults the constructor
 * also applies. BorderThickness is a bindable float that, for dividers, also sets the height or
 * width, so a thickness change on a divider resizes the line. All theming is skipped when the app
 * configuration turns themes off.
 */
using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelBoxView : BoxView
    {

        public enum DisplayTypes
        {
            Box,
            HorizontalDivider,
            VerticalDivider
        }

        /// <summary>
        /// Changes made through the bindable property, such as from XAML or a binding, are
        /// forwarded to the DisplayType setter so theming runs; setting DisplayType directly does
        /// not write back to this property.
        /// </summary>
        public static readonly BindableProperty DisplayTypeProperty =
            BindableProperty.Create(nameof(DisplayType), typeof(DisplayTypes), typeof(talrarelBoxView), DisplayTypes.Box, BindingMode.OneWay, propertyChanged: (bindable, oldVal, newVal) =>
            {
                var self = (talrarelBoxView)bindable;
                self.DisplayType = (DisplayTypes)newVal;
            }
            );


        private DisplayTypes displayType;
        public DisplayTypes DisplayType
        {
            get { return displayType; }
            set
            {
                displayType = value;

                // With themes off only the field changes; color and size stay as they are.
                if (TALRAREL.Mobile.BaseApp.talrarelConfigurations.ApplyTheme)
                {
                    switch (displayType)
                    {
                        case DisplayTypes.HorizontalDivider:
                            if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.Color))
                            {
                                Color = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.Color);
                            }
                            if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.CornerRadius > 0)
                            {
                                CornerRadius = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.CornerRadius;
                            }
                            // Only positive values are applied, so a theme opacity of 0 leaves the
                            // current opacity.
                            if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.Opacity > 0)
                            {
                                Opacity = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.Opacity;
                            }
                            if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.BorderColor))
                            {
                                BorderColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.BorderColor);
                            }
                            // A positive thickness sets both BorderThickness and HeightRequest and
                            // stretches the line horizontally; otherwise the line is 1 unit tall.
                            // Example: thickness 2 gives a full-width divider 2 units high.
                            if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.BorderThickness > 0)
                            {
                                BorderThickness = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.BorderThickness;
                                HeightRequest = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.HorizontalDivider.BorderThickness;
                                HorizontalOptions = LayoutOptions.FillAndExpand;
                            }
                            else
                            {
                                HeightRequest = 1;
                            }
                            break;
                        case DisplayTypes.VerticalDivider:
                            if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.Color))
                            {
                                Color = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.Color);
                            }
                            if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.CornerRadius > 0)
                            {
                                CornerRadius = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.CornerRadius;
                            }
                            if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.Opacity > 0)
                            {
                                Opacity = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.Opacity;
                            }
                            if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.BorderColor))
                            {
                                BorderColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.BorderColor);
                            }
                            // Mirrors the horizontal case on the other axis: the thickness sets
                            // WidthRequest and the line stretches vertically, or it is 1 unit
                            // wide.
                            if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.BorderThickness > 0)
                            {
                                BorderThickness = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.BorderThickness;
                                WidthRequest = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.VerticalDivider.BorderThickness;
                                VerticalOptions = LayoutOptions.FillAndExpand;
                            }
                            else
                            {
                                WidthRequest = 1;
                            }
                            break;
                        // Box reapplies the shared defaults, which may differ from values a
                        // previous divider type set.
                        default:
                            ApplyDefaultTheme();
                            break;
                    }
                }
            }
        }

        public TALRAREL.Mobile.Utils.LineStyles BorderStyle { get; set; }

        /// <summary>
        /// Runs only when the stored value actually changes, including changes made by bindings; a
        /// Box keeps its size.
        /// </summary>
        private static void OnBorderThicknessChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var self = (talrarelBoxView)bindable;
            switch (self.DisplayType)
            {
                case DisplayTypes.HorizontalDivider:
                    self.HeightRequest = Convert.ToDouble(newValue);
                    break;
                case DisplayTypes.VerticalDivider:
                    self.WidthRequest = Convert.ToDouble(newValue);
                    break;
            }
        }


        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(float), typeof(talrarelBoxView), Convert.ToSingle(1), BindingMode.OneWay, propertyChanged: OnBorderThicknessChanged);

        public float BorderThickness
        {
            get { return (float)GetValue(BorderThicknessProperty); }
            // Sizes here as well as in OnBorderThicknessChanged, so assigning the same thickness
            // again still resizes a divider whose HeightRequest or WidthRequest was changed
            // elsewhere, as the focus handling in talrarelBaseInput does.
            set
            {
                SetValue(BorderThicknessProperty, value);
                switch (DisplayType)
                {
                    case DisplayTypes.HorizontalDivider:
                        HeightRequest = Convert.ToDouble(value);
                        break;
                    case DisplayTypes.VerticalDivider:
                        WidthRequest = Convert.ToDouble(value);
                        break;
                }
            }
        }

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(talrarelBoxView), Color.Transparent, BindingMode.TwoWay);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }


        /// <summary>
        /// Starts as Box without running the DisplayType setter, so only the shared defaults apply
        /// until DisplayType is assigned.
        /// </summary>
        public talrarelBoxView()
        {
            ApplyDefaultTheme();
        }

        private void ApplyDefaultTheme()
        {
            if (TALRAREL.Mobile.BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.DefaultValues.Color))
                {
                    Color = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.DefaultValues.Color);
                }
                if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.DefaultValues.CornerRadius > 0)
                {
                    CornerRadius = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.DefaultValues.CornerRadius;
                }
                if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.DefaultValues.Opacity > 0)
                {
                    Opacity = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.DefaultValues.Opacity;
                }
                // displayType is still Box during construction, so this thickness does not change
                // the height or width.
                if (TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.DefaultValues.BorderThickness > 0)
                {
                    BorderThickness = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Box.DefaultValues.BorderThickness;
                }
            }
        }

    }
}
