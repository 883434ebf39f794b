/*
 * Connects a Forms viewer element to a native Android view and relays calls in both directions. On
 * the first attach with no native control, the renderer subscribes to the element's authorize,
 * show-progress, hide-progress and clear-cache events. It also creates one native view, hooks that
 * view's Completed and Error events and installs it with SetNativeControl. Element events are
 * forwarded to the native view, and native results flow back through the element's OnCompleted,
 * OnCancelled and OnError. When DoAuthorize is true at attach time, authorization starts at once
 * instead of waiting for AuthorizeEvent.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using talrarelControls = TALRAREL.Mobile.Controls;
using talrarelCaldanexOneElevateView = TALRAREL.Mobile.Droid.Utils.talrarelCaldanexOneElevateView;

[assembly: ExportRenderer(typeof(talrarelControls.talrarelCaldanexOneElevateViewer), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelCaldanexOneElevateViewerRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelCaldanexOneElevateViewerRenderer : ViewRenderer<talrarelControls.talrarelCaldanexOneElevateViewer, talrarelCaldanexOneElevateView>
    {
        talrarelCaldanexOneElevateView viewCaldanexOne;
        /// <summary>
        /// The element whose Url and RedirectUrl feed authorization and whose On methods receive
        /// results; it is set once, on the first attach.
        /// </summary>
        talrarelControls.talrarelCaldanexOneElevateViewer viewerCaldanexOne;
        readonly Context context;

        public talrarelCaldanexOneElevateViewerRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<talrarelControls.talrarelCaldanexOneElevateViewer> e)
        {
            // Remote web-contents debugging is switched on only when the app's manifest marks it
            // debuggable, because the AND is zero otherwise. The setting is process-wide and is
            // reapplied on every element change.
            Android.Webkit.WebView.SetWebContentsDebuggingEnabled((context.ApplicationInfo.Flags & Android.Content.PM.ApplicationInfoFlags.Debuggable) != 0);

            base.OnElementChanged(e);

            // A later element change while a native control exists skips this block, so the
            // subscriptions and viewerCaldanexOne stay tied to the first element.
            if (Control == null && e.NewElement != null)
            {
                e.NewElement.AuthorizeEvent += Authorize;
                e.NewElement.ShowProgressEvent += ShowProgress;
                e.NewElement.HideProgressEvent += HideProgress;
                e.NewElement.ClearCacheEvent += ClearCache;

                viewerCaldanexOne = e.NewElement;
                
                if (viewCaldanexOne == null)
                {
                    viewCaldanexOne = new talrarelCaldanexOneElevateView(context);
                    viewCaldanexOne.Completed += ViewCaldanexOne_Completed;
                    viewCaldanexOne.Error += ViewCaldanexOne_Error;
                    
                    this.SetNativeControl(viewCaldanexOne);
                }

                if (viewerCaldanexOne.DoAuthorize == true)
                {
                    Authorize(this, e);
                }
            }
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Stops an enclosing scroll container from taking over drags meant for this view; the
            // request is repeated on every dispatched touch event.
            Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }

        void Authorize(object sender, EventArgs e)
        {
            if (viewCaldanexOne != null)
            {
                // Uri's constructor throws on a null, relative or malformed string, so Initialize
                // runs only after both addresses parse.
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
            // Authenticated takes precedence over cancelled; with neither flag set, the result is
            // dropped and the element hears nothing.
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
