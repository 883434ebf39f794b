/*
 * A WebView that carries an accessibility id and loads its Uri text as a URL source when the text
 * starts with "http".
 */
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// A WebView showing a web address or a local file (Uri); the Android renderer opens local files and PDFs.
    /// </summary>
    public class talrarelWebView : WebView
    {
        /// <summary>
        /// OnUriChanged runs only when the value differs, so setting the same address again does
        /// not reload the page.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(talrarelWebView), "", propertyChanged: OnUriChanged);
        public static readonly BindableProperty AccessibilityIDProperty = BindableProperty.Create(nameof(AccessibilityID), typeof(string), typeof(talrarelWebView), "", BindingMode.TwoWay);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public string AccessibilityID
        {
            get { return (string)GetValue(AccessibilityIDProperty); }
            set { SetValue(AccessibilityIDProperty, value); }
        }

        private static void OnUriChanged(BindableObject bindable, object oldValue, object newValue)
        {
            string uri = (string)newValue;
            // Any text starting with "http" sets Source. Blank text or any other text leaves the
            // current Source as it is.
            if (!string.IsNullOrWhiteSpace(uri) && uri.StartsWith("http"))
                ((talrarelWebView)bindable).Source = new UrlWebViewSource { Url = uri };
        }
    }
}
