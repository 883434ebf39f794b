/*
 * Holds a picture as a Xamarin.Forms image source together with its file path.
 */
using Xamarin.Forms;

namespace TALRAREL.Mobile.Interfaces
{
    public class CameraResult
    {
        public ImageSource Picture { get; set; }
        public string FilePath { get; set; }
    }
}
