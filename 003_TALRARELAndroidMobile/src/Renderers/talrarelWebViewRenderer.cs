/*
 * Extends the standard Forms web view renderer so that a custom Uri can point at local content.
 * After the base renderer sets up the native WebView, a Uri ending in ".pdf" is opened through a
 * viewer page bundled in the app assets. Any other non-http Uri is loaded as a file URL with zoom
 * and overview settings. Touch dispatch keeps parent containers from intercepting gestures.
 */
using System;
using System.Net;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using TALRAREL.Mobile.Controls;
using Android.Webkit;
using XWebView = Xamarin.Forms.WebView;
using Android.Views;

[assembly: Xamarin.Forms.ExportRenderer(typeof(talrarelWebView), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelWebViewRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelWebViewRenderer : WebViewRenderer
    {
        public talrarelWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XWebView> e)
        {
            WebView.SetWebContentsDebuggingEnabled((Context.ApplicationInfo.Flags & Android.Content.PM.ApplicationInfoFlags.Debuggable) != 0);

            base.OnElementChanged(e);
            
            talrarelWebView webView = (talrarelWebView)e.NewElement;
            talrarelWebView webView1 = (talrarelWebView)Element;
            if (webView != null && webView1 != null && Control != null)
            {
                if (!string.IsNullOrWhiteSpace(webView1.Uri))
                {
                    // The test is case-sensitive and runs before the http check, so a remote
                    // address ending in ".pdf" also goes to the viewer, while ".PDF" does not.
                    if (webView1.Uri.EndsWith(".pdf"))
                    {
                        Control.Settings.AllowUniversalAccessFromFileURLs = true;
                        // The whole Uri is URL-encoded into the viewer's file parameter; for
                        // example, "/a b.pdf" becomes "file=%2Fa+b.pdf".
                        Control.LoadUrl(String.Format("file:///android_asset/pdfviewer/index.html?file=" + WebUtility.UrlEncode(webView1.Uri)));
                    }
                    else if (!webView1.Uri.StartsWith("http"))
                    {
                        Control.Settings.BuiltInZoomControls = true;
                        Control.Settings.LoadWithOverviewMode = true;
                        Control.Settings.UseWideViewPort = true;
                        Control.LoadUrl(String.Format("file:///{0}", String.Join("/", Array.ConvertAll(webView1.Uri.Split('/'), s => System.Uri.EscapeDataString(s)))));
                    }
                }


                if (!string.IsNullOrEmpty(webView.AccessibilityID))
                    Control.ContentDescription = webView.AccessibilityID;
            }
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Keeps an outer scroll container from stealing drags and pinches aimed at the web
            // content.
            Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }
    }
}
