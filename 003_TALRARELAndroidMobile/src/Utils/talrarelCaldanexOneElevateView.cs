/*
 * Runs a sign-in flow inside a WebView, hosted in a vertical LinearLayout, and reports the result
 * through the Completed and Error events. Initialize wipes cookies and stored WebView credentials,
 * builds the WebView with a progress overlay, and loads Uri. The nested client then inspects each
 * finished page: it parses the query and fragment, and decides whether the flow failed, was
 * cancelled, or reached RedirectUri. At the redirect, a flow that went through the HTTP-auth
 * dialog completes with the URL parameters; any other flow reads back the page HTML through a
 * JavaScript callback that extracts tokens. The client and the callback share bIsEventRaised and
 * bIsCompleted, so page loads after a result stop early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Newtonsoft.Json;
using Xamarin.Essentials;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static Android.Graphics.Color;

namespace TALRAREL.Mobile.Droid.Utils
{
    public class talrarelCaldanexOneElevateView : LinearLayout
    {
        #region Fields
        /// <summary>
        /// Used to build every child view and to reach WebViewDatabase and the app's database
        /// files.
        /// </summary>
        private readonly Context context;
        #endregion
        #region Events
        /// <summary>
        /// Raised both on success, carrying account properties, and on cancellation, through the
        /// bool-argument constructor.
        /// </summary>
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;
        #endregion
        #region Properties
        /// <summary>
        /// Start page for Initialize, which reads AbsoluteUri, so it must be set first.
        /// </summary>
        public Uri Uri { get; set; }
        /// <summary>
        /// Compared only by host and local path in UrlMatchesRedirect; scheme, port, query and
        /// fragment are ignored.
        /// </summary>
        public Uri RedirectUri { get; set; }
        private WebView webView;
        /// <summary>
        /// Internal so talrarelJavaScriptResult can set the client's completion flags before
        /// raising its event.
        /// </summary>
        internal talrarelWebViewClient webViewClient;
        private talrarelProgressView progressView;
        #endregion

        #region Constructor
        public talrarelCaldanexOneElevateView(Context context) : base(context)
        {
            this.context = context;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Can be called again: the previous views are removed and cookies are cleared before a new
        /// WebView and client are built.
        /// </summary>
        public void Initialize()
        {
            // Clearing before LoadUrl means the first request goes out without cookies or saved
            // HTTP-auth credentials from an earlier run.
            ClearCache();
            RemoveAllViews();
            // Acts on the previous overlay, if any; on the first call progressView is still null
            // and nothing happens.
            HideProgress();

            SetBackgroundColor(LightGray);
            Orientation = Orientation.Vertical;

            webView = new WebView(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent)
            };
            AddView(webView);

            progressView = new talrarelProgressView(context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent)
            };
            // The overlay is a child of the WebView rather than of this layout, so it covers the
            // page instead of taking a share of the vertical space.
            webView.AddView(progressView);

            // Needed for the login-form autofill scripts and for reading back the page HTML with
            // EvaluateJavascript.
            webView.Settings.JavaScriptEnabled = true;
            webViewClient = new talrarelWebViewClient(this, context);
            webView.SetWebViewClient(webViewClient);
            webView.LoadUrl(Uri.AbsoluteUri);

        }

        /// <summary>
        /// Any exception in these steps is swallowed; steps after the failing one do not run.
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

        /// <summary>
        /// Called by the client when an HTTP-auth flow reaches the redirect, and by the JavaScript
        /// callback with the extracted tokens.
        /// </summary>
        public void OnCompleted(Dictionary<string, string> accountProperties)
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(accountProperties));
        }

        /// <summary>
        /// Cancellation uses the Completed event rather than a separate one, so handlers must check
        /// the cancel state of the arguments.
        /// </summary>
        public void OnCancelled()
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(true));
        }

        /// <summary>
        /// The message is either the URL's error or error_description value, or the text of an
        /// exception raised while parsing the page HTML.
        /// </summary>
        public void OnError(string message)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        }

        public void ShowProgress()
        {
            if (progressView != null)
            {
                progressView.Visibility = ViewStates.Visible;
            }
        }

        public void HideProgress()
        {
            if (progressView != null)
            {
                // Invisible rather than Gone, so the overlay keeps its size and can be shown again
                // without a new layout pass.
                progressView.Visibility = ViewStates.Invisible;
            }
        }
        /// <summary>
        /// All failures are swallowed, so the clear can stop partway. Cookies stay enabled because
        /// GetCookies later reads the cookies that the sign-in pages set.
        /// </summary>
        public void ClearCache()
        {
            try
            {
                var cookieManager = CookieManager.Instance;
                cookieManager.SetAcceptCookie(true);
                cookieManager.RemoveAllCookie();
                // Flush writes the cookie removal to storage rather than leaving it only in
                // memory.
                cookieManager.Flush();
                var webViewDatabase = WebViewDatabase.GetInstance(context);
                if (webViewDatabase != null)
                {
                    webViewDatabase.ClearHttpAuthUsernamePassword();
                    webViewDatabase.ClearUsernamePassword();
                    webViewDatabase.ClearFormData();
                    context.DeleteDatabase("webviewCache.db");
                    context.DeleteDatabase("webview.db");
                }
            }
            catch { }
        }
        #endregion

        #region Inner Class - WebClient
        internal class talrarelWebViewClient : WebViewClient
        {
            #region Fields
            /// <summary>
            /// Once set, OnPageFinished stops loading and returns before parsing, so later pages
            /// raise nothing further.
            /// </summary>
            internal bool bIsEventRaised;
            /// <summary>
            /// Keeps the progress overlay visible after success until the view is torn down.
            /// </summary>
            internal bool bIsCompleted;
            /// <summary>
            /// Set by the dialog's Cancel button and acted on at the next finished page.
            /// </summary>
            bool bIsCancelled;
            bool bIsError;
            /// <summary>
            /// Set whenever the HTTP-auth dialog is shown and never cleared in this class; it
            /// selects the completion path at the redirect.
            /// </summary>
            bool IsNTLMAuth;
            /// <summary>
            /// Kept so the OK handler stores the credentials under the same host and realm as the
            /// challenge.
            /// </summary>
            string sHost = "";
            string sRealm = "";

            private readonly talrarelCaldanexOneElevateView viewCaldanexOne;
            private readonly Context context;
            /// <summary>
            /// Last WebView seen in a callback; OnPageEncountered runs its HTML readback script on
            /// it.
            /// </summary>
            private WebView webView;

            private HttpAuthHandler httpAuthHandler;
            private EditText editTextUserName, editTextPassword;
            private TextView textViewMessage;
            public AlertDialog alertDialog;
            #endregion

            #region Constructor
            public talrarelWebViewClient(talrarelCaldanexOneElevateView viewCaldanexOne, Context context)
            {
                this.viewCaldanexOne = viewCaldanexOne;
                this.context = context;
            }
            #endregion

            #region Page Events
            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                webView = view;
                viewCaldanexOne?.ShowProgress();
                // Input is blocked while loading; OnPageFinished enables it again.
                view.Enabled = false;
            }

            /// <summary>
            /// Exceptions anywhere here are swallowed. For example, an invalid URL in new Uri skips
            /// parsing, hiding the overlay, re-enabling input and autofill.
            /// </summary>
            public override void OnPageFinished(WebView view, string url)
            {
                try
                {
                    webView = view;

                    // Cookies are captured before the early return, so pages that load after a
                    // result still refresh the session cookies.
                    GetCookies(view.Url);

                    if (bIsEventRaised)
                    {
                        view.StopLoading();
                        view.CancelPendingInputEvents();
                        return;
                    }

                    var uri = new Uri(url);
                    var query = Decode(uri.Query);
                    var fragment = Decode(uri.Fragment);
                    OnPageEncountered(uri, query, fragment);

                    // After success the overlay stays up, so the user sees no login page flash
                    // before the host closes the view.
                    if (!bIsCompleted)
                        viewCaldanexOne.HideProgress();

                    view.Enabled = true;
                    if (bIsCompleted || bIsCancelled || bIsError)
                    {
                        view.StopLoading();
                        view.CancelPendingInputEvents();
                    }

                    // Autofill runs only when the session already knows an email. The branch is
                    // chosen by a host substring in the URL; if none matches, an empty script is
                    // evaluated and nothing happens.
                    if (!string.IsNullOrWhiteSpace(talrarelSession.UserEmail))
                    {
                        string sCommand = "";
                        // Escaped because the email is placed inside single-quoted JavaScript
                        // literals below.
                        string sEmail = EscapeJavaScript(talrarelSession.UserEmail);
                        if (url.Contains("okta.com"))
                        {
                            // Focus and change events are dispatched around the value assignment
                            // so the page's own scripts register the new value; focus then moves
                            // to the password field.
                            sCommand += @"var objEmail = document.getElementsByName('username')[0]; " + "\n";
                            sCommand += @"var objPassword = document.getElementsByName('password')[0]; " + "\n";

                            sCommand += @"var eventFocus = new Event('focus'); " + "\n";
                            sCommand += @"var eventChange = new Event('change'); " + "\n";
                            sCommand += @"objEmail.dispatchEvent(eventFocus); " + "\n";
                            sCommand += @"objEmail.value='" + sEmail + @"'; " + "\n";
                            sCommand += @"objEmail.dispatchEvent(eventChange); " + "\n";
                            sCommand += @"objPassword.dispatchEvent(eventFocus); " + "\n";
                        }
                        else if (url.Contains("sso-portal.example"))
                        {
                            // Looks up the fields by id, calls the field's onclick handler if one
                            // is defined, and leaves focus on the password field.
                            sCommand += @"var objEmail = document.getElementById('Username'); " + "\n";
                            sCommand += @"objEmail.focus(); " + "\n";
                            sCommand += @"objEmail.value='" + sEmail + @"'; " + "\n";
                            sCommand += @"if (typeof objEmail.onclick == 'function'){ objEmail.onclick.apply(objEmail); } " + "\n";
                            sCommand += @"var objPassword = document.getElementById('Password'); " + "\n";
                            sCommand += @"objPassword.focus(); " + "\n";
                        }
                        else if (url.Contains("microsoftonline.com"))
                        {
                            // Fills the loginfmt field, fires change, then dispatches a click on
                            // the second element with class 'btn'.
                            sCommand += @"var objEmail = document.getElementsByName('loginfmt')[0]; " + "\n";
                            sCommand += @"var objPassword = document.getElementsByClassName('btn')[1]; " + "\n";
                            sCommand += @"var eventChange = new Event('change'); " + "\n";
                            sCommand += @"var eventClick = new Event('click'); " + "\n";
                            sCommand += @"objEmail.value='" + sEmail + @"' " + "\n";
                            sCommand += @"objEmail.dispatchEvent(eventChange); " + "\n";
                            sCommand += @"objPassword.dispatchEvent(eventClick); " + "\n";
                        }
                        view.EvaluateJavascript(sCommand, null);
                    }
                }
                catch { }
            }

            /// <summary>
            /// Backslashes are doubled first so the backslashes added by later replacements are not
            /// doubled again. Example: O'Ne\il becomes O\'Ne\\il; null becomes "".
            /// </summary>
            private static string EscapeJavaScript(string value)
            {
                return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
            }

            /// <summary>
            /// Only the stored user name is used, to prefill the dialog; its presence also means
            /// this host and realm already had an attempt this run, so the retry message is shown.
            /// </summary>
            public override void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
            {
                webView = view;
                httpAuthHandler = handler;

                var credentials = WebViewDatabase.GetInstance(context).GetHttpAuthUsernamePassword(host, realm);
                var userName = credentials != null && credentials.Length > 1 ? credentials[0] : "";

                ShowHttpAuthenticationDialog(handler, host, realm, userName);
            }

            /// <summary>
            /// Example: "?a=1&amp;b=x%20y&amp;c" gives {a:"1", b:"x y", c:""}. An empty string
            /// gives a single "" key. On duplicate keys the last one wins. "a=b=c" keeps only "b",
            /// and '+' is not turned into a space.
            /// </summary>
            private Dictionary<string, string> Decode(string strEncoded)
            {
                var dictionary = new Dictionary<string, string>();
                char[] splitTokens = { '&' };
                char[] assignmentToken = { '=' };
                string[] tokens;

                // Uri.Query keeps its leading '?' and Uri.Fragment its leading '#', so the prefix
                // is stripped before splitting.
                if (strEncoded.StartsWith("?") || strEncoded.StartsWith("#"))
                {
                    strEncoded = strEncoded.Substring(1, strEncoded.Length - 1);
                }

                tokens = strEncoded.Split(splitTokens);

                foreach (string token in tokens)
                {
                    string[] keyValue = token.Split(assignmentToken);
                    string key = Uri.UnescapeDataString(keyValue[0]);
                    string value = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue [1]): "";
                    dictionary[key] = value;
                }
                return dictionary;
            }

            public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
            {
                // Any certificate error cancels the load; no error is ever allowed to proceed.
                handler.Cancel();
            }
            #endregion

            #region Page Authentication
            /// <summary>
            /// Logs the page with secrets masked, then merges fragment values over query values, so
            /// the fragment wins on shared keys. An error parameter takes precedence over
            /// cancellation, and cancellation over a redirect match.
            /// </summary>
            private void OnPageEncountered(Uri url, Dictionary<string, string> query, Dictionary<string, string> fragment)
            {
                // The log list is created lazily and grows by one entry per finished page; nothing
                // here trims it.
                if (talrarelConfigurations.CaldanexOneLogs == null)
                {
                    talrarelConfigurations.CaldanexOneLogs = new List<string>();
                }
                var queryString = NewtonsoftUtil<Dictionary<string, string>>.SerializeObject(MaskSecrets(query));
                var fragString = NewtonsoftUtil<Dictionary<string, string>>.SerializeObject(MaskSecrets(fragment));
                // GetLeftPart(UriPartial.Path) drops the query and fragment, so only the masked
                // copies of those reach the log.
                var sLog = "URL: " + url?.GetLeftPart(UriPartial.Path) + "; Query: " + queryString + "; Fragment: " + fragString + "\n";
                talrarelConfigurations.CaldanexOneLogs.Add(sLog);
                var parameters = new Dictionary<string, string>(query);
                foreach (var keyValue in fragment)
                {
                    parameters[keyValue.Key] = keyValue.Value;
                }

                if (parameters.ContainsKey("error"))
                {
                    var error = parameters["error"];

                    // The longer description replaces the bare error code when both are present.
                    if (parameters.ContainsKey("error_description"))
                        error = parameters["error_description"];

                    bIsError = true;
                    bIsEventRaised = true;
                    viewCaldanexOne.OnError(error);
                }
                else if (bIsCancelled)
                {
                    bIsEventRaised = true;
                    viewCaldanexOne.OnCancelled();
                }
                else
                {
                    // Pages that are not the redirect only produce a log entry.
                    if (UrlMatchesRedirect(url))
                    {
                        // HTTP-auth flows carry no token page, so the merged URL parameters are
                        // reported as the result.
                        if (IsNTLMAuth)
                        {
                            bIsCompleted = true;
                            bIsEventRaised = true;
                            viewCaldanexOne.OnCompleted(parameters);
                        }
                        else
                        {
                            // The result arrives asynchronously in talrarelJavaScriptResult. No
                            // flag is set here, so another redirect page that finishes before the
                            // callback runs would request the HTML again.
                            webView.EvaluateJavascript("document.documentElement.outerHTML", new talrarelJavaScriptResult(viewCaldanexOne));
                        }                        
                    }
                }
            }

            /// <summary>
            /// Example: {access_token:"abc", Code:"x", state:"s"} becomes {access_token:"***",
            /// Code:"***", state:"s"}. Keys containing "token" or equal to "code" are masked,
            /// ignoring case; "code_verifier" is kept.
            /// </summary>
            private static Dictionary<string, string> MaskSecrets(Dictionary<string, string> values)
            {
                var masked = new Dictionary<string, string>();
                foreach (var keyValue in values)
                {
                    var lowerKey = keyValue.Key.ToLowerInvariant();
                    masked[keyValue.Key] = lowerKey.Contains("token") || lowerKey == "code" ? "***" : keyValue.Value;
                }
                return masked;
            }

            private bool UrlMatchesRedirect(Uri url)
            {
                return url.Host == viewCaldanexOne.RedirectUri.Host &&
                    url.LocalPath == viewCaldanexOne.RedirectUri.LocalPath;
            }
            #endregion

            #region Http Authentication
            /// <summary>
            /// The dialog cannot be dismissed by back or outside taps, so only OK or Cancel resolve
            /// the pending handler.
            /// </summary>
            private void ShowHttpAuthenticationDialog(HttpAuthHandler handler, string host, string realm, string userName)
            {
                sHost = host;
                sRealm = realm;
                IsNTLMAuth = true;

                // One params instance, with margins in pixels, is shared by all three child views.
                LayoutParams layoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                layoutParams.SetMargins(50, 10, 50, 10);

                LinearLayout linearLayout = new LinearLayout(context)
                {
                    Orientation = Orientation.Vertical
                };

                editTextUserName = new EditText(context)
                {
                    Hint = "Username",
                    LayoutParameters = layoutParams
                };
                // Prefill order: the stored user name first, then the session email, then the
                // session user name.
                if (string.IsNullOrWhiteSpace(userName))
                {
                    if (!string.IsNullOrWhiteSpace(talrarelSession.UserEmail))
                    {
                        editTextUserName.Text = talrarelSession.UserEmail;
                    }
                    else if (!string.IsNullOrWhiteSpace(talrarelSession.UserName))
                    {
                        editTextUserName.Text = talrarelSession.UserName;
                    }
                }
                else
                {
                    editTextUserName.Text = userName;
                }

                editTextUserName.RequestFocus();
                linearLayout.AddView(editTextUserName);

                editTextPassword = new EditText(context)
                {
                    Hint = "Password",
                    InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword,
                    LayoutParameters = layoutParams
                };
                linearLayout.AddView(editTextPassword);

                textViewMessage = new TextView(context)
                {
                    Text = "Unable to authenticate. Please try again.",
                    LayoutParameters = layoutParams
                };
                textViewMessage.SetTextColor(Android.Graphics.Color.Red);

                // The error text is shown only when credentials were already stored for this host
                // and realm, which means a previous attempt was rejected.
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    linearLayout.AddView(textViewMessage);
                }

                var builder = new AlertDialog.Builder(context)
                    .SetTitle("CaldanexOne Login")
                    .SetView(linearLayout)
                    .SetCancelable(false)
                    .SetPositiveButton("OK", OnOKButtonClick)
                    .SetNegativeButton("Cancel", OnCancelButtonClick);

                alertDialog = builder.Create();
                // Opens the soft keyboard with the dialog, since the user name field has focus.
                alertDialog.Window.SetSoftInputMode(SoftInput.StateVisible);
                this.httpAuthHandler = handler;
                alertDialog.Show();
            }

            /// <summary>
            /// Input containing '@' is saved as the session email and anything else as the user
            /// name. The session copy is trimmed; the stored and submitted values use the text as
            /// typed.
            /// </summary>
            private void OnOKButtonClick(object sender, DialogClickEventArgs e)
            {
                if (editTextUserName.Text.Contains("@"))
                {
                    talrarelSession.UserEmail = editTextUserName.Text.Trim();
                }
                else
                {
                    talrarelSession.UserName = editTextUserName.Text.Trim();
                }

                alertDialog.Dismiss();
                // Storing the credentials lets a repeated challenge prefill the name and show the
                // retry message.
                WebViewDatabase.GetInstance(context).SetHttpAuthUsernamePassword(sHost, sRealm, editTextUserName.Text, editTextPassword.Text);
                httpAuthHandler.Proceed(editTextUserName.Text, editTextPassword.Text);
            }

            private void OnCancelButtonClick(object sender, DialogClickEventArgs e)
            {
                alertDialog.Dismiss();
                httpAuthHandler.Cancel();
                // No event is raised here; the flag makes the next finished page report
                // cancellation, unless that URL carries an error.
                bIsCancelled = true;
            }
            #endregion
            #region Cookies
            /// <summary>
            /// Example: the header "a=1; t=x=y; n:p=2" adds cookies a=1, t="x=y" and n=2. The split
            /// limit keeps '=' inside values, and names are cut at any ':'. The URL last read is
            /// saved alongside the collection.
            /// </summary>
            void GetCookies(string url)
            {
                try
                {
                    if (CookieManager.Instance.HasCookies)
                    {
                        var cookies = talrarelSession.CaldanexOneCookies;
                        if (cookies == null)
                        {
                            cookies = new CookieCollection();
                        }
                        var cookieHeader = CookieManager.Instance.GetCookie(url);

                        if (!string.IsNullOrWhiteSpace(cookieHeader))
                        {
                            var cookiedata = cookieHeader.Split(';');
                            foreach (var cookiestring in cookiedata)
                            {
                                var cookieparams = cookiestring.Trim().Split(new[] { '=' }, 2);
                                if (cookieparams[0].Contains(":"))
                                    cookieparams[0] = cookieparams[0].Substring(0, cookieparams[0].IndexOf(":"));

                                cookies.Add(new Cookie() { Name = cookieparams[0], Value = cookieparams.Length > 1 ? cookieparams[1] : "" });
                            }
                            talrarelSession.CaldanexOneURL = url;
                            talrarelSession.CaldanexOneCookies = cookies;
                        }
                    }
                }
                catch { }
            }
            #endregion
        }
        #endregion

        #region Inner Class - JavaScript Evaluation Result
        /// <summary>
        /// Receives the result of the outerHTML script that OnPageEncountered runs at the redirect.
        /// </summary>
        class talrarelJavaScriptResult : Java.Lang.Object, IValueCallback
        {
            #region Fields
            readonly talrarelCaldanexOneElevateView elevateView;
            #endregion

            #region Constructor
            public talrarelJavaScriptResult(talrarelCaldanexOneElevateView elevateView)
            {
                this.elevateView = elevateView;
            }
            #endregion

            #region Methods
            /// <summary>
            /// WebView passes the HTML as a JSON-encoded string, so it arrives quoted and escaped.
            /// The fixed replacements below run in order, each on the previous output, before the
            /// JSON is parsed.
            /// </summary>
            public void OnReceiveValue(Java.Lang.Object result)
            {
                if (result != null)
                {
                    try
                    {
                        var stringResult = result.ToString();
                        // Pages without the marker raise nothing and leave the flags unset, so a
                        // later redirect page can still complete the flow.
                        if (stringResult.Contains("authorizationData"))
                        {
                            // Takes the text from the first "var data = " through the '}' of the
                            // first "};"; the +1 includes that brace. Example: the marker at 10
                            // and "};" at 30 give length 21. A missing marker throws and is
                            // reported through Error.
                            var authdata = stringResult.Substring(stringResult.IndexOf("var data = "), stringResult.IndexOf("};") - stringResult.IndexOf("var data = ") + 1);

                            authdata = authdata.Replace("var data = ", "");
                            authdata = authdata.Replace(Convert.ToChar(92).ToString() + Convert.ToChar(34).ToString(), Convert.ToChar(34).ToString());
                            authdata = authdata.Replace(Convert.ToChar(92).ToString() + Convert.ToChar(92).ToString() + Convert.ToChar(34).ToString(), Convert.ToChar(34).ToString());
                            authdata = authdata.Replace(Convert.ToChar(34).ToString() + Convert.ToChar(123).ToString(), Convert.ToChar(123).ToString());
                            authdata = authdata.Replace(Convert.ToChar(125).ToString() + Convert.ToChar(34).ToString(), Convert.ToChar(125).ToString());

                            // Only the shape of this template matters to DeserializeAnonymousType;
                            // just the four token fields are read afterwards.
                            var definition = new
                            {
                                authorizationData = new
                                {
                                    idToken = "",
                                    access_token = "",
                                    refreshtoken = "",
                                    token = "",
                                    expires_in = "",
                                    instanceURL = "",
                                    IsURLOverRidden = true,
                                    IsFullScreen = true,
                                    IsEmailReadOnly = true,
                                    IsNeedAssistanceHidden = true
                                },
                                showHeaderLinks = true,
                                ImpersonatedEmailAddress = "",
                                CompanyId = "",
                                RoamingAssistanceURL = ""
                            };

                            var yardione = JsonConvert.DeserializeAnonymousType(authdata, definition);

                            // The page's field names are mapped to the key names the Completed
                            // handlers receive.
                            var accountProperties = new Dictionary<string, string>
                            {
                                { "id_token", yardione.authorizationData.idToken },
                                { "access_token", yardione.authorizationData.access_token },
                                { "refresh_token", yardione.authorizationData.refreshtoken },
                                { "token", yardione.authorizationData.token }
                            };

                            // The flags are set before the event so that any page finishing
                            // afterwards stops immediately.
                            elevateView.webViewClient.bIsCompleted = true;
                            elevateView.webViewClient.bIsEventRaised = true;
                            elevateView.OnCompleted(accountProperties);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse failures mark the flow as raised, so later pages stop, but
                        // bIsCompleted stays false.
                        elevateView.webViewClient.bIsEventRaised = true;
                        elevateView.OnError(ex.Message);
                    }
                }
            }
            #endregion
        }
        #endregion

        #region Inner Class - Progress View
        /// <summary>
        /// A translucent black overlay with an indeterminate spinner and a caption, centred and
        /// created invisible; ShowProgress and HideProgress switch it.
        /// </summary>
        public class talrarelProgressView : LinearLayout
        {
            #region Constructor
            readonly ProgressBar progressBar;
            readonly TextView textView;
            public talrarelProgressView(Context context) : base(context)
            {
                Orientation = Orientation.Vertical;
                SetGravity(GravityFlags.Center);
                SetBackgroundColor(Black);
                Alpha = 0.65f;
                Visibility = ViewStates.Invisible;

                progressBar = new ProgressBar(context) { Indeterminate = true };
                AddView(progressBar);

                textView = new TextView(context) { Text = "Please Wait...." };
                textView.SetTextColor(White);
                textView.Gravity = GravityFlags.CenterHorizontal;
                AddView(textView);
            }
            #endregion
        }
        #endregion
    }
}
