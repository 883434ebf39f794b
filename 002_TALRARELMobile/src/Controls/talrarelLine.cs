/*
 * A Xamarin.Forms View that acts as a straight line, keeping its type, color, thickness and style
 * in bindable properties. Its size requests and layout options are recomputed from LineType and
 * LineThickness at construction and whenever any of those four properties changes.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelLine : View
	{
		#region BindableProperty

		/// <summary>
		/// With these defaults a new line is horizontal and 1 unit thick, which is the size the
		/// constructor's UpdateRequestedSize call sets up.
		/// </summary>
		public static readonly BindableProperty LineTypeProperty = BindableProperty.Create(
			propertyName: nameof(LineType),
			returnType: typeof(LineType),
			declaringType: typeof(talrarelLine),
			defaultValue: LineType.Horizontal,
			defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty LineColorProperty = BindableProperty.Create(
			propertyName: nameof(LineColor),
			returnType: typeof(Color),
			declaringType: typeof(talrarelLine),
			defaultValue: Color.Default,
			defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty LineThicknessProperty = BindableProperty.Create(
			propertyName: nameof(LineThickness),
			returnType: typeof(double),
			declaringType: typeof(talrarelLine),
			defaultValue: 1d,
			defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty LineStyleProperty = BindableProperty.Create(
			propertyName: nameof(LineStyle),
			returnType: typeof(LineStyles),
			declaringType: typeof(talrarelLine),
			defaultValue: LineStyles.Solid,
			defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty TagProperty = BindableProperty.Create(
			propertyName: "Tag",
			returnType: typeof(string),
			declaringType: typeof(talrarelLine),
			defaultValue: "",
			defaultBindingMode: BindingMode.TwoWay
		 );

		#endregion

		#region BindableProperty Properties

		public LineType LineType
		{
			get { return (LineType)GetValue(LineTypeProperty); }
			set { SetValue(LineTypeProperty, value); }
		}

		public Color LineColor
		{
			get { return (Color)GetValue(LineColorProperty); }
			set { SetValue(LineColorProperty, value); }
		}

		public double LineThickness
		{
			get { return (double)GetValue(LineThicknessProperty); }
			set { SetValue(LineThicknessProperty, value); }
		}

		public LineStyles LineStyle
		{
			get { return (LineStyles)GetValue(LineStyleProperty); }
			set { SetValue(LineStyleProperty, value); }
		}


		#endregion

		/// <summary>
		/// Plain CLR property that stores the value as given, with no prefix added.
		/// </summary>
		public string AccessibilityID { get; set; }

		public talrarelLine()
		{
			UpdateRequestedSize();
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// LineColor and LineStyle also trigger a recompute, although the computed sizes depend
			// only on LineType and LineThickness.
			if (propertyName == talrarelLine.LineThicknessProperty.PropertyName ||
				propertyName == talrarelLine.LineColorProperty.PropertyName ||
				propertyName == talrarelLine.LineStyleProperty.PropertyName ||
				propertyName == talrarelLine.LineTypeProperty.PropertyName)
			{
				UpdateRequestedSize();
			}
		}

		public string Tag
		{
			get { return (string)GetValue(TagProperty); }
			set { SetValue(TagProperty, value); }
		}

		private void UpdateRequestedSize()
		{
			var thickness = LineThickness;

			// A horizontal line's height is its thickness and it stretches across the available
			// width. For example, a LineThickness of 2 gives HeightRequest 2 and
			// MinimumHeightRequest 2.
			if (LineType == LineType.Horizontal)
			{
				MinimumHeightRequest = thickness;
				HeightRequest = thickness;
				HorizontalOptions = LayoutOptions.FillAndExpand;
			}
			else
			{
				// Any other type is handled as vertical. Setting -1 clears the height requests
				// left by a horizontal setup so the line can stretch vertically, and the thickness
				// becomes the width.
				MinimumHeightRequest = -1;
				HeightRequest = -1;
				HorizontalOptions = LayoutOptions.Fill;
				MinimumWidthRequest = thickness;
				WidthRequest = thickness;
				VerticalOptions = LayoutOptions.FillAndExpand;
			}
		}
	}
}
