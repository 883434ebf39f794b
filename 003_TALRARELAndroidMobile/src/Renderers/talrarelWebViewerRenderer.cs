/*
 * Shows the shared web viewer control as a native Android WebView, reports page loads back to the
 * control, and handles file uploads and popup windows. OnElementChanged creates and configures the
 * WebView once, then loads content from Uri, or else from HTMLSource. A view client turns page
 * start and finish into the control's navigating and navigated events and injects script on each
 * finished page. A chrome client starts a file or camera chooser, keeping the callback and image
 * Uri on the main activity. It also shows child windows over the page with a close button that
 * reloads the page and raises the control's popup-closed handler.
 */
using Android.Content;
using Android.Webkit;
using Xamarin.Forms;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using System.Collections.Generic;
using talrarelDatabaseLogging = TALRAREL.Mobile.Utils.talrarelDatabaseLogging;
using System;
using TALRAREL.Mobile.Droid;
using System.Threading.Tasks;
using System.Text;

[assembly: ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelWebViewer), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelWebViewerRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelWebViewerRenderer : ViewRenderer<TALRAREL.Mobile.Controls.talrarelWebViewer, Android.Webkit.WebView>
    {
        /// <summary>
        /// Forwards native page lifecycle callbacks to the Forms control it was built with.
        /// </summary>
        private class talrarelWebViewClient : WebViewClient
        {

            readonly TALRAREL.Mobile.Controls.talrarelWebViewer webViewer;

            public talrarelWebViewClient(TALRAREL.Mobile.Controls.talrarelWebViewer webView)
            {
                webViewer = webView;
            }

            /// <summary>
            /// Wraps the started url in a new UrlWebViewSource and raises the control's Navigating
            /// event as a NewPage navigation.
            /// </summary>
            public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                UrlWebViewSource source = new UrlWebViewSource();
                source.Url = url;
                WebNavigatingEventArgs args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);

                webViewer.OnNavigating(args);
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);

                UrlWebViewSource source = new UrlWebViewSource();
                source.Url = url;

                // Every finished page is reported with WebNavigationResult.Success.
                WebNavigatedEventArgs args = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success);
                webViewer.OnNavigated(args);

                // hasFocus scrolls the window so the focused element sits 20 pixels below the top.
                // It uses $(this), so the page must provide $.
                string script = @" javascript:  function hasFocus() { window.scrollTo(0,$(this).offset().top - 20);  } ";

                // querySelectorAll only finds inputs and textareas already in the document when
                // the page finishes, so later elements get no listener.
                script += @" var input = document.querySelectorAll('input'); ";
                script += @" for (var i = 0; i < input.length; i++)	{ input[i].removeEventListener('focus', hasFocus, false); input[i].addEventListener('focus', hasFocus, false); } ";

                script += @" var textAreaInput = document.querySelectorAll('textarea'); ";
                script += @"	for (var i = 0; i < textAreaInput.length; i++) { textAreaInput[i].removeEventListener('focus', hasFocus, false); textAreaInput[i].addEventListener('focus', hasFocus, false); } ";

                // The script is appended to the control's JavaScript property rather than
                // replacing it. After three finished pages the property holds any original script
                // plus three copies, and the whole string is evaluated each time.
                if (webViewer.JavaScript != null)
                {
                    webViewer.JavaScript = webViewer.JavaScript + script;
                }
                else
                {
                    webViewer.JavaScript = script;
                }

                // The null callback means the script's result is discarded.
                view.EvaluateJavascript(webViewer.JavaScript, null);
            }
        }

        /// <summary>
        /// Handles file chooser requests and popup windows. The context must be a
        /// talrarelMainActivity, because the file chooser casts it.
        /// </summary>
        private class talrarelWebChromeClient : WebChromeClient
        {
            readonly Context context;

            public event EventHandler PopupClosed;

            public talrarelWebChromeClient(Context context)
            {
                this.context = context;
            }

            public override bool OnShowFileChooser(Android.Webkit.WebView webView, Android.Webkit.IValueCallback filePathCallback, Android.Webkit.WebChromeClient.FileChooserParams fileChooserParams)
            {
                // This cast is outside the try block, so any other context type throws here rather
                // than being logged.
                talrarelMainActivity activity = (talrarelMainActivity)context;
                // The activity keeps the WebView's callback so the chooser result can be passed
                // back to the page.
                activity.iValueCallBack = filePathCallback;

                try
                {
                    List<Intent> intentList = new List<Intent>();
                    // Uses an "appName" folder under the app's external DCIM files directory.
                    // Mkdirs creates it if it is missing.
                    Java.IO.File imagePath = new Java.IO.File(activity.GetExternalFilesDir(global::Android.OS.Environment.DirectoryDcim), "appName");
                    imagePath.Mkdirs();
                    // The file name comes from the current tick count, for example
                    // IMG_<ticks>.jpg. The Uri is kept in a static field on the activity.
                    string strimagepath = imagePath + Java.IO.File.Separator + "IMG_" + System.DateTime.Now.Ticks + ".jpg";
                    Java.IO.File file = new Java.IO.File(strimagepath);
                    talrarelMainActivity.WEBVIEWIMAGEPATH = Android.Net.Uri.FromFile(file);

                    Intent contentSelectionIntent = new Intent(Intent.ActionGetContent);
                    contentSelectionIntent.AddCategory(Intent.CategoryOpenable);
                    contentSelectionIntent.SetType("*/*");

                    Intent intentCamera = new Intent(global::Android.Provider.MediaStore.ActionImageCapture);
                    intentCamera.PutExtra(global::Android.Provider.MediaStore.ExtraOutput, talrarelMainActivity.WEBVIEWIMAGEPATH);
                    intentList.Add(intentCamera);

                    // The content picker is the chooser's main intent, and the camera capture is
                    // added as an extra initial option.
                    Intent chooserIntent = Intent.CreateChooser(contentSelectionIntent, "File Chooser");
                    chooserIntent.PutExtra(Intent.ExtraInitialIntents, intentList.ToArray());

                    activity.StartActivityForResult(chooserIntent, talrarelMainActivity.WEBVIEWFILECHOOSER_RESULTCODE);

                }
                catch (System.Exception e)
                {
                    // Failures are only logged locally. The method still returns true below.
                    talrarelDatabaseLogging.LogMessage(e.Message, talrarelDatabaseLogging.talrarelLogType.LogLocal, "", "", "", "");
                }
                // Returning true tells the WebView this client has taken over the file request.
                return true;
            }


            /// <summary>
            /// Builds a full-size vertical layout: a white top bar holding the close button, then a
            /// new WebView. It overlays this on the parent view and hands the new WebView back
            /// through the message transport.
            /// </summary>
            public override bool OnCreateWindow(Android.Webkit.WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg)
            {
                Android.Widget.LinearLayout layoutMain = new Android.Widget.LinearLayout((Android.App.Activity)context);
                layoutMain.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                layoutMain.ScrollY = 0;
                layoutMain.SetVerticalGravity(GravityFlags.Start);

                Android.Widget.LinearLayout layout = new Android.Widget.LinearLayout(context);
                layout.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);

                layout.SetBackgroundColor(Xamarin.Forms.Color.White.ToAndroid());
                layout.SetGravity(GravityFlags.End);

                layoutMain.Orientation = Android.Widget.Orientation.Vertical;
                layoutMain.AddView(layout);

                Android.Webkit.WebView webViewPopup = new Android.Webkit.WebView(context);
                webViewPopup.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                webViewPopup.Settings.JavaScriptEnabled = true;
                webViewPopup.Settings.SetSupportMultipleWindows(true);
                // A plain WebViewClient keeps links opened in the popup inside the popup WebView.
                webViewPopup.SetWebViewClient(new Android.Webkit.WebViewClient());
                layoutMain.AddView(webViewPopup);

                Android.Widget.Button button = new Android.Widget.Button(context)
                {
                    Text = "Close  [X]"
                };

                button.SetBackgroundColor(Xamarin.Forms.Color.Transparent.ToAndroid());
                button.SetBackground(SetBorder());
                button.SetForegroundGravity(GravityFlags.End);
                button.SetMinHeight(-1);
                button.SetMinimumHeight(-1);
                button.SetPadding(10, 10, 10, 10);
                button.SetTextSize(Android.Util.ComplexUnitType.Pt, 6);
                button.SetTextColor(Xamarin.Forms.Color.Black.ToAndroid());
                
                // Closing removes and disposes the overlay and the popup WebView, reloads the
                // parent page, then raises PopupClosed. The renderer subscribes to PopupClosed
                // before setting this client, so the event has a handler.
                button.Click += (a, b) =>
                {
                    layoutMain.RemoveFromParent();
                    layoutMain.Dispose();
                    webViewPopup.RemoveFromParent();
                    webViewPopup.Dispose();
                    webViewPopup = null;

                    view.Reload();
                    PopupClosed(this, null);
                };

                layout.AddView(button);
                view.ScrollBy(0, 0);
                view.ScrollY = 0;
                Task.Delay(5000);

                view.AddView(layoutMain);
                // For window creation the message object is a WebViewTransport. Setting its
                // WebView and sending the message gives the new window its content, and returning
                // true confirms a window was created.
                Android.Webkit.WebView.WebViewTransport transport = (Android.Webkit.WebView.WebViewTransport)resultMsg.Obj;
                transport.WebView = webViewPopup;
                resultMsg.SendToTarget();
                return true;
            }

            /// <summary>
            /// Gives the close button a transparent fill with a 1-pixel black outline.
            /// </summary>
            private Android.Graphics.Drawables.Drawable SetBorder()
            {
                Android.Graphics.Drawables.GradientDrawable gdDefault = new Android.Graphics.Drawables.GradientDrawable ();
                gdDefault.SetColor((int)Xamarin.Forms.Color.Transparent.ToAndroid());
                gdDefault.SetStroke(1, Xamarin.Forms.Color.Black.ToAndroid());
                return gdDefault;
            }
        }

        /// <summary>
        /// Same object as Control once SetNativeControl has run.
        /// </summary>
        Android.Webkit.WebView webView;
        readonly Context context;
        public talrarelWebViewerRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TALRAREL.Mobile.Controls.talrarelWebViewer> e)
        {
            // Remote WebView debugging is switched on only when the app is built as debuggable.
            Android.Webkit.WebView.SetWebContentsDebuggingEnabled((context.ApplicationInfo.Flags & Android.Content.PM.ApplicationInfoFlags.Debuggable) != 0);

            base.OnElementChanged(e);

            TALRAREL.Mobile.Controls.talrarelWebViewer webViewer = e.NewElement;
            if (webViewer != null)
            {
                // The native WebView and its clients are created only on the first element change
                // that has no Control.
                if (Control == null)
                {
                    webView = new Android.Webkit.WebView(context);
                    webView.Settings.JavaScriptEnabled = true;
                    webView.Settings.SetSupportMultipleWindows(true);
                    webView.Settings.DomStorageEnabled = true;
                    webView.Settings.SaveFormData = true;
                    webView.Settings.AllowContentAccess = true;
                    webView.Settings.AllowFileAccess = true;
                    // Pages loaded from file URLs may not read other file URLs or other origins.
                    webView.Settings.AllowFileAccessFromFileURLs = false;
                    webView.Settings.AllowUniversalAccessFromFileURLs = false;
                    webView.Settings.SetSupportZoom(true);

                    talrarelWebChromeClient webChromeClient = new talrarelWebChromeClient(context);
                    // Subscribed before the chrome client is attached, so the close button's event
                    // call has a handler.
                    webChromeClient.PopupClosed += (sender, args) =>
                    {
                        webViewer.InitiatePopupClosedEventHandler(this);
                    };

                    webView.SetWebChromeClient(webChromeClient);

                    talrarelWebViewClient webViewClient = new talrarelWebViewClient(webViewer);
                    webView.SetWebViewClient(webViewClient);

                    SetNativeControl(webView);
                    webView = Control;
                    Control.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                }
                
                // Uri takes precedence over HTMLSource. If both are blank or whitespace, nothing
                // is loaded.
                if (!string.IsNullOrWhiteSpace(webViewer.Uri))
                {
                    Control.LoadUrl(webViewer.Uri);
                }
                else if (!string.IsNullOrWhiteSpace(webViewer.HTMLSource) && webViewer.LoadDataWithBaseURL == false)
                {
                    // The HTML is sent as base64 UTF-8, so characters such as '#' and '%' in the
                    // markup are not treated as URL syntax.
                    webView.LoadData(Convert.ToBase64String(Encoding.UTF8.GetBytes(webViewer.HTMLSource)), "text/html; charset=UTF-8", "base64");
                }
                else if (!string.IsNullOrWhiteSpace(webViewer.HTMLSource) && webViewer.LoadDataWithBaseURL == true)
                {
                    // With a null base URL, relative links in the HTML have no document base to
                    // resolve against.
                    webView.LoadDataWithBaseURL(null, webViewer.HTMLSource, "text/html; charset=UTF-8", null, null);
                }

                // A new GoBack handler is added each time a non-null element arrives, and none is
                // removed here.
                webViewer.GoBackEventHandler += (sender, args) =>
                {
                    Control.GoBack();
                };

                // An empty or null AccessibilityID leaves the existing content description
                // unchanged.
                if (!string.IsNullOrEmpty(webViewer.AccessibilityID))
                    Control.ContentDescription = webViewer.AccessibilityID;
            }
        }
    }
}
