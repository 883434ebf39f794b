/*
 * Picker subclass that adds plain settable placeholder, alignment, borderless and accessibility id
 * properties.
 */
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelBasePicker : Picker
    {
        public string Placeholder { get; set; }

        public TextAlignment HorizontalTextAlignment { get; set; }

        public bool IsBorderLess { get; set; }

        public string AccessibilityID { get; set; }
    }
}
