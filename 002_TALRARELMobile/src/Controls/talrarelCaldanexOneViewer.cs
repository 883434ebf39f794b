/*
 * Builds an authorization-code sign-in request for a Xamarin.Forms view and finishes it by
 * exchanging the returned code for tokens. Setting HasShortRefreshTokenLifespan, DomainName or
 * ClientID reruns UpdateProperties, which rebuilds ClientAppID, Authority, RedirectUrl and the
 * authorize Url and draws a new state value kept in a private field. Public commands raise
 * internal events for subscribers in the assembly. Those subscribers report the redirect result
 * back through OnCompleted, which checks the returned state against the stored one, calls
 * talrarelCaldanexOneService.GetToken and then raises Completed or Error.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelCaldanexOneViewer : View
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        internal event EventHandler AuthorizeEvent;
        internal event EventHandler ShowProgressEvent;
        internal event EventHandler HideProgressEvent;
        internal event EventHandler ClearCacheEvent;

        #region Bindable properties
        /// <summary>
        /// Each of the first three properties reruns UpdateProperties through propertyChanged,
        /// which Xamarin.Forms calls only when the value actually changes.
        /// </summary>
        public static readonly BindableProperty HasShortRefreshTokenLifespanProperty = BindableProperty.Create(propertyName: nameof(HasShortRefreshTokenLifespan), returnType: typeof(bool), declaringType: typeof(talrarelCaldanexOneViewer), defaultValue: false, propertyChanged: (b, o, n) => ((talrarelCaldanexOneViewer)b).UpdateProperties());
		public static readonly BindableProperty DomainNameProperty = BindableProperty.Create(propertyName: nameof(DomainName), returnType: typeof(string), declaringType: typeof(talrarelCaldanexOneViewer), defaultValue: "oneid.example", propertyChanged: (b, o, n) => ((talrarelCaldanexOneViewer)b).UpdateProperties());
		public static readonly BindableProperty ClientIDProperty = BindableProperty.Create(propertyName: nameof(ClientID), returnType: typeof(string), declaringType: typeof(talrarelCaldanexOneViewer), defaultValue: "democlient", propertyChanged: (b, o, n) => ((talrarelCaldanexOneViewer)b).UpdateProperties());
		public static readonly BindableProperty ClientAppIDProperty = BindableProperty.Create(propertyName: nameof(ClientAppID), returnType: typeof(string), declaringType: typeof(talrarelCaldanexOneViewer), defaultValue: "");
		public static readonly BindableProperty AuthorityProperty = BindableProperty.Create(propertyName: nameof(Authority), returnType: typeof(string), declaringType: typeof(talrarelCaldanexOneViewer), defaultValue: "");
		public static readonly BindableProperty RedirectUrlProperty = BindableProperty.Create(propertyName: nameof(RedirectUrl), returnType: typeof(string), declaringType: typeof(talrarelCaldanexOneViewer), defaultValue: "");
		public static readonly BindableProperty UrlProperty = BindableProperty.Create(propertyName: nameof(Url), returnType: typeof(string), declaringType: typeof(talrarelCaldanexOneViewer), defaultValue: "");
		#endregion
		#region Normal properties
		public bool HasShortRefreshTokenLifespan
        {
            get { return (bool)GetValue(HasShortRefreshTokenLifespanProperty); }
            set
            {
                // SetValue already triggers UpdateProperties when the value changes, so a change
                // runs it twice and draws two state values; the last one is kept.
                SetValue(HasShortRefreshTokenLifespanProperty, value);
                UpdateProperties();
            }
        }

		public string DomainName
        {
            get { return (string)GetValue(DomainNameProperty); }
            set
            {
                SetValue(DomainNameProperty, value);
                UpdateProperties();
            }
        }

		public string ClientID
        {
            get { return (string)GetValue(ClientIDProperty); }
            set
            {
                SetValue(ClientIDProperty, value);
                UpdateProperties();
            }
        }

		public string ClientAppID
        {
            get { return (string)GetValue(ClientAppIDProperty); }
            private set { SetValue(ClientAppIDProperty, value); }
        }

        /// <summary>
        /// This value is embedded in Url and compared in OnCompleted. Every UpdateProperties call
        /// replaces it, so a Url read before a later property change carries a state that no longer
        /// matches.
        /// </summary>
        private string state;

        private void UpdateProperties()
        {
            // With the defaults, ClientID democlient and a false lifespan flag give
            // democlient_mobilerefresh1, and a true flag gives democlient_mobilerefresh2.
            ClientAppID = Uri.EscapeDataString(ClientID + (HasShortRefreshTokenLifespan ? "_mobilerefresh2" : "_mobilerefresh1"));

			Authority = new Uri("https://" + ClientID + "." + DomainName + "/").AbsoluteUri;
			RedirectUrl = new Uri(BaseApp.talrarelConfigurations.DeepURL + "://" + ClientAppID + "/redirect").AbsoluteUri;

			string url = Authority + "yAuth2/identity/connect/authorize?";
			url += "client_id=" + ClientAppID;
			url += "&redirect_uri=" + Uri.EscapeDataString(RedirectUrl);
			url += "&response_type=code";
            // The scope is escaped as one parameter, so its spaces become %20.
            url += "&scope=" + Uri.EscapeDataString("openid offline_access VoyagerAPI");
			state = GenerateUID();
			url += "&state=" + Uri.EscapeDataString(state);
            Url = new Uri(url).AbsoluteUri;
        }

		public string Authority
        {
            get { return (string)GetValue(AuthorityProperty); }
            private set { SetValue(AuthorityProperty, value); }
		}

		public string RedirectUrl
        {
            get { return (string)GetValue(RedirectUrlProperty); }
            private set { SetValue(RedirectUrlProperty, value); }
        }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            private set { SetValue(UrlProperty, value); }
        }

    	internal bool DoAuthorize { get; set; }

        public string AccessibilityID { get; set; }

		#endregion

		public talrarelCaldanexOneViewer()
		{
			// Runs once here so that Url and state exist even if no property is ever set.
			UpdateProperties();
		}

        #region Methods
        public void Authorize()
        {
            DoAuthorize = true;
            AuthorizeEvent?.Invoke(this, null);
        }

        public void ShowProgress()
        {
            ShowProgressEvent?.Invoke(this, null);
        }

        public void HideProgress()
        {
            HideProgressEvent?.Invoke(this, null);
        }

        public void ClearCache()
        {
            ClearCacheEvent?.Invoke(this, null);
        }

        static string GenerateUID()
        {
            // Yields 32 hex digits: a GUID with its hyphens removed.
            return Guid.NewGuid().ToString().Replace("-", "");
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and the events are raised only
        /// after GetToken returns.
        /// </summary>
        internal async void OnCompleted(Dictionary<string, string> accountProperties)
        {
            if (Completed != null)
            {
                // Input without a code key, including null or empty input, is reported as a
                // cancellation.
                if (accountProperties != null && accountProperties.Count > 0 && accountProperties.ContainsKey("code"))
                {
                    // The result is rejected if no state was generated, none came back, or the
                    // returned one differs by ordinal comparison, and this happens before any
                    // token request.
                    if (state == null || !accountProperties.TryGetValue("state", out string returnedState) || !string.Equals(returnedState, state, StringComparison.Ordinal))
                    {
                        Error?.Invoke(this, new AuthenticatorErrorEventArgs("invalid_state"));
                        return;
                    }

                    talrarelCaldanexOneService service = new talrarelCaldanexOneService();

                    // The code response is replaced by the token response: an "error" key in it
                    // goes to Error, and anything else goes to Completed.
                    accountProperties = await service.GetToken(DomainName, ClientID, HasShortRefreshTokenLifespan, "authorization_code", accountProperties["code"], RedirectUrl);

                    if (accountProperties.ContainsKey("error"))
                    {
                        Error?.Invoke(this, new AuthenticatorErrorEventArgs(accountProperties["error"]));
                    }
                    else
                    {
                        Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(accountProperties));
                    }
                }
                else
                {
                    Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(true));
                }
            }
        }

        internal void OnCancelled()
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(true));
        }

        internal void OnError(string message)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        }
        #endregion
    }
}
