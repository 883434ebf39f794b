/*
 * Renders the Forms viewer element with a native view and wires their events together. The first
 * time an element attaches without a control, its authorize, progress and cache events are
 * forwarded to a newly created native view. The native view's Completed and Error events are
 * routed back to the element. Authorization hands the element's Url and RedirectUrl to the native
 * view as Uri objects and then calls Initialize. It runs immediately on attach when DoAuthorize is
 * set.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using talrarelControls = TALRAREL.Mobile.Controls;
using talrarelCaldanexOneView = TALRAREL.Mobile.Droid.Utils.talrarelCaldanexOneView;

[assembly: ExportRenderer(typeof(talrarelControls.talrarelCaldanexOneViewer), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelCaldanexOneViewerRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelCaldanexOneViewerRenderer : ViewRenderer<talrarelControls.talrarelCaldanexOneViewer, talrarelCaldanexOneView>
    {
        talrarelCaldanexOneView viewCaldanexOne;
        /// <summary>
        /// The attached element; its addresses drive Authorize, and it receives the completed,
        /// cancelled and error callbacks.
        /// </summary>
        talrarelControls.talrarelCaldanexOneViewer viewerCaldanexOne;
        readonly Context context;

        public talrarelCaldanexOneViewerRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<talrarelControls.talrarelCaldanexOneViewer> e)
        {
            // The debuggable flag from the application info decides whether web contents can be
            // inspected; a non-zero AND means the build is debuggable.
            Android.Webkit.WebView.SetWebContentsDebuggingEnabled((context.ApplicationInfo.Flags & Android.Content.PM.ApplicationInfoFlags.Debuggable) != 0);

            base.OnElementChanged(e);

            // Runs only while no native control exists; re-attaching another element later leaves
            // the handlers and the stored element unchanged.
            if (Control == null && e.NewElement != null)
            {
                e.NewElement.AuthorizeEvent += Authorize;
                e.NewElement.ShowProgressEvent += ShowProgress;
                e.NewElement.HideProgressEvent += HideProgress;
                e.NewElement.ClearCacheEvent += ClearCache;

                viewerCaldanexOne = e.NewElement;
                
                if (viewCaldanexOne == null)
                {
                    viewCaldanexOne = new talrarelCaldanexOneView(context);
                    viewCaldanexOne.Completed += ViewCaldanexOne_Completed;
                    viewCaldanexOne.Error += ViewCaldanexOne_Error;
                    
                    this.SetNativeControl(viewCaldanexOne);
                }

                // Lets the element request authorization on creation without raising
                // AuthorizeEvent; the call goes through the same Authorize path.
                if (viewerCaldanexOne.DoAuthorize == true)
                {
                    Authorize(this, e);
                }
            }
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Asks the parent not to intercept, so scroll and pan gestures reach this view rather
            // than an outer scroller.
            Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }

        void Authorize(object sender, EventArgs e)
        {
            if (viewCaldanexOne != null)
            {
                // Both strings must be absolute URIs; a bad value throws here, before RedirectUri
                // is set or Initialize is called.
                viewCaldanexOne.Uri = new Uri(viewerCaldanexOne.Url);
                viewCaldanexOne.RedirectUri = new Uri(viewerCaldanexOne.RedirectUrl);
                viewCaldanexOne.Initialize();
            }
        }

        void ShowProgress(object sender, EventArgs e)
        {
            if (viewCaldanexOne != null)
                viewCaldanexOne.ShowProgress();
        }
        
        void HideProgress(object sender, EventArgs e)
        {
            if (viewCaldanexOne != null)
                viewCaldanexOne.HideProgress();
        }

        void ClearCache(object sender, EventArgs e)
        {
            if (viewCaldanexOne != null)
                viewCaldanexOne.ClearCache();
        }

        void ViewCaldanexOne_Error(object sender, talrarelControls.AuthenticatorErrorEventArgs e)
        {
            viewerCaldanexOne.OnError(e.Message);
        }

        void ViewCaldanexOne_Completed(object sender, talrarelControls.AuthenticatorCompletedEventArgs e)
        {
            // Only authenticated or cancelled results reach the element; a result with both flags
            // false is ignored.
            if (e.IsAuthenticated == true)
            {
                viewerCaldanexOne.OnCompleted(e.Properties);
            }
            else if (e.IsCancelled == true)
            {
                viewerCaldanexOne.OnCancelled();
            }
        }
    }
}
