using Android.Content;
using Android.Runtime;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(talrarelMasterDetail), typeof(TALRAREL.Mobile.Droid.talrarelMasterDetailRenderer))]
namespace TALRAREL.Mobile.Droid
{
    /// <summary>
    /// Renderer for talrarelMasterDetail that publishes the page being laid out through a static
    /// field and lets the page's DrawerWidth set the drawer width. It does this by briefly changing
    /// the screen width the base layout reads.
    /// </summary>
    public class talrarelMasterDetailRenderer : MasterDetailPageRenderer
    {
        /// <summary>
        /// Set on each layout to the page most recently laid out by any instance; it stays null
        /// until the first layout.
        /// </summary>
        public static talrarelMasterDetail MasterDetailPage;
        public talrarelMasterDetailRenderer(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var masterDetailPage = (talrarelMasterDetail)((IVisualElementRenderer)this).Element;
            MasterDetailPage = masterDetailPage;
            // Padding and ForceLayout are applied to the master page on every layout pass, before
            // the base layout runs.
            masterDetailPage.Master.Padding = new Thickness(-1, 0, -1, 0);
            masterDetailPage.Master.ForceLayout();
            if (masterDetailPage.DrawerWidth > 0)
            {
                // When DrawerWidth is positive, the base layout runs while the display width reads
                // as that value, and the real width is restored right after. A width of 0 or less
                // uses the normal path.
                var widthPixels = Resources.DisplayMetrics.WidthPixels;
               Resources.DisplayMetrics.WidthPixels = int.Parse(masterDetailPage.DrawerWidth.ToString());
                base.OnLayout(changed, l, t, r, b);
                Resources.DisplayMetrics.WidthPixels = widthPixels;
                return;
            }
            base.OnLayout(changed, l, t, r, b);
        }
    }
}
