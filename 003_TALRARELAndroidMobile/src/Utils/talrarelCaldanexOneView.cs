/*
 * Hosts a browser sign-in inside an Android layout. The page loads in a WebView with a progress
 * overlay. A nested WebViewClient inspects every page URL the browser starts or finishes, and logs
 * it with its query and fragment. It raises one outcome through this view: Error when the URL
 * carries an error, Completed with the merged parameters when host and path reach RedirectUri, or
 * Completed with a cancel flag after the user cancels an HTTP-auth dialog. Uri (and RedirectUri)
 * must be set before Initialize, which first wipes WebView cookies and saved credentials. Along
 * the way the client copies WebView cookies into talrarelSession and pre-fills the session's
 * e-mail on recognised login pages.
 */
using Android.Content;
using Android.Graphics;
using System;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.Droid.Utils
{
    public class talrarelCaldanexOneView : Android.Widget.LinearLayout
    {
        #region Private member

        /// <summary>
        /// Kept for creating the WebView, the client and the overlay, and for reaching
        /// WebViewDatabase and deleting database files.
        /// </summary>
        private readonly Context context = null;
        private Android.Webkit.WebView webView = null;
        /// <summary>
        /// Internal so code in the same assembly can read the client's bIsEventRaised and
        /// bIsCompleted flags.
        /// </summary>
        internal talrarelWebViewClient webViewClient = null;
        private talrarelProgressView progressView = null;

        #endregion
        #region Public member

        /// <summary>
        /// Raised both for success, carrying the redirect parameters, and for cancellation, built
        /// with the cancel flag.
        /// </summary>
        public event EventHandler<Mobile.Controls.AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<Mobile.Controls.AuthenticatorErrorEventArgs> Error;
        public Uri Uri { get; set; }
        public Uri RedirectUri { get; set; }

        #endregion
        #region Constructor

        public talrarelCaldanexOneView(Context context) : base(context)
        {
            this.context = context;
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Initialize may run more than once. ClearCache and RemoveAllViews run first so each run
        /// begins with no cookies, no saved form or auth data, and no child from a previous run.
        /// </summary>
        public void Initialize()
        {
            ClearCache();

            RemoveAllViews();
            // This hides the overlay of an earlier run. On the first call progressView is still
            // null and nothing happens.
            HideProgress();

            SetBackgroundColor(Color.LightGray);
            Orientation = Android.Widget.Orientation.Vertical;

            webView = new Android.Webkit.WebView(context) { LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent) };
            AddView(webView);

            progressView = new talrarelProgressView(context) { LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent) };
            // The overlay is a child of the WebView so that it covers the page. It starts
            // invisible until the client calls ShowProgress.
            webView.AddView(progressView);

            // JavaScript is needed for the EvaluateJavascript pre-fill scripts the client injects
            // after each page finishes.
            webView.Settings.JavaScriptEnabled = true;

            webViewClient = new talrarelWebViewClient(this, context);
            webView.SetWebViewClient(webViewClient);
            // A null Uri throws here, because this line is outside any try.
            webView.LoadUrl(Uri.AbsoluteUri);
        }

        /// <summary>
        /// Loading stops before the WebView is disposed so no further client callbacks arrive. Any
        /// exception during teardown is swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                HideProgress();

                if (webView != null)
                {
                    webView.StopLoading();
                    webView.Dispose();
                    webView = null;
                }
                base.Dispose(disposing);
            }
            catch { }
        }

        #endregion
        #region Event raiser

        public void OnCompleted(System.Collections.Generic.Dictionary<string, string> accountProperties)
        {
            Completed?.Invoke(this, new Mobile.Controls.AuthenticatorCompletedEventArgs(accountProperties));
        }

        /// <summary>
        /// Cancellation goes out through Completed rather than Error. Subscribers tell it apart by
        /// the cancel flag in the event args.
        /// </summary>
        public void OnCancelled()
        {
            Completed?.Invoke(this, new Mobile.Controls.AuthenticatorCompletedEventArgs(true));
        }

        public void OnError(string message)
        {
            Error?.Invoke(this, new Mobile.Controls.AuthenticatorErrorEventArgs(message));
        }

        #endregion
        #region ProgressView methods

        /// <summary>
        /// Both progress methods check for null because they can run before Initialize has built
        /// the overlay, such as from Initialize itself or Dispose.
        /// </summary>
        public void ShowProgress()
        {
            if (progressView != null)
                progressView.Visibility = Android.Views.ViewStates.Visible;
        }

        public void HideProgress()
        {
            if (progressView != null)
                progressView.Visibility = Android.Views.ViewStates.Invisible;
        }

        #endregion
        #region Cache functions

        /// <summary>
        /// Removes all WebView cookies and flushes the removal to storage. It also clears saved
        /// HTTP-auth credentials, passwords and form data, and deletes the two named WebView
        /// database files. Cookies stay accepted so the new sign-in can set its own. Any failure is
        /// ignored, so a partial clear is possible.
        /// </summary>
        public void ClearCache()
        {
            try
            {
                var cookieManager = Android.Webkit.CookieManager.Instance;
                cookieManager.SetAcceptCookie(true);
                cookieManager.RemoveAllCookie();
                cookieManager.Flush();

                var webDatabase = Android.Webkit.WebViewDatabase.GetInstance(context);
                if (webDatabase != null)
                {
                    webDatabase.ClearHttpAuthUsernamePassword();
                    webDatabase.ClearUsernamePassword();
                    webDatabase.ClearFormData();

                    context.DeleteDatabase("webviewCache.db");
                    context.DeleteDatabase("webview.db");
                }
            }
            catch { }
        }
        #endregion

        #region WebViewClient

        internal class talrarelWebViewClient : Android.Webkit.WebViewClient
        {
            /// <summary>
            /// Set when any outcome is raised. After that, OnPageStarted returns before parsing and
            /// OnPageFinished only stops loading, so each client raises at most one event.
            /// </summary>
            internal bool bIsEventRaised = false;
            internal bool bIsCompleted = false;
            private bool bIsCancelled = false;
            private bool bIsError = false;

            private readonly talrarelCaldanexOneView viewCaldanexOne = null;
            private readonly Context context = null;
            private Android.Webkit.WebView webView = null;
            private Android.Webkit.HttpAuthHandler httpAuthHandler = null;
            private Android.Widget.EditText editTextUserName = null;
            private Android.Widget.EditText editTextPassword = null;
            private Android.Widget.TextView textViewMessage = null;
            public Android.App.AlertDialog alertDialog = null;
            /// <summary>
            /// Host and realm from the current auth request, kept so the OK handler can store the
            /// entered credentials under them.
            /// </summary>
            private string sHost = "";
            private string sRealm = "";

            public talrarelWebViewClient(talrarelCaldanexOneView viewCaldanexOne, Context context)
            {
                this.viewCaldanexOne = viewCaldanexOne;
                this.context = context;
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                try
                {
                    // The latest WebView is remembered on every callback. Cookies are captured
                    // before the early return, so pages loaded after the outcome still update the
                    // session cookies.
                    webView = view;
                    GetCookies(view.Url);
                    if (bIsEventRaised)
                        return;
                    // A substring match on the full redirect URI stops the redirect page from
                    // loading, but its URL is still parsed below so the outcome can fire.
                    if (url.Contains(viewCaldanexOne.RedirectUri.AbsoluteUri))
                    {
                        view.StopLoading();
                        view.CancelPendingInputEvents();
                    }

                    // An unparsable or relative URL throws here. The catch drops the whole
                    // callback for that page.
                    var url_ = new Uri(url);
                    var query = Decode(url_.Query);
                    var fragment = Decode(url_.Fragment);

                    OnPageEncountered(url_, query, fragment);

                    viewCaldanexOne.ShowProgress();
                    // The page is disabled while loading and re-enabled in OnPageFinished, which
                    // blocks input on half-loaded pages.
                    view.Enabled = false;
                    if (bIsCompleted || bIsCancelled || bIsError)
                    {
                        view.StopLoading();
                        view.CancelPendingInputEvents();
                    }
                }
                catch { }
            }

            /// <summary>
            /// This handler is async void, so the delays below return control to the WebView.
            /// Exceptions are only caught by the try inside the method.
            /// </summary>
            public override async void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                try
                {
                    webView = view;
                    GetCookies(view.Url);
                    if (bIsEventRaised)
                    {
                        view.StopLoading();
                        view.CancelPendingInputEvents();
                        return;
                    }

                    var url_ = new Uri(url);
                    var query = Decode(url_.Query);
                    var fragment = Decode(url_.Fragment);

                    OnPageEncountered(url_, query, fragment);

                    // After success the overlay stays visible while subscribers handle the result.
                    // When DoImportCaldanexOneProfiles is set, any outcome hides it.
                    if (!bIsCompleted)
                        viewCaldanexOne.HideProgress();
                    view.Enabled = true;
                    if (bIsCompleted || bIsCancelled || bIsError)
                    {
                        view.StopLoading();
                        view.CancelPendingInputEvents();
                        if (talrarelConfigurations.DoImportCaldanexOneProfiles)
                            viewCaldanexOne.HideProgress();
                    }

                    if (!string.IsNullOrWhiteSpace(talrarelSession.UserEmail))
                    {
                        // The 500 ms wait gives the page time to render its fields before the
                        // script looks them up.
                        await System.Threading.Tasks.Task.Delay(500);
                        var sEmail = EscapeJavaScript(talrarelSession.UserEmail);
                        var sJavaScript = "";
                        // The script is chosen by a substring of the URL. On a page matching none
                        // of the three hosts it stays empty, and evaluating it does nothing.
                        if (url.Contains("okta.com"))
                        {
                            sJavaScript += "var objEmail = document.getElementsByName('username')[0]; \n";
                            sJavaScript += "var objPassword = document.getElementsByName('password')[0]; \n";
                            sJavaScript += "var eventFocus = new Event('focus'); \n";
                            sJavaScript += "var eventChange = new Event('change'); \n";
                            // Focus and change events are dispatched around the value assignment
                            // so the page's own scripts see the field as edited. Focus then moves
                            // to the password field.
                            sJavaScript += "objEmail.dispatchEvent(eventFocus); \n";
                            sJavaScript += "objEmail.value='" + sEmail + "'; \n";
                            sJavaScript += "objEmail.dispatchEvent(eventChange); \n";
                            sJavaScript += "objPassword.dispatchEvent(eventFocus); \n";
                        }
                        else if (url.Contains("yardione.com"))
                        {
                            sJavaScript += "var objEmail = document.getElementById('Username'); \n";
                            sJavaScript += "objEmail.focus(); \n";
                            sJavaScript += "objEmail.value='" + sEmail + "'; \n";
                            sJavaScript += "if (typeof objEmail.onclick == 'function'){ objEmail.onclick.apply(objEmail); } \n";
                            sJavaScript += "var objPassword = document.getElementById('Password'); \n";
                            sJavaScript += "objPassword.focus(); \n";
                        }
                        else if (url.Contains("microsoftonline.com"))
                        {
                            sJavaScript += "var objEmail = document.getElementsByName('loginfmt')[0]; \n";
                            // The second element with class 'btn' gets a synthetic click after the
                            // e-mail is filled, which moves the page on without user input.
                            sJavaScript += "var objPassword = document.getElementsByClassName('btn')[1]; \n";
                            sJavaScript += "var eventChange = new Event('change'); \n";
                            sJavaScript += "var eventClick = new Event('click'); \n";
                            sJavaScript += "objEmail.value='" + sEmail + "' \n";
                            sJavaScript += "objEmail.dispatchEvent(eventChange); \n";
                            sJavaScript += "objPassword.dispatchEvent(eventClick); \n";
                        }
                        view.EvaluateJavascript(sJavaScript, null);
                        await System.Threading.Tasks.Task.Delay(500);
                    }
                }
                catch { }
            }

            /// <summary>
            /// Makes the value safe inside a single-quoted JavaScript literal. Backslashes are
            /// doubled first so those added later are not doubled again, e.g. O'Neil becomes
            /// O\'Neil. The caller guarantees the value is not null.
            /// </summary>
            private static string EscapeJavaScript(string value)
            {
                return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
            }

            public override void OnReceivedHttpAuthRequest(Android.Webkit.WebView view, Android.Webkit.HttpAuthHandler handler, string host, string realm)
            {
                webView = view;
                httpAuthHandler = handler;
                // A stored username counts only when the array holds at least two entries. That
                // name also tells the dialog to show the retry message.
                var arrCredentials = Android.Webkit.WebViewDatabase.GetInstance(context).GetHttpAuthUsernamePassword(host, realm);
                var sUserName = (arrCredentials != null && arrCredentials.Length > 1) ? arrCredentials[0] : "";
                ShowHttpAuthenticationDialog(handler, host, realm, sUserName);
            }

            /// <summary>
            /// Parses a URL query or fragment into a dictionary. For example,
            /// "?code=a%20b&amp;state" yields code="a b" and state="". Only the text between the
            /// first and second '=' is kept, so "k=x=y" gives "x". Later duplicate keys overwrite
            /// earlier ones. An empty input yields one entry with an empty key and value.
            /// </summary>
            System.Collections.Generic.Dictionary<string, string> Decode(string strEncoded)
            {
                var dictionary = new System.Collections.Generic.Dictionary<string, string>();
                var pairSeparators = new[] { '&' };
                var valueSeparators = new[] { '=' };
                if (strEncoded.StartsWith("?") || strEncoded.StartsWith("#"))
                    strEncoded = strEncoded[1..];
                var keyValuePairs = strEncoded.Split(pairSeparators);

                foreach (string part in keyValuePairs)
                {
                    var keyValue = part.Split(valueSeparators);
                    string key = Uri.UnescapeDataString(keyValue[0]);
                    string value = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : "";
                    dictionary[key] = value;
                }
                return dictionary;
            }

            /// <summary>
            /// Leaves SSL error handling to the base WebViewClient.
            /// </summary>
            public override void OnReceivedSslError(Android.Webkit.WebView view, Android.Webkit.SslErrorHandler handler, Android.Net.Http.SslError error)
            {
                base.OnReceivedSslError(view, handler, error);
            }
            private void OnPageEncountered(Uri url, System.Collections.Generic.Dictionary<string, string> query, System.Collections.Generic.Dictionary<string, string> fragment)
            {
                // The log list is created on first use. Every page seen, including pages after an
                // outcome that reach this method, adds one line.
                if (talrarelConfigurations.CaldanexOneLogs == null) talrarelConfigurations.CaldanexOneLogs = new System.Collections.Generic.List<string>();

                var sQuery = TALRAREL.Mobile.Utils.NewtonsoftUtil<System.Collections.Generic.Dictionary<string, string>>.SerializeObject(query);
                var sFragment = TALRAREL.Mobile.Utils.NewtonsoftUtil<System.Collections.Generic.Dictionary<string, string>>.SerializeObject(fragment);
                var sLog = "URL: " + url + "; Query: " + sQuery + "; Fragment: " + sFragment + "\n";
                talrarelConfigurations.CaldanexOneLogs.Add(sLog);

                // Merge the URL fragment and parameters
                var parameters = new System.Collections.Generic.Dictionary<string, string>(query);
                // Fragment values win over query values with the same key.
                foreach (var kvp in fragment)
                    parameters[kvp.Key] = kvp.Value;

                // Priority is error first, then cancel, then redirect match. A page with an
                // "error" parameter raises Error even on the redirect URL. The text of
                // error_description is preferred over error.
                if (parameters.ContainsKey("error"))
                {
                    var sMessage = parameters["error"];
                    if (parameters.ContainsKey("error_description"))
                        sMessage = parameters["error_description"];
                    bIsError = true;
                    bIsEventRaised = true;
                    viewCaldanexOne.OnError(sMessage);
                    return;
                }
                else if (bIsCancelled)
                {
                    bIsEventRaised = true;
                    viewCaldanexOne.OnCancelled();
                    return;
                }
                else if (UrlMatchesRedirect(url))
                {
                    bIsCompleted = true;
                    bIsEventRaised = true;
                    viewCaldanexOne.OnCompleted(parameters);
                    return;
                }
            }

            private bool UrlMatchesRedirect(Uri url)
            {
                return url.Host == viewCaldanexOne.RedirectUri.Host && url.LocalPath == viewCaldanexOne.RedirectUri.LocalPath;
            }

            /// <summary>
            /// The username is pre-filled from the stored credential, else the session e-mail, else
            /// the session user name. The retry message appears only when a stored username exists.
            /// </summary>
            private void ShowHttpAuthenticationDialog(Android.Webkit.HttpAuthHandler handler, string host, string realm, string userName)
            {
                sHost = host;
                sRealm = realm;
                var layoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                // Margins are raw pixel values, not density-independent units.
                layoutParams.SetMargins(50, 10, 50, 10);
                var mainLayout = new Android.Widget.LinearLayout(context);
                mainLayout.Orientation = Android.Widget.Orientation.Vertical;
                {
                    editTextUserName = new Android.Widget.EditText(context) { Hint = "Username", LayoutParameters = layoutParams };
                    if (string.IsNullOrWhiteSpace(userName))
                    {
                        if (!string.IsNullOrWhiteSpace(talrarelSession.UserEmail))
                            editTextUserName.Text = talrarelSession.UserEmail;
                        else if (!string.IsNullOrWhiteSpace(talrarelSession.UserName))
                            editTextUserName.Text = talrarelSession.UserName;
                    }
                    else
                    {
                        editTextUserName.Text = userName;
                    }
                    editTextUserName.RequestFocus();
                    mainLayout.AddView(editTextUserName);

                    editTextPassword = new Android.Widget.EditText(context) { Hint = "Password", InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword, LayoutParameters = layoutParams };
                    mainLayout.AddView(editTextPassword);

                    textViewMessage = new Android.Widget.TextView(context) { Text = "Unable to authenticate. Please try again.", LayoutParameters = layoutParams };
                    textViewMessage.SetTextColor(Color.Red);
                    if (!string.IsNullOrWhiteSpace(userName))
                        mainLayout.AddView(textViewMessage);
                }
                var builder = new Android.App.AlertDialog.Builder(context)
                    .SetTitle("CaldanexOne Login")
                    .SetView(mainLayout)
                    .SetCancelable(false)
                    .SetPositiveButton("OK", OnOKButtonClick)
                    .SetNegativeButton("Cancel", OnCancelButtonClick);

                alertDialog = builder.Create();
                // Opens the soft keyboard with the dialog so the focused username field is ready
                // for input.
                alertDialog.Window.SetSoftInputMode(Android.Views.SoftInput.StateVisible);

                httpAuthHandler = handler;
                alertDialog.Show();
            }

            private void OnOKButtonClick(object sender, Android.Content.DialogClickEventArgs e)
            {
                // Input containing '@' is stored as the session e-mail, anything else as the user
                // name, both trimmed. The credential store and Proceed receive the untrimmed text.
                if (editTextUserName.Text.Contains("@"))
                    talrarelSession.UserEmail = editTextUserName.Text.Trim();
                else
                    talrarelSession.UserName = editTextUserName.Text.Trim();
                alertDialog.Dismiss();
                Android.Webkit.WebViewDatabase.GetInstance(context).SetHttpAuthUsernamePassword(sHost, sRealm, editTextUserName.Text, editTextPassword.Text);

                httpAuthHandler.Proceed(editTextUserName.Text, editTextPassword.Text);
            }

            /// <summary>
            /// Cancels the auth request and sets bIsCancelled. The cancel outcome is raised on the
            /// next page URL the client processes, not here.
            /// </summary>
            private void OnCancelButtonClick(object sender, Android.Content.DialogClickEventArgs e)
            {
                alertDialog.Dismiss();
                httpAuthHandler.Cancel();
                bIsCancelled = true;
            }

            /// <summary>
            /// Splits the WebView cookie string "a=1; b=x=y; c" at the first '=' of each part,
            /// giving a=1, b=x=y and c="". Any name text from a ':' onward is cut off. The cookies
            /// are added to the session's existing collection, which is saved back with the URL
            /// they came from. Failures are ignored.
            /// </summary>
            private void GetCookies(string url)
            {
                try
                {
                    if (Android.Webkit.CookieManager.Instance.HasCookies)
                    {
                        var listCookies = talrarelSession.CaldanexOneCookies;
                        if (listCookies == null)
                            listCookies = new System.Net.CookieCollection();

                        string sCookie = Android.Webkit.CookieManager.Instance.GetCookie(url);
                        if (!string.IsNullOrWhiteSpace(sCookie))
                        {
                            string[] arrParts = sCookie.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var sPart in arrParts)
                            {
                                var arrPair = sPart.Trim().Split(new[] { '=' }, 2);
                                if (arrPair.Length < 2)
                                    arrPair = new[] { arrPair[0], "" };
                                if (arrPair[0].Contains(":"))
                                    arrPair[0] = arrPair[0][..arrPair[0].IndexOf(":")];
                                listCookies.Add(new System.Net.Cookie { Name = arrPair[0], Value = arrPair[1] });
                            }
                            talrarelSession.CaldanexOneURL = url;
                            talrarelSession.CaldanexOneCookies = listCookies;
                        }
                    }
                }
                catch { }
            }
        }

        #endregion
        #region ProgressView

        /// <summary>
        /// Semi-transparent black overlay with a centred spinner and "Please Wait...." text. It
        /// starts invisible and is toggled through ShowProgress and HideProgress.
        /// </summary>
        public class talrarelProgressView : Android.Widget.LinearLayout
        {
            private readonly Android.Widget.ProgressBar progressBar;
            private readonly Android.Widget.TextView textView;

            public talrarelProgressView(Context context) : base(context)
            {
                Orientation = Android.Widget.Orientation.Vertical;
                SetGravity(Android.Views.GravityFlags.Center);

                SetBackgroundColor(Color.Black);
                Alpha = 0.65F;
                Visibility = Android.Views.ViewStates.Invisible;

                progressBar = new Android.Widget.ProgressBar(context) { Indeterminate = true };
                AddView(progressBar);

                textView = new Android.Widget.TextView(context) { Text = "Please Wait...." };
                textView.SetTextColor(Color.White);
                textView.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                AddView(textView);
            }
        }
        #endregion
    }
}
