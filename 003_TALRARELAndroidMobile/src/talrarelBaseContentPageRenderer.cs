/*
 * Android page renderer for talrarelBaseContentPage. It re-runs the push-notification permission
 * toggle whenever the page signals a change, and opens a slide-over menu when the page raises
 * DisplaySlider. Element, layout and size changes are passed on, after base handling, to optional
 * Action hooks so other code can react to this renderer. Page event subscriptions move with
 * OnElementChanged and are removed on dispose.
 */
using Android.Content;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Droid.Interfaces;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;
using System.ComponentModel;


[assembly: ExportRenderer(typeof(talrarelBaseContentPage), typeof(TALRAREL.Mobile.Droid.talrarelBaseContentPageRenderer))]
namespace TALRAREL.Mobile.Droid
{
	/// <summary>
	/// Base content page renderer.
	/// </summary>
	public class talrarelBaseContentPageRenderer : PageRenderer, IPageRenderer
	{
        talrarelBaseContentPage currentPage;//base content page.
        readonly Context context;//Context.
        /// <summary>
        /// Gets or sets the on element changed event.
        /// </summary>
        /// <value>The on element changed event.</value>
        public Action<ElementChangedEventArgs<Page>> OnElementChangedEvent { get; set; }
        /// <summary>
        /// The on layout event.
        /// </summary>
        public Action<bool, int, int, int, int> OnLayoutEvent { get; set; }
        /// <summary>
        /// Called with new and old width and height after the base class has handled the size
        /// change.
        /// </summary>
        public Action<int, int, int, int> OnSizeChangedEvent { get; set; }
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="TALRAREL.Mobile.Droid.talrarelBaseContentPageRenderer"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public talrarelBaseContentPageRenderer(Context context) : base(context)
        {
            this.context = context;
            // Runs once for each renderer instance, before any element is attached.
            Util.TogglePushNotificationRequest(context);//初始化时检查推送消息的权限.
        }

        /// <summary>
        /// Displaies the slider.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void DisplaySlider(object sender, EventArgs e)
        {
            // A new handler is created for each request. The page counts as master-detail when its
            // ParentMasterDetail is set, and ShowMenuAction runs after Init.
            talrarelSlideOverKitHandler slideOverKitHandler = new talrarelSlideOverKitHandler();
            bool isMasterDetailPage = false;
            if (((talrarelBaseContentPage)sender).ParentMasterDetail != null)
                isMasterDetailPage = true;
            slideOverKitHandler.Init(this, (talrarelBaseContentPage)sender, isMasterDetailPage);
            ((talrarelBaseContentPage)sender).ShowMenuAction?.Invoke();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement is talrarelBaseContentPage oldPage)
            {
                // Both handlers are removed from the previous page before the new page is stored,
                // so each event reaches only the current page's renderer.
                oldPage.DisplaySlider -= DisplaySlider;
                oldPage.PushNotificationEnabledPropertyChanged -= PushNotificationEnabledPropertyChanged;
            }
            this.currentPage = (talrarelBaseContentPage)e.NewElement;
            if (null != currentPage)
            {
                currentPage.DisplaySlider += DisplaySlider;
                currentPage.PushNotificationEnabledPropertyChanged += PushNotificationEnabledPropertyChanged;
            }
            OnElementChangedEvent?.Invoke(e);
        }

        private void PushNotificationEnabledPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Util.TogglePushNotificationRequest(context);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // Subscribers receive the same layout bounds after the base layout has finished.
            this.OnLayoutEvent?.Invoke(changed, l, t, r, b);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            this.OnSizeChangedEvent?.Invoke(w, h, oldw, oldh);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && currentPage != null)
            {
                currentPage.DisplaySlider -= DisplaySlider;
                currentPage.PushNotificationEnabledPropertyChanged -= PushNotificationEnabledPropertyChanged;
            }
            base.Dispose(disposing);
        }
    }
}
