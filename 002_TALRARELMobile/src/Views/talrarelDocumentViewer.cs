/*
 * A page that shows one document full-screen in a web view, with a header row holding a Done
 * button that closes the page by popping the modal stack, and the document's file name as a
 * centered title. Every control is built in the constructor from the single path passed in, and
 * nothing changes afterwards.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.BaseData;

namespace TALRAREL.Mobile.Views
{
    public class talrarelDocumentViewer : talrarelBaseContentPage
    {
        #region constructor

        internal talrarelDocumentViewer(string fileToDisplay) : base()
        {
            layoutContent = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            base.Content = layoutContent;

            layoutHeader = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10.0)
            };
            layoutContent.Children.Add(layoutHeader);

            buttonDone = new talrarelButton { HorizontalOptions = LayoutOptions.Start, Text = "Done" };
            // Pops the modal stack, so the page is expected to be pushed modally.
            buttonDone.Clicked += (a, e) => { Navigation.PopModalAsync(); };
            layoutHeader.Children.Add(buttonDone);

            // Takes the text after the last '/', so "docs/a/report.pdf" shows "report.pdf"; a path
            // with no '/' gives −1 + 1 = 0 and shows the whole string.
            labelHeader = new talrarelLabel { LabelType = LabelTypes.PageSubTitle, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, Text = fileToDisplay.Substring(fileToDisplay.LastIndexOf('/') + 1) };
            layoutHeader.Children.Add(labelHeader);

            // A transparent copy of the Done text on the right balances the button, so the
            // expanding title stays centered between equal-width ends.
            labelRightMargin = new talrarelLabel { HorizontalOptions = LayoutOptions.End, WidthRequest = labelHeader.WidthRequest, Text = "Done", BackgroundColor = Color.Transparent, TextColor = Color.Transparent };
            layoutHeader.Children.Add(labelRightMargin);

            // The same path string used for the title is loaded as the web view's URI.
            webView = new talrarelWebView
            {
                Uri = fileToDisplay,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layoutContent.Children.Add(webView);
        }

        #endregion constructor

        #region data members

        private talrarelStackLayout layoutContent;
        private talrarelStackLayout layoutHeader;
        private talrarelButton buttonDone;
        private talrarelLabel labelHeader, labelRightMargin;

        private talrarelWebView webView;

        #endregion data members
    }
}
