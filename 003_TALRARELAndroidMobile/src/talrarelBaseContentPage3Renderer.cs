/*
 * Android page renderer for talrarelBaseContentPage3. It asks Util to toggle the push-notification
 * request when it is built and again each time the page raises its push-notification
 * property-change event, moving that subscription from old to new element and dropping it on
 * dispose. It also writes each intercepted touch position to the page in density-independent
 * units, without changing the interception outcome.
 */
using Android.Content;
using Android.Views;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TALRAREL.Mobile.Droid.Utils;

[assembly: ExportRenderer(typeof(talrarelBaseContentPage3), typeof(TALRAREL.Mobile.Droid.talrarelBaseContentPage3Renderer))]
namespace TALRAREL.Mobile.Droid
{
	public class talrarelBaseContentPage3Renderer : PageRenderer
    {
        talrarelBaseContentPage3 currentPage;//base content page 3.
        readonly Context context;//context.

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="TALRAREL.Mobile.Droid.talrarelBaseContentPage3Renderer"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public talrarelBaseContentPage3Renderer(Context context) : base(context)
        {
            this.context = context;
            // Runs once for each renderer instance, before any element is attached.
            Util.TogglePushNotificationRequest(context);//在初始化的时候就检查是否启用推送通知
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
            // The handler is moved from the old page to the new one, so a reused renderer does not
            // keep toggling for a page it no longer shows.
            if (e.OldElement is talrarelBaseContentPage3 oldPage)
                oldPage.PushNotificationEnabledPropertyChanged -= PushNotificationEnabledPropertyChanged;
            this.currentPage = (talrarelBaseContentPage3)e.NewElement;
            if (null != currentPage)
            {
                currentPage.PushNotificationEnabledPropertyChanged += PushNotificationEnabledPropertyChanged;
            }
        }

        private void PushNotificationEnabledPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Util.TogglePushNotificationRequest(context);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && currentPage != null)
                currentPage.PushNotificationEnabledPropertyChanged -= PushNotificationEnabledPropertyChanged;
            base.Dispose(disposing);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // The base decision is computed first and returned unchanged; recording the
            // coordinates has no effect on interception.
            var result = base.OnInterceptTouchEvent(ev);
            float x = ev.GetX();
            float y = ev.GetY();
#pragma warning disable XA0005 // Detected use of Android Context.Resources.DisplayMetrics, use Resources.DisplayMetrics instead
            // DensityDpi / 160 gives the dp scale: at 480 dpi the factor is 3, so x = 300 px is
            // stored as TouchX = 100.
            currentPage.TouchX = x / ((int)this.Resources.DisplayMetrics.DensityDpi / 160f);
            currentPage.TouchY = y / ((int)this.Resources.DisplayMetrics.DensityDpi / 160f);
#pragma warning restore XA0005 // Detected use of Android Context.Resources.DisplayMetrics, use Resources.DisplayMetrics instead
            return result;
        }
    }
}
