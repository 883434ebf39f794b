/*
 * Extends the platform Image with bindable settings for shape, border thickness, corner radius,
 * border and fill colors and an accessibility id, plus a Clicked event raised from a tap gesture.
 * The properties in this class only store their values and register no change callbacks, and every
 * one except AccessibilityID binds two-way by default.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelImage : Image
    {
        public static readonly BindableProperty ShapeProperty =
                BindableProperty.Create(nameof(Shape), typeof(Shapes), typeof(talrarelImage), Shapes.Default, BindingMode.TwoWay, propertyChanged: null);

        public static readonly BindableProperty BorderThicknessProperty =
          BindableProperty.Create(nameof(BorderThickness), typeof(int), typeof(talrarelImage), 0, BindingMode.TwoWay);

        public static readonly BindableProperty CornerRadiusProperty =
          BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(talrarelImage), 0, BindingMode.TwoWay);

        public static readonly BindableProperty BorderColorProperty =
          BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(talrarelImage), Color.White, BindingMode.TwoWay);

        public static readonly BindableProperty FillColorProperty =
          BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(talrarelImage), Color.Transparent, BindingMode.TwoWay);

        public static readonly BindableProperty AccessibilityIDProperty =
            BindableProperty.Create(nameof(AccessibilityID), typeof(string), typeof(talrarelImage), string.Empty, BindingMode.OneWay);

        public talrarelImage()
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            // Forwards the tap's sender and arguments unchanged; nothing is raised when no handler
            // is attached.
            tapGesture.Tapped += (o, e) => Clicked?.Invoke(o, e);
            GestureRecognizers.Add(tapGesture);
        }

        public event EventHandler Clicked;

        public Shapes Shape
        {
            get => (Shapes)GetValue(ShapeProperty);
            set => SetValue(ShapeProperty, value);
        }

        public int BorderThickness
        {
            get => (int)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        public string AccessibilityID
        {
            get => (string)GetValue(AccessibilityIDProperty);
            set
            {
                // Ids that do not already contain the marker anywhere get the prefix: "save"
                // becomes "acc_id_img_save", while "acc_id_img_save" and null are stored
                // unchanged. Values set through a binding skip this setter and are not prefixed.
                if (value != null && !value.Contains("acc_id_img"))
                {
                    value = "acc_id_img_" + value;
                }
                SetValue(AccessibilityIDProperty, value);
            }
        }

        /// <summary>
        /// A plain CLR property, so unlike the others it cannot be bound or styled.
        /// </summary>
        public string Tag { get; set; }
    }
}
