/*
 * Renderer for talrarelSlidePopupView that adds one step to the standard element change: it caches
 * the screen width and height in density-independent units in ScreenSizeHelper. It sets them only
 * while both are still zero, so whichever slide renderer runs first fills the shared values.
 */
using Android.Content;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(talrarelSlidePopupView), typeof(TALRAREL.Mobile.Droid.talrarelSlidePopupViewRenderer))]
namespace TALRAREL.Mobile.Droid
{
    public class talrarelSlidePopupViewRenderer : VisualElementRenderer<talrarelSlidePopupView>
    {
        public talrarelSlidePopupViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<talrarelSlidePopupView> e)
        {
            base.OnElementChanged(e);
            if (ScreenSizeHelper.ScreenHeight == 0 && ScreenSizeHelper.ScreenWidth == 0)
            {
                ScreenSizeHelper.ScreenWidth = Resources.DisplayMetrics.WidthPixels / (Resources.DisplayMetrics.Density);
                ScreenSizeHelper.ScreenHeight = Resources.DisplayMetrics.HeightPixels / (Resources.DisplayMetrics.Density);
            }
        }
    }
}
