using System;
using System.Net;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TALRAREL.Mobile
{
    using Controls;
    using Models;
    using Utils;

    /// <summary>
    /// Payload of the push events. Each constructor sets only what it is given, so the other
    /// property stays null.
    /// </summary>
    public class PushNotificationEventArgs : EventArgs
    {
        public string Identifier { get; }
        public IDictionary<string, string> Data { get; }

        public PushNotificationEventArgs(string identifier)
        {
            Identifier = identifier;
        }

        public PushNotificationEventArgs(IDictionary<string, string> data)
        {
            Data = data;
        }

        public PushNotificationEventArgs(IDictionary<string, string> data, string identifier)
        {
            Identifier = identifier;
            Data = data;
        }
    }

    /// <summary>
    /// Application root. The constructor sets shared configuration before it builds the first page.
    /// </summary>
    public class talrarelApp : Application
    {
        #region Events
        /// <summary>
        /// These are static so platform code can raise them without an app instance. The sender is
        /// always null.
        /// </summary>
        public static event EventHandler<PushNotificationEventArgs> TokenRefresh;
        public static event EventHandler<PushNotificationEventArgs> NotificationReceived;
        public static event EventHandler<PushNotificationEventArgs> NotificationOpened;
        #endregion

        #region Variables.
        /// <summary>
        /// One instance per process, reachable without the app object.
        /// </summary>
        public static SharedLoginProfile sharedLoginProfile = new SharedLoginProfile();
        #endregion

        #region Constructors.
        /// <summary>
        /// loginPage is the launching intent's "login" extra. Null or any unrecognised value gives
        /// the password login page.
        /// </summary>
        public talrarelApp(string loginPage = null)
        {
            #region This block should be a super set on all apps.
            //  Use TLS 1.2 for all connections.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            #endregion

            //  This app's name (sent to the web API), and its voice assistant, whose tables sync after a login.
            BaseApp.talrarelConfigurations.AppName = "TALRAREL Mobile";
            BaseApp.talrarelConfigurations.UseAssistant = true;
            //  The login pages offer "Remember Me", and log in again from a remembered login.
            BaseApp.talrarelConfigurations.LoginOption = LoginOptions.RememberPasswordAndAutoLogin;

            //  The login page the launching intent names ("elevate", "galmebex"), else the password login.
            MainPage = new Views.talrarelNavigationPage(loginPage == "elevate" ? new Views.talrarelAppLoginElevatePage() : loginPage == "galmebex" ? new Views.talrarelAppLoginGalmeBexPage() : (Views.talrarelBaseContentPage)new Views.talrarelAppLoginPage(), false);
        }
        #endregion

        #region Methods
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        internal static void OnTokenRefresh(string token)
        {
            // Only Identifier (the token) is set. Data stays null.
            TokenRefresh?.Invoke(null, new PushNotificationEventArgs(token));
        }

        internal static void OnNotificationReceived(IDictionary<string, string> data)
        {
            // Only Data is set. Identifier stays null.
            NotificationReceived?.Invoke(null, new PushNotificationEventArgs(data));
        }

        internal static void OnNotificationOpened(IDictionary<string, string> data, string identifier = "")
        {
            // identifier defaults to "" rather than null, so Identifier is never null on this path
            // unless a caller passes null.
            NotificationOpened?.Invoke(null, new PushNotificationEventArgs(data, identifier));
        }
        #endregion
    }
}
