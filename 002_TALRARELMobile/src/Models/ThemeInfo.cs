/*
 * Pairs a color name with its color value, both stored as text.
 */
using Newtonsoft.Json;

namespace TALRAREL.Mobile.Models
{
    public class ThemeInfo : talrarelBaseModel
    {
        public string ColorName { get; set; }
        public string ColorValue { get; set; }

    }
}
