using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// CaldanexOne sign-in of an Elevate site. Initialize opens a page holding a talrarelCaldanexOneElevateViewer
    /// on the site; when the viewer completes, fails or is cancelled the page closes and the result is relayed,
    /// with the tokens also under the "product_" names (product_idToken, product_accessToken, product_refreshToken).
    /// </summary>
    public class talrarelCaldanexOneAuthenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        private readonly talrarelCaldanexOneElevateViewer viewer;
        private readonly talrarelCaldanexOneAuthenticatorPage page;
        private INavigation navigation;

        public talrarelCaldanexOneAuthenticator()
        {
            viewer = new talrarelCaldanexOneElevateViewer
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AccessibilityID = "acc_id_caldanexone_elevate"
            };
            viewer.Completed += Viewer_Completed;
            viewer.Error += Viewer_Error;
            page = new talrarelCaldanexOneAuthenticatorPage(viewer);
        }

        #region Methods
        /// <summary>
        /// Starts the sign-in.
        /// </summary>
        /// <param name="schemeName">The app's scheme, handed to the site (query "scheme") when set.</param>
        /// <param name="authUrl">The CaldanexOne identity provider of the site.</param>
        /// <param name="caldanexOneUrl">The Elevate site: the sign-in starts there and ends on it, on the page that holds the authorization data.</param>
        /// <param name="clearCache">Clear the web cache (and cookies) of a previous sign-in first.</param>
        /// <param name="userName">User name to pre-fill on the identity provider's form.</param>
        public async void Initialize(string schemeName, string authUrl, string caldanexOneUrl, bool clearCache, string userName)
        {
            // This is async void, so every failure has to be caught here; no caller can observe
            // it.
            try
            {
                // Normalises the site address. An invalid address throws and is reported through
                // Error.
                string url = new Uri(caldanexOneUrl).AbsoluteUri;
                viewer.SetValue(talrarelCaldanexOneElevateViewer.AuthorityProperty, authUrl);
                viewer.RedirectUrl = url;
                // Adds the scheme as one more query parameter, joined with '&' when the site
                // address already has a query and with '?' otherwise.
                viewer.Url = string.IsNullOrWhiteSpace(schemeName) ? url : url + (url.Contains("?") ? "&" : "?") + "scheme=" + Uri.EscapeDataString(schemeName);
                if (!string.IsNullOrWhiteSpace(userName))
                    talrarelSession.UserEmail = userName;
                if (clearCache)
                    viewer.ClearCache();

                navigation = Application.Current.MainPage.Navigation;
                // A repeated Initialize reuses the open page instead of pushing it a second time.
                if (!navigation.ModalStack.Contains(page))
                    await navigation.PushModalAsync(page);
                viewer.Authorize();
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, new AuthenticatorErrorEventArgs(ex.Message));
            }
        }

        private async System.Threading.Tasks.Task Close()
        {
            if (navigation != null && navigation.ModalStack.Contains(page))
                await navigation.PopModalAsync();
        }

        /// <summary>
        /// The page is closed first, so handlers run with the modal already removed. A result that
        /// is not authenticated is passed on unchanged.
        /// </summary>
        private async void Viewer_Completed(object sender, AuthenticatorCompletedEventArgs e)
        {
            await Close();
            if (!e.IsAuthenticated)
            {
                Completed?.Invoke(this, e);
                return;
            }

            var properties = new Dictionary<string, string>(e.Properties);
            // Keys already under "product_" are skipped, and an existing "product_" key is never
            // overwritten by a converted one. Empty pieces from doubled underscores are dropped;
            // for example, "a__b" gives "aB".
            foreach (var pair in e.Properties.Where(p => !p.Key.StartsWith("product_")))
            {
                // id_token -> product_idToken, access_token -> product_accessToken, refresh_token -> product_refreshToken
                string[] parts = pair.Key.Split('_');
                string name = parts[0] + string.Concat(parts.Skip(1).Where(s => s.Length > 0).Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)));
                if (!properties.ContainsKey("product_" + name))
                    properties["product_" + name] = pair.Value;
            }

            // A success that lacks either the id token or the access token is reported as an error
            // instead.
            if (string.IsNullOrWhiteSpace(properties.GetValueOrDefault("product_idToken")) || string.IsNullOrWhiteSpace(properties.GetValueOrDefault("product_accessToken")))
                Error?.Invoke(this, new AuthenticatorErrorEventArgs("The sign-in returned no token."));
            else
                Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(properties));
        }

        private async void Viewer_Error(object sender, AuthenticatorErrorEventArgs e)
        {
            await Close();
            Error?.Invoke(this, e);
        }
        #endregion

        /// <summary>
        /// The page that holds the viewer; the back button cancels the sign-in.
        /// </summary>
        class talrarelCaldanexOneAuthenticatorPage : ContentPage
        {
            private readonly talrarelCaldanexOneElevateViewer viewer;

            internal talrarelCaldanexOneAuthenticatorPage(talrarelCaldanexOneElevateViewer viewer)
            {
                this.viewer = viewer;
                Title = "Sign In";
                Content = viewer;
            }

            /// <summary>
            /// Returning true stops the default back navigation. The page is closed by the handler
            /// of the viewer's result instead.
            /// </summary>
            protected override bool OnBackButtonPressed()
            {
                viewer.OnCancelled();
                return true;
            }
        }
    }
}
