using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
	/// <summary>
	/// These are plain auto-properties, so changing them raises no property-change notification.
	/// </summary>
	internal class talrarelBaseEditor : Editor
	{
		public talrarelBaseEditor()
		{

		}

		/// <summary>
		/// Gets or sets horizontal text alignment.
		/// </summary>
		/// <value>The horizontal text alignment.</value>
		public TextAlignment HorizontalTextAlignment { get; set; }

		public bool IsBorderLess { get; set; }

		public LineStyles BorderStyle { get; set; }

		public Color BorderColor { get; set; }

		public float BorderThickness { get; set; }

		/// <summary>
		/// Only code in this assembly can set the radius.
		/// </summary>
		public float CornerRadius { get; internal set; }

        public string AccessibilityID { get; set; }
    }
}
