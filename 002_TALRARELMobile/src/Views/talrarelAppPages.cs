using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Views
{
    using Controls;
    using Utils;

    #region Login pages of the app.
    /// <summary>
    /// The app's password login page; a successful login opens the app's home, a failed one shows why.
    /// </summary>
    public class talrarelAppLoginPage : talrarelLoginPage
    {
        public talrarelAppLoginPage()
        {
            OnAuthenticationSuccess += (s, e) => talrarelAppHome.Open(this, () => ForceLogOut());
            OnAuthenticationFailure += (s, e) => DisplayToast(e.ErrorMessage, ToastType.Error);
            // The label shows the app name and version, e.g. "MyApp 1.2".
            Information = new talrarelLabel { Text = BaseApp.talrarelConfigurations.AppName + " " + BaseApp.talrarelConfigurations.AppVersion };
        }
    }

    /// <summary>
    /// The app's Elevate login page; a successful login opens the app's home, a failed one shows why.
    /// </summary>
    public class talrarelAppLoginElevatePage : talrarelLoginElevatePage
    {
        public talrarelAppLoginElevatePage()
        {
            OnAuthenticationSuccess += (s, e) => talrarelAppHome.Open(this, ForceLogOut);
            OnAuthenticationFailure += (s, e) => DisplayToast(e.ErrorMessage, ToastType.Error);
        }
    }

    /// <summary>
    /// The app's GalmeBex (RentCafé) login page; a successful login opens the app's home, a failed one shows why.
    /// </summary>
    public class talrarelAppLoginGalmeBexPage : talrarelLoginGalmeBexPage
    {
        public talrarelAppLoginGalmeBexPage()
        {
            OnAuthenticationSuccess += (s, e) => talrarelAppHome.Open(this, () => ForceLogOut());
            OnAuthenticationFailure += (s, e) => DisplayToast(e.ErrorMessage, ToastType.Error);
        }
    }
    #endregion

    /// <summary>
    /// The app's voice assistant.
    /// </summary>
    public class talrarelAppAssistant : talrarelAssistant
    {
        public talrarelAppAssistant() => Title = "Assistant";

        /// <summary>
        /// Shows the completed action with its answers, then is ready for the next action.
        /// </summary>
        protected override void OnSessionEnd(object sender, talrarelVoiceAssist.SessionEventArgs e)
        {
            // The card reads like "Move: Unit = 12, Date = today": the action, then each column
            // and value.
            ActionContentStack.Children.Add(GetQuestionCard(e.CurrentAction + ": " + string.Join(", ", e.SessionData.ConvertAll(d => d.ColumnName + " = " + d.ColumnValue))));
            ReadyForAction();
        }
    }

    /// <summary>
    /// The attachments of a record (a tenant), asked for when the page opens.
    /// </summary>
    public class talrarelAppAttachmentsPage : talrarelBaseContentPage
    {
        public talrarelAppAttachmentsPage() : base(0, "", "") => Title = "Attachments";

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The prompt is shown every time the page appears. Cancel or non-numeric input fails
            // TryParse, so nothing is shown.
            string record = await DisplayPromptAsync("Attachments", "Tenant record number", keyboard: Keyboard.Numeric);
            if (long.TryParse(record, out long recordId))
                ShowAttachments(AttachmentObjectType.Tenant, recordId);
        }
    }

    /// <summary>
    /// The app's home after a login: the biometric and push-notification settings and the user's photos; its menu opens the app's screens.
    /// </summary>
    public class talrarelAppHome : talrarelBaseContentPage3
    {
        #region Variables.
        /// <summary>
        /// Both fields are static because menu items create new home instances. They are
        /// overwritten by each call to Open.
        /// </summary>
        static talrarelBaseContentPage3 loginPage;
        static Action logOut;
        #endregion

        #region Constructors.
        public talrarelAppHome() : base(0, "", "")
        {
            Title = "Home";
            talrarelPhotoRoll photoRoll = new talrarelPhotoRoll();
            // The gallery opens at the photo that was clicked.
            photoRoll.PhotoClicked += (s, e) => Navigation.PushAsync(new talrarelPhotoGalleryPage(photoRoll, 0, e.PhotoIndex));
            talrarelSwitch switchPushNotification = new talrarelSwitch { HorizontalOptions = LayoutOptions.FillAndExpand, AccessibilityID = "acc_id_switch_push_notification", Caption = "Receive push notifications?", CaptionPosition = talrarelBaseInput.CaptionPositions.Left, IsToggled = BaseApp.talrarelConfigurations.IsPushNotificationEnabled };
            // Toggling writes the setting back immediately.
            switchPushNotification.Toggled += (s, e) => BaseApp.talrarelConfigurations.IsPushNotificationEnabled = switchPushNotification.IsToggled;
            Content = new talrarelStackLayout { Children = { new talrarelBiometricSettingView(), switchPushNotification, photoRoll } };
        }
        #endregion

        #region Methods
        /// <summary>
        /// Opens the app's master-detail after a successful login on <paramref name="sender"/>.
        /// </summary>
        internal static void Open(talrarelBaseContentPage3 sender, Action senderLogOut)
        {
            loginPage = sender;
            logOut = senderLogOut;

            talrarelMasterDetail masterDetail = new talrarelMasterDetail();
            talrarelMenuSet menu = new talrarelMenuSet();
            menu.AddMenuItem<talrarelAppHome>("Home", IconSet.md_Home);
            menu.AddMenuItem<talrarelLogsPage>("Logs", IconSet.md_Info_Outline);
            menu.AddMenuItem<talrarelAppAssistant>("Assistant", IconSet.md_Help);
            menu.AddMenuItem<talrarelAppAttachmentsPage>("Attachments", IconSet.fa_FileO);
            // "My Sites" is added only after a password login; "Log Out" is always added.
            foreach (var (tag, icon) in new[] { ("My Sites", IconSet.fa_Globe), ("Log Out", IconSet.md_Close) })
                if (tag != "My Sites" || sender is talrarelLoginPage)
                    menu.AddMenuItem(new talrarelMenuSet.MenuItem { MenuItemTag = tag, MenuItemIcon = new talrarelIcon { Icon = icon } });
            menu.OnMenuItemClicked += (s, e) =>
            {
                // Tags are matched by string, so they must equal the names added above. Items
                // without a MenuItem are ignored.
                switch (e.MenuItem?.MenuItemTag)
                {
                    case "My Sites":
                        masterDetail.LoadDetail(new talrarelNavigationPage(masterDetail, new talrarelProfilesPage(loginPage), false, true));
                        break;
                    case "Log Out":
                        // The log-out action runs before the root is replaced by a new login page
                        // of the same type as the one that logged in. That type needs a
                        // parameterless constructor.
                        logOut();
                        Application.Current.MainPage = new talrarelNavigationPage((talrarelBaseContentPage)Activator.CreateInstance(loginPage.GetType()), false);
                        break;
                }
            };
            masterDetail.AddMenuSet<talrarelAppHome>("Home", IconSet.md_Home, menu, true);
            Application.Current.MainPage = masterDetail;
        }
        #endregion
    }
}
