/*
 * Hosts a web-based HTML editor page in a vertical stack layout and reaches its content through
 * JavaScript calls. The page is loaded from the platform base URL. Each Navigated event re-sends
 * the last stored text and hides the toolbar again if it was hidden, so values set before loading
 * finishes are not lost. SetHTML keeps the text in a field and, on iOS, regex-escapes it once
 * before sending it, while GetHTML reads the editor data back and unescapes it.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelHtmlEditor : talrarelStackLayout
    {
        //Attributes
        private string sHtmlText;
        /// <summary>
        /// Set to true only by the Navigated handler, and cleared by the SetHTML call that follows,
        /// so text that was already escaped on iOS is not escaped a second time.
        /// </summary>
        private bool bIsHtmlEscaped;
        private talrarelWebView webViewHtmlEditor;
        public talrarelWebView WebViewHtmlEditor
        {
            get { return webViewHtmlEditor; }
        }

        public bool IsEnabled
        {
            get { return webViewHtmlEditor.IsEnabled; }

            set { webViewHtmlEditor.IsEnabled = value; }
        }

        /// <summary>
        /// Remembered so the Navigated handler can remove the toolbar again after the page loads.
        /// </summary>
        private bool bIsToolbarVisible = true;
        public talrarelHtmlEditor()
        {
            //Attributes INIT
            sHtmlText = "";
            this.Orientation = StackOrientation.Vertical;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;

            //CustomHTMLEditor
            this.webViewHtmlEditor = new talrarelWebView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = new UrlWebViewSource
                {
                    Url = System.IO.Path.Combine(DependencyService.Get<IFileSystem>().GetBaseUrl(), "HtmlEditor.html")
                }
            };

            this.Children.Add(this.webViewHtmlEditor);

            this.webViewHtmlEditor.Navigated += WebViewHtmlEditor_Navigated;
        }

        private void WebViewHtmlEditor_Navigated(object sender, WebNavigatedEventArgs e)
        {
            this.bIsHtmlEscaped = true;

            //Interno nesse processo pra que quando escape sequence apague todas as tag.
            this.SetHTML(sHtmlText);

            if (!bIsToolbarVisible)
            {
                HideToolbar();
            }
        }

        public async Task<string> GetHTML()
        {
            string sText = await webViewHtmlEditor.EvaluateJavaScriptAsync("CKEDITOR.instances.textareaEditor.getData()");
            // Reverses backslash escape sequences in the returned text.
            sText = Regex.Unescape(sText);

            return sText;
        }

        public async Task<string> GetCursor()
        {
            return await webViewHtmlEditor.EvaluateJavaScriptAsync("GetCursor()");
        }

        public void SetHTML(string htmlText)
        {
            //Tratamento glitch unescape document.domain a partir do iOS 13
            if (Device.RuntimePlatform == Device.iOS && !bIsHtmlEscaped)
            {
                // For example, on iOS a caller's SetHTML stores the escaped text in sHtmlText. The
                // later Navigated handler sets the flag and passes that stored text back, so it
                // takes the else branch and is sent unchanged.
                sHtmlText = Regex.Escape(htmlText);
            }
            else
            {
                sHtmlText = htmlText;
            }

            this.bIsHtmlEscaped = false;

            this.webViewHtmlEditor.Eval("SetHTML('" + EncodeForScriptLiteral(this.sHtmlText) + "')");
        }

        private static string EncodeForScriptLiteral(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                // Null or empty text is returned as it is; concatenating null in C# then produces
                // SetHTML('').
                return text;
            }

            // Quotes and line terminators, including U+2028 and U+2029, would otherwise end or
            // break the single-quoted JavaScript literal that SetHTML builds.
            return text.Replace("'", "\\x27")
                       .Replace("\r", "\\r")
                       .Replace("\n", "\\n")
                       .Replace("\u2028", "\\u2028")
                       .Replace("\u2029", "\\u2029");
        }

        public void ShowToolbar()
        {
            this.bIsToolbarVisible = true;
            this.webViewHtmlEditor.Eval("ShowToolbar();");
        }

        public void HideToolbar()
        {
            this.bIsToolbarVisible = false;
            this.webViewHtmlEditor.Eval("RemoveToolbar();");
        }

    }
}
