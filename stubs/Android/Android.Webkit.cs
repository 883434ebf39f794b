// Stand-in for Mono.Android: Android.Webkit. WebView.LoadUrl fetches the page over HTTP (HttpClient, the process proxy
// settings): OnPageStarted, each redirect followed,
// HTTP auth (401 + WWW-Authenticate) through OnReceivedHttpAuthRequest (Proceed retries with Basic credentials), TLS errors
// through OnReceivedSslError, then OnPageFinished. Cookies (Set-Cookie) are kept in CookieManager and sent back. Scripts are
// not run: EvaluateJavascript answers "document.documentElement.outerHTML" with the page (PageSource) as a JS string,
// anything else with "null". Device side: WebView.PageSource.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Views;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    /// <summary>MIME types of common file extensions.</summary>
    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            ["pdf"] = "application/pdf", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif",
            ["txt"] = "text/plain", ["htm"] = "text/html", ["html"] = "text/html", ["csv"] = "text/csv", ["xml"] = "text/xml",
            ["json"] = "application/json", ["zip"] = "application/zip", ["doc"] = "application/msword",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document", ["xls"] = "application/vnd.ms-excel",
            ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ["mp3"] = "audio/mpeg", ["wav"] = "audio/x-wav",
            ["mp4"] = "video/mp4",
        };
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        public string GetMimeTypeFromExtension(string extension) =>
            extension != null && types.TryGetValue(extension.ToLowerInvariant(), out var type) ? type : null;
    }

    /// <summary>
    /// Navigate reads none of these settings, so they change nothing about loading here, unlike on
    /// Android.
    /// </summary>
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool SaveFormData { get; set; } = true;
        public bool AllowContentAccess { get; set; } = true;
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public void SetSupportMultipleWindows(bool support) { }
        public void SetSupportZoom(bool support) { }
    }

    /// <summary>The cookies of every WebView of the process.</summary>
    public class CookieManager : Java.Lang.Object
    {
        CookieContainer cookies = new CookieContainer();
        bool accept = true;
        public static CookieManager Instance { get; } = new CookieManager();

        public void SetAcceptCookie(bool accept) => this.accept = accept;
        public void RemoveAllCookie() => cookies = new CookieContainer();
        /// <summary>
        /// Does nothing, because cookies live only in memory here, while Android writes them to
        /// persistent storage.
        /// </summary>
        public void Flush() { }
        public bool HasCookies => cookies.Count > 0;

        /// <summary>The cookies for the url as "name=value; name2=value2", or null.</summary>
        public string GetCookie(string url)
        {
            if (!System.Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http")) return null;
            var header = cookies.GetCookieHeader(uri);
            return string.IsNullOrEmpty(header) ? null : header;
        }

        public void SetCookie(string url, string value)
        {
            if (!accept || !System.Uri.TryCreate(url, UriKind.Absolute, out var uri)) return;
            try { cookies.SetCookies(uri, value); } catch (CookieException) { }
        }
    }

    /// <summary>Saved HTTP-auth credentials and form data of the WebViews.</summary>
    public class WebViewDatabase : Java.Lang.Object
    {
        static readonly WebViewDatabase instance = new WebViewDatabase();
        readonly Dictionary<string, string[]> httpAuth = new Dictionary<string, string[]>();
        public static WebViewDatabase GetInstance(Context context) => instance;

        public string[] GetHttpAuthUsernamePassword(string host, string realm) =>
            httpAuth.TryGetValue(host + "\n" + realm, out var v) ? (string[])v.Clone() : null;
        public void SetHttpAuthUsernamePassword(string host, string realm, string username, string password) =>
            httpAuth[host + "\n" + realm] = new[] { username, password };
        public void ClearHttpAuthUsernamePassword() => httpAuth.Clear();
        /// <summary>
        /// These two clear nothing, because this stub keeps no saved passwords or form data, unlike
        /// Android.
        /// </summary>
        public void ClearUsernamePassword() { }
        public void ClearFormData() { }
    }

    /// <summary>Answers a server's request for credentials: Proceed retries the page with them, Cancel gives up.</summary>
    public class HttpAuthHandler : Java.Lang.Object
    {
        readonly TaskCompletionSource<string[]> answer = new TaskCompletionSource<string[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        internal Task<string[]> Answer => answer.Task;
        public void Proceed(string username, string password) => answer.TrySetResult(new[] { username, password });
        public void Cancel() => answer.TrySetResult(null);
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        readonly TaskCompletionSource<bool> answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        internal Task<bool> Answer => answer.Task;
        public void Cancel() => answer.TrySetResult(false);
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm) => handler.Cancel();
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) => handler.Cancel();
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg) => false;
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public abstract class FileChooserParams : Java.Lang.Object { }
    }

    /// <summary>A browser view; see the file comment for what loading does.</summary>
    public class WebView : ViewGroup
    {
        // HttpClientHandler (not a bare SocketsHttpHandler) so that the loads are seen in flight like the app's own requests.
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
        static readonly HttpClient httpAnyCertificate = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false, UseCookies = false,
            ServerCertificateCustomValidationCallback = delegate { return true; }
        });

        WebViewClient client = new WebViewClient();
        int generation;
        readonly List<string> history = new List<string>();

        public WebView(Context context) : base(context) { }

        /// <summary>
        /// The flag is ignored, while Android turns remote debugging of web contents on or off.
        /// </summary>
        public static void SetWebContentsDebuggingEnabled(bool enabled) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        /// <summary>Stand-in: the text of the page shown (the HTTP body, file or data).</summary>
        public string PageSource { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client ?? new WebViewClient();
        /// <summary>
        /// The chrome client is dropped, so its OnCreateWindow and OnShowFileChooser are never
        /// called here, unlike on Android.
        /// </summary>
        public void SetWebChromeClient(WebChromeClient client) { }

        public void LoadUrl(string url) => Navigate(url, null, true);
        public void LoadData(string data, string mimeType, string encoding)
        {
            if (encoding == "base64") data = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data ?? ""));
            Navigate("data:" + mimeType + "," + System.Uri.EscapeDataString(data ?? ""), data ?? "", true);
        }
        /// <summary>
        /// Android records historyUrl as the history entry and uses mimeType and encoding for the
        /// data. Here all three are ignored, and the page is recorded under baseUrl, or about:blank
        /// when that is null.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) =>
            Navigate(baseUrl ?? "about:blank", data ?? "", true);
        public void Reload() { if (Url != null) Navigate(Url, Url.StartsWith("data:") || Url == "about:blank" ? PageSource : null, false); }
        public bool CanGoBack() => history.Count > 1;
        public void GoBack()
        {
            if (!CanGoBack()) return;
            history.RemoveAt(history.Count - 1);
            Navigate(history[history.Count - 1], null, false);
        }
        public void StopLoading() => generation++;

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            var result = (script ?? "").Trim() == "document.documentElement.outerHTML"
                ? JsonSerializer.Serialize(PageSource ?? "", new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })
                : "null";
            if (resultCallback == null) return;
            var context = SynchronizationContext.Current;
            // When there is no SynchronizationContext, the callback runs before EvaluateJavascript
            // returns. Android always delivers the result later, on the UI thread.
            if (context != null) context.Post(_ => resultCallback.OnReceiveValue(new Java.Lang.String(result)), null);
            else resultCallback.OnReceiveValue(new Java.Lang.String(result));
        }

        async void Navigate(string url, string data, bool addToHistory)
        {
            int load = ++generation;
            await Task.Yield();
            if (load != generation) return;
            Url = url;
            client.OnPageStarted(this, url, null);
            string body = data, authorization = null;
            bool anyCertificate = false;
            while (body == null && load == generation)
            {
                System.Uri.TryCreate(url, UriKind.Absolute, out var uri);
                if (uri == null || (uri.Scheme != "http" && uri.Scheme != "https"))
                {
                    body = ReadLocal(uri);
                    break;
                }
                HttpResponseMessage response;
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, uri);
                    var cookie = CookieManager.Instance.GetCookie(url);
                    if (cookie != null) request.Headers.Add("Cookie", cookie);
                    if (authorization != null) request.Headers.TryAddWithoutValidation("Authorization", authorization);
                    response = await (anyCertificate ? httpAnyCertificate : http).SendAsync(request);
                }
                catch (HttpRequestException ex) when (ex.InnerException is System.Security.Authentication.AuthenticationException && !anyCertificate)
                {
                    var handler = new SslErrorHandler();
                    client.OnReceivedSslError(this, handler, new SslError(SslError.SslUntrusted, url));
                    if (!(anyCertificate = await handler.Answer)) body = "net::ERR_CERT_AUTHORITY_INVALID";
                    continue;
                }
                catch (Exception ex)
                {
                    // Load failures become the page text, as net::ERR_ strings followed by
                    // OnPageFinished, instead of the error callbacks Android makes on the
                    // WebViewClient.
                    body = "net::ERR_FAILED " + ex.Message;
                    break;
                }
                if (load != generation) return;
                if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                    foreach (var setCookie in setCookies) CookieManager.Instance.SetCookie(url, setCookie);

                int status = (int)response.StatusCode;
                if (status >= 300 && status < 400 && response.Headers.Location != null)
                {
                    var next = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location.OriginalString : new System.Uri(uri, response.Headers.Location).AbsoluteUri;
                    if (load != generation) return;
                    url = Url = next;
                    authorization = null;
                    client.OnPageStarted(this, url, null);
                    continue;
                }
                var challenge = response.Headers.WwwAuthenticate.OrderBy(c => c.Scheme == "Basic" ? 0 : 1).FirstOrDefault();
                if (status == 401 && challenge != null)
                {
                    var realm = System.Text.RegularExpressions.Regex.Match(challenge.Parameter ?? "", "realm=\"?([^\",]*)").Groups[1].Value;
                    var handler = new HttpAuthHandler();
                    client.OnReceivedHttpAuthRequest(this, handler, uri.Host, realm);
                    var credentials = await handler.Answer;
                    if (load != generation) return;
                    if (credentials != null)
                    {
                        authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials[0] + ":" + credentials[1]));
                        continue;
                    }
                }
                body = await response.Content.ReadAsStringAsync();
            }
            if (load != generation) return;
            PageSource = body;
            if (addToHistory && (history.Count == 0 || history[history.Count - 1] != url)) history.Add(url);
            client.OnPageFinished(this, url);
        }

        string ReadLocal(System.Uri uri)
        {
            const string assets = "/android_asset/";
            if (uri?.Scheme == "file")
            {
                var path = uri.LocalPath.StartsWith(assets) ? Context?.Assets.PathOf(uri.LocalPath.Substring(assets.Length)) : uri.LocalPath;
                if (path != null && File.Exists(path)) return File.ReadAllText(path);
                return "net::ERR_FILE_NOT_FOUND";
            }
            return "net::ERR_UNKNOWN_URL_SCHEME";
        }

        protected override void Dispose(bool disposing)
        {
            StopLoading();
            base.Dispose(disposing);
        }

        /// <summary>Carries the WebView that is to show a new window (WebChromeClient.OnCreateWindow).</summary>
        public class WebViewTransport : Java.Lang.Object
        {
            public WebView WebView { get; set; }
        }
    }
}
