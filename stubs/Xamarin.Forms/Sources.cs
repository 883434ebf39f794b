// Stand-in for Xamarin.Forms: ImageSource (file, URI, stream; implicit from string) and WebView with its sources, navigation events and script requests.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri) throw new ArgumentException("uri is relative");
            return new UriImageSource { Uri = uri };
        }
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = token => Task.Run(stream, token) };
        public static implicit operator ImageSource(string source)
            => Uri.TryCreate(source, UriKind.Absolute, out Uri uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
    }

    /// <summary>
    /// The Xamarin.Forms UriImageSource also has caching properties, which this stub lacks.
    /// </summary>
    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
    }

    public class StreamImageSource : ImageSource
    {
        public static readonly BindableProperty StreamProperty = BindableProperty.Create(nameof(Stream), typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource), null);
        public virtual Func<CancellationToken, Task<Stream>> Stream { get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty); set => SetValue(StreamProperty, value); }
    }

    public abstract class WebViewSource : BindableObject { }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), null);
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource), null);
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource), null);
        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
        public string BaseUrl { get => (string)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebViewSource source, string url) { Source = source; Url = url; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        /// <summary>
        /// The navigationEvent argument is ignored here and in WebNavigatedEventArgs; unlike
        /// Xamarin.Forms, no NavigationEvent property exposes it to handlers.
        /// </summary>
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(source, url) { }
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(source, url) { Result = result; }
        public WebNavigationResult Result { get; }
    }

    public class EvalRequested : EventArgs
    {
        public EvalRequested(string script) { Script = script; }
        public string Script { get; }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null);
        public static readonly BindableProperty CanGoBackProperty = BindableProperty.Create("CanGoBack", typeof(bool), typeof(WebView), false);
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;
        // Raised for the native web view (the platform renderer) to run script.
        public event EventHandler<EvalRequested> EvalRequested;
        public event EventHandler GoBackRequested;
        public event EventHandler ReloadRequested;
        public Func<string, Task<string>> EvaluateJavaScriptRequested;

        public void Eval(string script) => EvalRequested?.Invoke(this, new EvalRequested(script));
        public Task<string> EvaluateJavaScriptAsync(string script) => EvaluateJavaScriptRequested?.Invoke(script) ?? Task.FromResult<string>(null);
        public void GoBack() => GoBackRequested?.Invoke(this, EventArgs.Empty);
        public void Reload() => ReloadRequested?.Invoke(this, EventArgs.Empty);

        public void SendNavigating(WebNavigatingEventArgs args) => Navigating?.Invoke(this, args);
        public void SendNavigated(WebNavigatedEventArgs args) => Navigated?.Invoke(this, args);
    }
}
