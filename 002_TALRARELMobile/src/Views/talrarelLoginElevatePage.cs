/*
 * Runs a sign-in page where the user enters a company domain and is then authenticated through
 * talrarelCaldanexOneAuthenticator before a role and a database are chosen. DoLogin is entered
 * again after each stage and reads the shared talrarelSession state to pick the next step. An
 * empty CaldanexOneURL triggers the authentication-type lookup, a missing Access_Token starts the
 * authenticator, and otherwise the roles and user profile are fetched. A newly chosen database
 * replaces the stored connection profiles with one default profile, and the tokens are saved as
 * the stored LoginInfo. OnAppearing reads that record back to prefill the domain, expire old
 * sessions, auto-login or prompt for biometrics according to LoginOption. Results reach the host
 * through OnAuthenticationSuccess and OnAuthenticationFailure, and subclasses can filter roles and
 * databases by overriding the two OnFetching hooks.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using static TALRAREL.Mobile.Models.Elevate;
using TALRAREL.Mobile.Utils;
using Device = Xamarin.Forms.Device;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// 
    /// This page allows user to login, only Elevate auth will be performed
    /// 
    /// </summary>
    public abstract class talrarelLoginElevatePage : talrarelBaseContentPage3
    {
        /// <summary>
        /// Info icon in the bottom bar. It stays hidden until Information is given a view or
        /// ShowInfo is set, and ShowLoading disables it while work is running.
        /// </summary>
        private readonly talrarelIcon iconInfo;
        /// <summary>
        /// Icon to the right of the domain entry. Its size is twice the entry's font size, and the
        /// IconColor property can replace its theme color.
        /// </summary>
        private readonly talrarelIcon iconCompanyDomain;

        /// <summary>
        /// Holds the company domain that every web call on this page builds its URL from through
        /// talrarelWebUtils.GetElevateURL. DoLogin trims and lowercases it before use.
        /// GetLoginProfile, a remembered LoginInfo or the Company property may prefill it.
        /// </summary>
        private readonly talrarelEntry entryCompanyDomain;

        /// <summary>
        /// Divider drawn under the domain row. The entry itself is created borderless, so this line
        /// is the only visible underline.
        /// </summary>
        private readonly talrarelBoxView boxViewCompanyDomain;

        /// <summary>
        /// Starts DoLogin when clicked. ShowLoading blanks its caption and disables it while a
        /// request runs.
        /// </summary>
        private readonly talrarelButton buttonLogin;

        /// <summary>
        /// Label and spinner shown over the button area while ShowLoading is true; LoadingText
        /// reads and writes the label's text.
        /// </summary>
        private readonly talrarelLabel labelLoading;
        private readonly ActivityIndicator activityIndicator;

        /// <summary>
        /// Single-cell grid. The background image and layoutMain are both placed in cell 0,0, so
        /// the login content is drawn on top of the image.
        /// </summary>
        private readonly Grid gridContent;

        /// <summary>
        /// Single-cell grid with a fixed height of 50 in which buttonLogin and layoutLoading occupy
        /// the same cell.
        /// </summary>
        private readonly Grid gridButtonLogin;

        private readonly ScrollView scrollViewTop;
        private readonly talrarelStackLayout layoutMain;
        private readonly talrarelStackLayout layoutTop;
        private readonly talrarelStackLayout layoutBottom;
        private readonly talrarelStackLayout layoutLogin;
        private readonly talrarelStackLayout layoutCompany;
        /// <summary>
        /// Its IsVisible value is the state that the ShowLoading getter returns.
        /// </summary>
        private readonly talrarelStackLayout layoutLoading;
        private readonly talrarelStackLayout layoutVersion;

        /// <summary>
        /// Transparent frame whose content is replaced by the LoginHeader setter. It is the first
        /// child of layoutLogin, so a header sits above the domain entry.
        /// </summary>
        private readonly talrarelFrame frameHeader;

        /// <summary>
        /// Raised when the login succeeds.
        /// </summary>
        public event EventHandler OnAuthenticationSuccess;

        /// <summary>
        /// Raised when the login fails.
        /// </summary>
        public event EventHandler<AuthEventArgs> OnAuthenticationFailure;

        /// <summary>
        /// An optional view that would be put in the top area, above the login side
        /// </summary>		
        public View LoginHeader { set { frameHeader.Content = value; } }

        /// <summary>
        /// The "Please wait..." popup opened by DoLogin. DoLogin, GetWSUserRole and
        /// GetWSUserProfile each close it through this shared field, which is not set back to null
        /// after closing.
        /// </summary>
        private View popupView;

        /// <summary>
        /// Performs the CaldanexOne sign-in started in DoLogin. The constructor wires its Completed
        /// event, which stores the tokens and re-enters DoLogin, and its Error event, which reports
        /// failure.
        /// </summary>
        private readonly talrarelCaldanexOneAuthenticator authenticatorCaldanexOne = new talrarelCaldanexOneAuthenticator();

        private readonly talrarelInfoPage pageInfo;

        /// <summary>
        /// Stored login record, read in GetLoginProfile and OnAppearing and rewritten in
        /// GetWSUserProfile. A null value means nothing is stored, which disables biometric login
        /// and auto-login for that appearance.
        /// </summary>
        private LoginInfo infoLogin;
        /// <summary>
        /// The global Biometric user setting. Null means no choice has been stored, which both
        /// enables the availability probe in OnAppearing and triggers the setup question after a
        /// login. Its SettingValue is written as "true" or "false".
        /// </summary>
        private UserSettings userSetting;

        /// <summary>
        /// Data access objects shared by the methods below: user settings for the biometric choice,
        /// login info for the stored user and tokens, and connection profiles for the default role
        /// and database.
        /// </summary>
        private readonly talrarelUserSettingsDAL dalUserSettings = new talrarelUserSettingsDAL();
        private readonly talrarelLoginInfoDAL dalLoginInfo = new talrarelLoginInfoDAL();
        private readonly talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();

        /// <summary>
        /// Results of the fingerprint plugin queries made in OnAppearing. Together they set
        /// bIsBiometricAvailable and the display name in sBiometricAuthType.
        /// </summary>
        private Plugin.Fingerprint.Abstractions.AuthenticationType authenticationType;
        private Plugin.Fingerprint.Abstractions.FingerprintAvailability fingerprintAvailability = Plugin.Fingerprint.Abstractions.FingerprintAvailability.Unknown;

        /// <summary>
        /// bIsBiometricEnabled follows the stored user choice and is forced false when no login is
        /// stored; bIsBiometricAvailable records whether the device reported a usable method.
        /// CheckAndInitBiometric prompts only when both are true.
        /// </summary>
        private bool bIsBiometricEnabled, bIsBiometricAvailable;
        /// <summary>
        /// sBiometricAuthType is the method name inserted into prompts and questions, such as
        /// "Touch ID". sButtonLoginText keeps the button caption while ShowLoading blanks it.
        /// </summary>
        private string sBiometricAuthType = string.Empty, sButtonLoginText = "";

        /// <summary>
        /// Set once the user passes a biometric prompt during this page's life. GetWSUserProfile
        /// checks it so that a login started from that prompt does not prompt again.
        /// </summary>
        private bool bIsBiometricAuthenticated = false;

        /// <summary>
        /// Backing bindable property for BackgroundImageSource, with an empty string as the default
        /// and two-way default binding.
        /// </summary>
        private static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(propertyName: "BackgroundImageSource", returnType: typeof(string), declaringType: typeof(string), defaultValue: "", defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The LoginPage constructor
        /// </summary>
        public talrarelLoginElevatePage(string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            // The base page's title and icon are hidden; any header is supplied through
            // LoginHeader instead.
            this.PageTitle.IsVisible = false;
            this.PageIcon.IsVisible = false;

            // Configuration is initialized before the rest of the constructor reads
            // talrarelConfigurations values such as theme colors. The page then registers itself
            // as the login page and marks the session as an Elevate login.
            talrarelConfigurations.InitializeApp();

            talrarelConfigurations.LoginPage = this;
            talrarelSession.IsElevateLogin = true;

            this.Title = "Login";

            this.pageInfo = new talrarelInfoPage();

            this.gridContent = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                },
                RowDefinitions =
                {
                    new RowDefinition()
                }
            };

            // The grid becomes the page content through the base class; the bottom bar is added
            // later as a separate layer.
            this.SetContent(gridContent, true);

            this.OverlayBackgroundImage = new talrarelImage()
            {
                Aspect = Aspect.Fill,
                Source = string.IsNullOrEmpty(this.BackgroundImageSource) ? "" : this.BackgroundImageSource.Contains("http://") || this.BackgroundImageSource.Contains("https://") ? ImageSource.FromUri(new Uri(this.BackgroundImageSource)) : this.BackgroundImageSource
            };

            this.gridContent.Children.Add(this.OverlayBackgroundImage, 0, 0);

            this.layoutMain = new talrarelStackLayout()
            {
                Padding = 0,
                Spacing = 0,
            };

            this.gridContent.Children.Add(this.layoutMain, 0, 0);

            // Lets the login column scroll vertically when it is taller than the space left for
            // it.
            this.scrollViewTop = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            this.layoutMain.Children.Add(this.scrollViewTop);

            this.layoutTop = new talrarelStackLayout()
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            this.scrollViewTop.Content = this.layoutTop;
                        
            // Column fixed at 300 wide and centered. It holds, in this order, the header frame,
            // the domain row, the divider and the button area.
            this.layoutLogin = new talrarelStackLayout()
            {
                Padding = 0,
                Margin = 0,
                Spacing = 5,
                WidthRequest = 300,
                IsVisible = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };

            this.layoutTop.Children.Add(this.layoutLogin);

            this.frameHeader = new talrarelFrame()
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            this.layoutLogin.Children.Add(frameHeader);

            this.layoutCompany = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,                
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            this.layoutLogin.Children.Add(this.layoutCompany);
                        
            this.entryCompanyDomain = new talrarelEntry()
            {
                Placeholder = "Company Domain",
                CaptionPosition = talrarelEntry.CaptionPositions.CaptionOff,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsBorderLess = true,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_company",
                Padding = 0,
            };
                        
            // The entry's text is bound to a property path named Company on the page's
            // BindingContext, so a context object can supply the domain. The Company property
            // further down writes the entry directly instead.
            this.entryCompanyDomain.SetBinding(talrarelEntry.TextProperty, nameof(this.Company), BindingMode.Default);
                        
            this.layoutCompany.Children.Add(this.entryCompanyDomain);
            
            this.iconCompanyDomain = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Icon = IconSet.md_Language,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Padding = 0,
                Margin = new Thickness(0, 0, 0, 5),
                IconPadding = 0,
                IconSize = this.entryCompanyDomain.FontSize * 2,
                IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption)
            };
                        
            this.layoutCompany.Children.Add(this.iconCompanyDomain);

            this.boxViewCompanyDomain = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = new Thickness(0, 0, 0, 10)
            };

            this.layoutLogin.Children.Add(this.boxViewCompanyDomain);

            this.gridButtonLogin = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                },
                RowDefinitions =
                {
                    new RowDefinition()
                },
                HeightRequest = 50,
                Margin = new Thickness(0, 20, 0, 0)
            };
                        
            this.layoutLogin.Children.Add(this.gridButtonLogin);
                        
            // The initial caption is "Next". ShowLoading falls back to "Login" only when it has
            // never seen a non-empty caption.
            this.buttonLogin = new talrarelButton()
            {
                Text = "Next",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,                
                IsPrimary = true,
                FontAttributes = FontAttributes.Bold,
                AccessibilityID = "acc_id_btn_login",
                Padding = 0,
                Margin = 0
            };
                        
            this.gridButtonLogin.Children.Add(this.buttonLogin, 0, 0);

            // Hidden at start and placed in the same grid cell as the button. While loading, the
            // button shows no text and this row shows the spinner and label.
            this.layoutLoading = new talrarelStackLayout()
            {
                IsVisible = false,
                Padding = 10,
                Margin = 0,
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
                        
            this.gridButtonLogin.Children.Add(this.layoutLoading, 0, 0);

            this.activityIndicator = new ActivityIndicator()
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor)
            };
                        
            this.layoutLoading.Children.Add(this.activityIndicator);

            // The label text is upper case on Android and title case elsewhere. The theme stores
            // the font size as a string, and parsing it with the invariant culture reads "14.5" as
            // 14.5 whatever decimal separator the device locale uses.
            this.labelLoading = new talrarelLabel()
            {
                Margin = 0,
                Text = Device.RuntimePlatform == "Android" ? "AUTHENTICATING..." : "Authenticating...",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = double.Parse(Theme.talrarelStyle.Button.Primary.FontSize, System.Globalization.CultureInfo.InvariantCulture),
                TextColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor),
                FontAttributes = FontAttributes.Bold
            };
                        
            this.layoutLoading.Children.Add(this.labelLoading);

            // Handlers are attached once, here. Each completed or failed authenticator run
            // therefore calls back into this page.
            this.authenticatorCaldanexOne.Completed += OnCaldanexOneAuthenticatorCompleted;
            this.authenticatorCaldanexOne.Error += OnCaldanexOneAuthenticatorError;

            // Bottom bar holding the version labels, the profile name and the info icon. It is
            // added through AddLayer rather than into layoutMain, and OnSizeAllocated uses its
            // height to offset layoutTop.
            this.layoutBottom = new talrarelStackLayout()
            {
                Padding = new Thickness(15, 7, 15, 7),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Theme.GetColor(@"50%Black")
            };

            this.AddLayer(this.layoutBottom, talrarelBaseContentPage3.LayerType.ContentLayer);

            this.layoutVersion = new talrarelStackLayout()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
                        
            this.layoutBottom.Children.Add(this.layoutVersion);

            this.Version = new talrarelLabel()
            {
                Margin = 0,
                Text = AppInfo.Version.ToString(),
                LabelType = LabelTypes.SmallText,
                TextColor = Color.White
            };
                        
            this.layoutVersion.Children.Add(this.Version);

            // Shows the assembly version of the talrarelLoginPage type, while the label above
            // shows the app's version from AppInfo.
            this.FrameworkVersion = new talrarelLabel()
            {
                Margin = 0,
                Text = Util.GetAssemblyVersion(typeof(talrarelLoginPage)),
                LabelType = LabelTypes.TinyText,
                TextColor = Color.White
            };
                        
            this.layoutVersion.Children.Add(this.FrameworkVersion);

            // Starts empty; OnAppearing fills it with the default profile's alias or the tenant
            // name.
            this.ProfileName = new talrarelLabel()
            {
                Margin = 0,
                Text = "",
                LabelType = LabelTypes.SmallText,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White
            };

            this.layoutBottom.Children.Add(this.ProfileName);

            this.iconInfo = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Margin = 0,
                Padding = 0,
                IconPadding = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                Icon = IconSet.md_Info,
                IsVisible = false,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_icon_info",
                IconSize = this.entryCompanyDomain.FontSize * 2,
                IconColor = Color.White
            };
                        
            this.layoutBottom.Children.Add(this.iconInfo);
            
            // On Android, pressing Return in the domain entry explicitly dismisses the keyboard
            // through a platform service; other platforms are left alone.
            this.entryCompanyDomain.Completed += (sender, args) =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
                }
            };
                        
            // PreventDoubleClick is applied to the button here and again at the start of DoLogin
            // before the login runs.
            this.buttonLogin.Clicked += (sender, args) =>
            {
                Util.PreventDoubleClick(this.buttonLogin, 0);
                this.DoLogin();
            };

            // GetType() returns the concrete subclass because this class is abstract, so the
            // default AppVersion comes from the assembly that defines the actual page.
            if (string.IsNullOrWhiteSpace(talrarelConfigurations.AppVersion))
            {
                talrarelConfigurations.AppVersion = Util.GetAssemblyVersion(GetType());
            }
        }

        /// <summary>
        /// Overrides the Xamarin.Forms.Page.OnAppearing
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // These steps run on every appearance, including the direct call from
            // OnCaldanexOneAuthenticatorError. The page therefore re-registers itself, refreshes
            // the background binding and re-enables the button each time.
            talrarelNavigationPage.SetHasNavigationBar(this, false);
            talrarelConfigurations.LoginPage = this;
            OnPropertyChanged(nameof(this.BackgroundImage));            
                        
            this.buttonLogin.IsEnabled = true;

            try
            {
                // GetLoginProfile must complete first: it copies the default profile and the
                // stored login into talrarelSession and the entry, and everything below reads
                // those values.
                await this.GetLoginProfile();

                // The profile alias takes priority. Without a default profile, a CaldanexOne login
                // shows its tenant name and anything else shows nothing.
                if (this.dalConnectionProfile.GetDefaultProfile() != null)
                {
                    this.ProfileName.Text = this.dalConnectionProfile.GetDefaultProfile().Alias;
                }
                else
                {
                    this.ProfileName.Text = talrarelSession.IsCaldanexOneLogin ? talrarelSession.TenantName : "";
                }

                // Check for biometric setting.
                this.userSetting = dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);
                if (this.userSetting != null)
                {
                    // The value is lowercased before parsing, so "True" and "TRUE" both enable
                    // biometrics. bool.TryParse sets the flag to false when the text is not a
                    // boolean.
                    bool.TryParse(this.userSetting.SettingValue.ToLower(), out this.bIsBiometricEnabled);
                }

                this.infoLogin = this.dalLoginInfo.GetLoginInfo();

                // With biometrics off, the tokens and cookies are cleared from the stored record
                // and saved. The user, company and RememberMe fields are kept, so the domain can
                // still be prefilled. The record is then read back so infoLogin matches what was
                // saved.
                if (!this.bIsBiometricEnabled && this.infoLogin != null)
                {
                    this.infoLogin.ID_Token = "";
                    this.infoLogin.Access_Token = "";
                    this.infoLogin.Access_Token_Start_Time = null;
                    this.infoLogin.Access_Token_End_Time = null;
                    this.infoLogin.Refresh_Token = "";
                    this.infoLogin.CaldanexOneCookies = "";

                    this.dalLoginInfo.Save(this.infoLogin, true);
                    this.infoLogin = this.dalLoginInfo.GetLoginInfo();
                }

                try
                {
                    // Detection runs only when the app enables biometrics and the user has either
                    // never chosen or chosen yes. A stored "false" skips it, leaving
                    // bIsBiometricAvailable at its earlier value.
                    if (talrarelConfigurations.IsBiometricEnabled)
                    {
                        if (this.userSetting == null || (this.userSetting != null && this.bIsBiometricEnabled))
                        {
                            // Without a stored login there is nothing for a biometric prompt to
                            // unlock, so biometric login is switched off for this appearance even
                            // if the setting says yes.
                            if (this.infoLogin == null)
                            {
                                this.bIsBiometricEnabled = false;
                            }

                            this.authenticationType = await Plugin.Fingerprint.CrossFingerprint.Current.GetAuthenticationTypeAsync();
                            this.fingerprintAvailability = await Plugin.Fingerprint.CrossFingerprint.Current.GetAvailabilityAsync();

                            // Maps the plugin's type to a display name when the method is
                            // available. For example, Face on iOS gives "Face ID" and on Android
                            // "Facial Recognition", Fingerprint on iOS gives "Touch ID", and None
                            // clears both values.
                            switch (this.authenticationType)
                            {
                                case Plugin.Fingerprint.Abstractions.AuthenticationType.Fingerprint:
                                    if (this.fingerprintAvailability == Plugin.Fingerprint.Abstractions.FingerprintAvailability.Available)
                                    {
                                        this.bIsBiometricAvailable = true;
                                        this.sBiometricAuthType = Device.RuntimePlatform == Device.iOS ? "Touch ID" : "Fingerprint/Face recognition";
                                        if (Device.RuntimePlatform == Device.Android && talrarelConfigurations.bIsAndroidFacialRecognitionAvailable)
                                        {
                                            this.sBiometricAuthType = "Fingerprint/Face recognition";
                                        }
                                    }
                                    else
                                    {
                                        this.bIsBiometricAvailable = false;
                                        this.sBiometricAuthType = "";
                                    }
                                    break;
                                case Plugin.Fingerprint.Abstractions.AuthenticationType.Face:
                                    if (this.fingerprintAvailability == Plugin.Fingerprint.Abstractions.FingerprintAvailability.Available)
                                    {
                                        this.bIsBiometricAvailable = true;
                                        this.sBiometricAuthType = Device.RuntimePlatform == Device.iOS ? "Face ID" : "Facial Recognition";
                                    }
                                    break;
                                case Plugin.Fingerprint.Abstractions.AuthenticationType.None:
                                    this.bIsBiometricAvailable = false;
                                    this.sBiometricAuthType = "";
                                    break;
                            }

                            // This probe runs only when no setting is stored. The prompt is given
                            // a 500 ms cancellation token. A NotAvailable result turns both flags
                            // off, so GetWSUserProfile will not offer biometric setup later.
                            if (this.bIsBiometricEnabled && this.bIsBiometricAvailable && this.userSetting == null)
                            {
                                var request = new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration("Authentication", talrarelConfigurations.BiometricDisplayMessage);

                                var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(request, new System.Threading.CancellationTokenSource(TimeSpan.FromMilliseconds(500)).Token);

                                if (result != null && !result.Authenticated && result.Status == Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.NotAvailable)
                                {
                                    this.bIsBiometricAvailable = false;
                                    this.bIsBiometricEnabled = false;
                                }
                            }

                        }
                    }
                }
                catch { }

                // Focus goes to the domain entry only when no biometric prompt is expected and the
                // user still has to type a domain.
                if (!this.bIsBiometricEnabled && string.IsNullOrWhiteSpace(this.entryCompanyDomain.Text))
                {
                    this.entryCompanyDomain.Focus();
                }

                // LoginOption decides what happens after loading. None offers only a biometric
                // login, RememberPassword also prefills the domain, and
                // RememberPasswordAndAutoLogin prefills it and calls DoLogin straight away.
                switch (talrarelConfigurations.LoginOption)
                {
                    case LoginOptions.None:
                        this.CheckAndInitBiometric();
                        break;
                    case LoginOptions.RememberPassword:
                        if (this.infoLogin != null)
                        {
                            // Example: a record modified 10 days ago with LoginExpireInDays = 7
                            // gives 10 >= 7, so it expires, while LoginExpireInDays = 0 disables
                            // expiry. Only records with RememberMe set can expire. Breaking out
                            // here also skips the biometric prompt.
                            if (((DateTime.Now - this.infoLogin.ModifiedOn).TotalDays >= talrarelConfigurations.LoginExpireInDays) && talrarelConfigurations.LoginExpireInDays != 0 && this.infoLogin.RememberMe)
                            {
                                this.dalLoginInfo.DeleteAll();
                                this.DisplayToast("Local session expired. Please login again.", ToastType.Information, "");
                                break;
                            }
                        }

                        if (this.infoLogin != null && this.infoLogin.RememberMe)
                        {
                            // The stored company code overwrites whatever GetLoginProfile put in
                            // the entry from the default profile.
                            this.entryCompanyDomain.Text = this.infoLogin.CompanyCode;
                        }
                        this.CheckAndInitBiometric();
                        break;
                    case LoginOptions.RememberPasswordAndAutoLogin:
                        // Auto-login needs a stored record; without one the page simply waits for
                        // the user.
                        if (this.infoLogin == null)
                        {
                            break;
                        }

                        if ((((DateTime.Now - this.infoLogin.ModifiedOn).TotalDays >= talrarelConfigurations.LoginExpireInDays) && talrarelConfigurations.LoginExpireInDays != 0 && this.infoLogin.RememberMe))
                        {
                            this.dalLoginInfo.DeleteAll();
                            this.DisplayToast("Local session expired. Please login again.", ToastType.Information, "");
                            break;
                        }

                        if (this.infoLogin.RememberMe)
                        {
                            this.entryCompanyDomain.Text = this.infoLogin.CompanyCode;
                        }
                        // Starts the login without a click. With a stored access token in the
                        // session, DoLogin goes straight to fetching roles.
                        this.DoLogin();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure during appearance is logged only; the page stays on screen with
                // whatever state it had reached.
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        /// <summary>
        /// Overrides the Xamarin.Forms.OnSizeAllocated
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The page padding is reset on every size allocation.
            this.Padding = 0;

            // Both layouts are checked for null because a size can be allocated before the
            // constructor has assigned them.
            if (this.layoutTop != null && this.layoutBottom != null)
            {
                // A negative top padding pulls the login content up by the bottom bar's height.
                // For example, a 40-high bar gives Thickness(0, -40, 0, 0).
                this.layoutTop.Padding = new Thickness(0, -this.layoutBottom.Height, 0, 0);                
            }
        }

        /// <summary>
        /// The DoLogin.
        /// </summary>
        private async void DoLogin()
        {
            try
            {
                // The popup opens before validation. The finally block closes it on every exit
                // path, including the early return for an empty domain.
                this.popupView = this.ShowPopup(Util.GetProcessingLayout("Please wait..."), false, true, 90);

                Util.PreventDoubleClick(this.buttonLogin, 0);

                // An empty domain is rejected with a toast before any loading state or network
                // call begins.
                if (string.IsNullOrWhiteSpace(this.entryCompanyDomain.Text))
                {
                    this.DisplayToast("Please enter the Company Domain", ToastType.Error, "Security");
                    return;
                }

                this.ShowLoading = true;

                // Normalizes the domain in place so the stored and displayed value match what is
                // sent, for example " MyCo " becomes "myco".
                this.entryCompanyDomain.Text = this.entryCompanyDomain.Text.Trim().ToLower();

                // Without a known CaldanexOne URL, the server is asked for one. If that lookup
                // fails, the URL stays empty and the else branch below fetches roles directly.
                if (string.IsNullOrWhiteSpace(talrarelSession.CaldanexOneURL))
                {
                    await this.GetWSUserAuthenticationType();
                }

                // A URL with no access token yet means the external sign-in still has to happen.
                // The authenticator's Completed handler stores the tokens and calls DoLogin again,
                // which then takes the else branch.
                if (!string.IsNullOrWhiteSpace(talrarelSession.CaldanexOneURL) && string.IsNullOrWhiteSpace(talrarelSession.Access_Token))
                {
                    talrarelSession.IsCaldanexOneLogin = true;
                    talrarelSession.CompanyCode = this.entryCompanyDomain.Text.Trim();
                    string sCaldanexOneURL = talrarelWebUtils.GetElevateURL(this.entryCompanyDomain.Text.Trim());
                    string sAuthURL = new Uri("https://" + new Uri(talrarelSession.CaldanexOneURL).Authority).AbsoluteUri;
                    this.authenticatorCaldanexOne.Initialize(this.SchemeName, sAuthURL, sCaldanexOneURL, false, "");
                }
                else
                {
                    // Tokens already exist (or no CaldanexOne URL is in use), so the role and
                    // database selection starts.
                    await this.GetWSUserRole();
                }
            }
            catch (Exception ex)
            {
                // Errors from this flow are logged and the menu is hidden; no failure event is
                // raised from here.
                this.HideMenu();
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
            finally
            {             
                if (this.popupView != null)
                {
                    this.ClosePopup(this.popupView);
                }
            }
        }

        /// <summary>
        /// The ClearSession.
        /// </summary>
        internal static void ClearSession()
        {
            // Only the web service call log and the stored login records are deleted. Connection
            // profiles and user settings are left, so the default profile and the biometric choice
            // remain after this call.
            new talrarelWebServiceCallsDAL().DeleteAll();

            new talrarelLoginInfoDAL().DeleteAll();

            if (talrarelConfigurations.UseAssistant)
            {
                talrarelConfigurations.StopAITask();
            }

            try
            {
                // Clearing cookies goes through an optional platform service; a missing service or
                // any error there does not stop the rest of the clearing.
                DependencyService.Get<IFileSystem>()?.ClearCookies();
            }
            catch { }

            // The database connection is reset after the deletions above and before the in-memory
            // session is cleared.
            talrarelBaseDAL.ResetConnection();

            // Every identity, token and URL field of the shared session is cleared, including the
            // Elevate flag that the constructor set.
            talrarelSession.UserName = null;
            talrarelSession.UserEmail = null;
            talrarelSession.UserPassword = null;
            talrarelSession.IsLoginValid = false;
            talrarelSession.CurrentProfile = null;
            talrarelSession.IsCaldanexOneLogin = false;
            talrarelSession.IsElevateLogin = false;
            talrarelSession.CompanyCode = null;
            talrarelSession.Properties = null;            
            talrarelSession.DomainName = null;
            talrarelSession.TenantName = null;
            talrarelSession.ID_Token = null;
            talrarelSession.Access_Token = null;
            talrarelSession.Access_Token_Start_Time = null;
            talrarelSession.Access_Token_End_Time = null;
            talrarelSession.Refresh_Token = null;
            talrarelSession.IPAddress = null;
            talrarelSession.CaldanexOneURL = null;
            talrarelSession.CaldanexOneCookies = null;
        }

        /// <summary>
        /// The "new" modifier hides a member of the same name in the base type. A call made through
        /// a reference typed as the base class does not reach this method.
        /// </summary>
        public static new void ForceLogOut()
        {
            ClearSession();
        }

        /// <summary>
        /// The OnCaldanexOneAuthenticatorCompleted.
        /// </summary>
        private void OnCaldanexOneAuthenticatorCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            // A completion that is not authenticated is ignored, so neither event is raised and
            // the page stays as it is.
            if (e.IsAuthenticated)
            {
                talrarelSession.CompanyCode = this.entryCompanyDomain.Text;

                // The token values are read by fixed property names from the authenticator's
                // result.
                talrarelSession.ID_Token = e.Properties["product_idToken"];
                talrarelSession.Access_Token = e.Properties["product_accessToken"];

                try
                {
                    // The nbf and exp claims are Unix seconds converted to DateTime values. For
                    // example, exp = nbf + 3600 gives an end time one hour after the start time.
                    // If the token cannot be read, both times keep their previous session values.
                    JwtSecurityToken token = new JwtSecurityTokenHandler().ReadToken(talrarelSession.Access_Token) as JwtSecurityToken;

                    talrarelSession.Access_Token_Start_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(token.Claims.First(claim => claim.Type == "nbf").Value)).DateTime;
                    talrarelSession.Access_Token_End_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(token.Claims.First(claim => claim.Type == "exp").Value)).DateTime;
                }
                catch { }

                // The refresh token is optional; without one the previous session value is left in
                // place.
                if (e.Properties.ContainsKey("product_refreshToken"))
                {
                    talrarelSession.Refresh_Token = e.Properties["product_refreshToken"];
                }

                // Re-enters DoLogin, which now finds an access token and moves on to
                // GetWSUserRole.
                this.DoLogin();
            }
        }

        /// <summary>
        /// The OnCaldanexOneAuthenticatorError.
        /// </summary>
        private void OnCaldanexOneAuthenticatorError(object sender, AuthenticatorErrorEventArgs e)
        {
            // The error is reported first, then OnAppearing runs again to reload the profile and
            // apply LoginOption. In auto-login mode that can start DoLogin again.
            this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = e.Message });
            this.OnAppearing();
        }

        /// <summary>
        /// The GetLoginProfile.
        /// </summary>
        private async Task GetLoginProfile()
        {
            // When logins are shared, the shared store is read first so the local profile and
            // login data below reflect it.
            if (talrarelConfigurations.IsSharedElevateLogin)
            {
                await StorageService.GetSharedLoginInfo();
            }

            // The default profile seeds the session and the domain entry. A stored LoginInfo read
            // afterwards overwrites the overlapping session fields: login type flags and company
            // code.
            ConnectionProfile connectionProfile = dalConnectionProfile.GetDefaultProfile();

            if (connectionProfile != null)
            {
                talrarelSession.CurrentProfile = connectionProfile;
                talrarelSession.IsCaldanexOneLogin = connectionProfile.IsCaldanexOne;
                talrarelSession.IsElevateLogin = connectionProfile.IsElevate;
                talrarelSession.CompanyCode = connectionProfile.CompanyCode;
                this.entryCompanyDomain.Text = connectionProfile.CompanyCode;
            }

            this.infoLogin = dalLoginInfo.GetLoginInfo();
            if (this.infoLogin != null)
            {
                talrarelSession.UserName = this.infoLogin.UserName;
                talrarelSession.UserEmail = this.infoLogin.UserEmail;
                talrarelSession.UserPassword = this.infoLogin.Password;
                talrarelSession.IsCaldanexOneLogin = this.infoLogin.IsCaldanexOneLogin;
                talrarelSession.IsElevateLogin = this.infoLogin.IsElevateLogin;
                talrarelSession.CompanyCode = this.infoLogin.CompanyCode;
                talrarelSession.DomainName = this.infoLogin.DomainName;
                talrarelSession.TenantName = this.infoLogin.TenantName;
                talrarelSession.ID_Token = this.infoLogin.ID_Token;
                talrarelSession.Access_Token = this.infoLogin.Access_Token;
                talrarelSession.Access_Token_Start_Time = this.infoLogin.Access_Token_Start_Time;
                talrarelSession.Access_Token_End_Time = this.infoLogin.Access_Token_End_Time;
                talrarelSession.Refresh_Token = this.infoLogin.Refresh_Token;
                talrarelSession.CaldanexOneURL = this.infoLogin.CaldanexOneURL;
                // Cookies are kept as a string in the stored record and turned back into a cookie
                // collection for the session.
                talrarelSession.CaldanexOneCookies = this.infoLogin.CaldanexOneCookies.ToCookieCollection();
            }

            // This uses the flag as left by any earlier appearance, because OnAppearing reads the
            // biometric setting only after this method returns.
            if (!this.bIsBiometricEnabled && string.IsNullOrWhiteSpace(this.entryCompanyDomain.Text))
            {
                this.entryCompanyDomain.Focus();
            }
        }

        /// <summary>
        /// The CheckAndInitBiometric.
        /// </summary>
        private async void CheckAndInitBiometric(bool bIsAlreadyLoggedIn = false)
        {
            try
            {
                // A prompt is shown only for a CaldanexOne login with biometrics enabled and
                // available and a stored login with an email. Otherwise the method does nothing.
                if (this.bIsBiometricEnabled && this.bIsBiometricAvailable && this.infoLogin != null && !string.IsNullOrWhiteSpace(this.infoLogin.UserEmail) && talrarelSession.IsCaldanexOneLogin)
                {
                    if (!bIsAlreadyLoggedIn)
                    {
                        // On the startup path the prompt is shown only after an 800 ms wait; after
                        // a completed login it is shown at once.
                        await Task.Delay(800);
                    }

                    this.ShowLoading = false;

                    // After a login the prompt also explains how to change the setting later, if a
                    // setup location is configured. On the startup path it is a short "Log in
                    // using ..." line.
                    if (bIsAlreadyLoggedIn)
                    {
                        talrarelConfigurations.BiometricDisplayMessage = "Use " + this.sBiometricAuthType + " for faster and easier access to your app." + (string.IsNullOrWhiteSpace(talrarelConfigurations.BiometricSetupLocation) ? "" : " You can change this setting anytime from " + talrarelConfigurations.BiometricSetupLocation + ".");
                    }
                    else
                    {
                        talrarelConfigurations.BiometricDisplayMessage = "Log in using " + this.sBiometricAuthType + ".";
                    }

                    // AllowAlternativeAuthentication lets the platform offer its device passcode
                    // as a fallback in the prompt.
                    var request = new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration("Authentication", talrarelConfigurations.BiometricDisplayMessage)
                    {
                        AllowAlternativeAuthentication = true
                    };

                    var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(request);
                    // A passed prompt counts only if a user name is stored. The "true" choice is
                    // then saved, and either success is raised (after a login) or DoLogin runs
                    // with the stored tokens (at startup).
                    if (result.Authenticated)
                    {
                        this.bIsBiometricAuthenticated = true;

                        if (this.infoLogin != null && !string.IsNullOrWhiteSpace(this.infoLogin.UserName))
                        {
                            this.ShowLoading = true;

                            this.dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "true");

                            if (bIsAlreadyLoggedIn)
                            {
                                this.OnAuthenticationSuccess.Invoke(this, new EventArgs());
                            }
                            else
                            {
                                this.DoLogin();
                            }
                        }
                    }
                    else
                    {
                        this.bIsBiometricAuthenticated = false;

                        // Errors other than a cancellation show a warning toast. NotAvailable also
                        // turns biometrics off for the rest of this page's life, and an empty
                        // error message is replaced with "Biometrics unavailable".
                        if (result.Status != Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.Canceled && result.ErrorMessage.ToLower() != "cancel")
                        {
                            if (result.Status == Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.NotAvailable)
                            {
                                this.bIsBiometricAvailable = false;
                                this.bIsBiometricEnabled = false;
                            }

                            if (string.IsNullOrEmpty(result.ErrorMessage))
                            {
                                result.ErrorMessage = "Biometrics unavailable";
                            }

                            this.DisplayToast(result.ErrorMessage, ToastType.Warning, "");
                        }
                        else if ((result.Status == Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.Failed && result.ErrorMessage.ToLower() == "cancel") && bIsAlreadyLoggedIn)
                        {
                            this.dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                            this.dalLoginInfo.DeleteAll();
                            this.OnAuthenticationSuccess.Invoke(this, new EventArgs());
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The GetWSUserAuthenticationType.
        /// </summary>
        private async Task GetWSUserAuthenticationType()
        {
            try
            {
                // The URL is cleared before the request, so it remains empty if the domain is
                // empty or the request fails. DoLogin relies on that to choose its next step.
                talrarelSession.CaldanexOneURL = string.Empty;

                if (string.IsNullOrWhiteSpace(this.entryCompanyDomain.Text))
                {
                    return;
                }

                this.ShowLoading = true;

                // GET to the domain's common/GetAuthenticationType endpoint. The cidtype parameter
                // is "m2" when the configuration has a short refresh-token lifespan and "m1"
                // otherwise.
                talrarelWebResponse<AuthenticationType> webResponse = await new talrarelElevateWebService<AuthenticationType>
                {
                    DoGet = true,
                    Url = talrarelWebUtils.GetElevateURL(this.entryCompanyDomain.Text, true, "common/GetAuthenticationType")
                }.SendWebRequestAsync(new Dictionary<string, string>() { { "cidtype", talrarelConfigurations.HasShortRefreshTokenLifespan ? "m2" : "m1" } });

                if (webResponse.IsSuccess)
                {
                    // The returned URL is trimmed before it is stored and parsed.
                    talrarelSession.CaldanexOneURL = webResponse.Response.yardioneurl.Trim();

                    Uri yardioneurl = new Uri(talrarelSession.CaldanexOneURL);
                    if (yardioneurl != null)
                    {
                        string tenantName, domainName;

                        string hostName = yardioneurl.Host;

                        // The first host label is the tenant and the remainder is the domain. For
                        // example, host "t1.host.example" gives tenant "t1" and domain
                        // "host.example", while a host without a dot gives empty values for both.
                        if (hostName.Contains("."))
                        {
                            tenantName = hostName.Substring(0, hostName.IndexOf("."));
                            domainName = hostName.Replace(tenantName + ".", "");
                        }
                        else
                        {
                            tenantName = string.Empty;
                            domainName = string.Empty;
                        }

                        talrarelSession.IsCaldanexOneLogin = true;
                        talrarelSession.TenantName = tenantName;
                        talrarelSession.DomainName = domainName;
                    }
                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
            finally
            {
                // The loading state ends here even when DoLogin goes on to start the
                // authenticator.
                this.ShowLoading = false;
            }
        }

        /// <summary>
        /// Override point called with the server's role list before any role is chosen. The default
        /// returns it unchanged; returning null or an empty list makes GetWSUserRole report "No
        /// roles found.".
        /// </summary>
        public virtual Task<List<UserRole>> OnFetchingUserRoles(List<UserRole> userRoles)
        {
            // Get override to filter the user roles if needed

            return Task.FromResult(userRoles);
        }


        /// <summary>
        /// Override point called with the databases of the chosen role before any database is
        /// chosen. The default returns them unchanged; returning null or an empty list makes
        /// GetWSUserProfile report "No database found.".
        /// </summary>
        public virtual Task<List<VoyagerDatabase>> OnFetchingUserDatabases(List<VoyagerDatabase> userDatabases)
        {
            // Get override to filter the user databases if needed

            return Task.FromResult(userDatabases);
        }

        /// <summary>
        /// The GetWSUserRole.
        /// </summary>
        private async Task GetWSUserRole()
        {
            ConnectionProfile connectionProfile = new ConnectionProfile();
            talrarelCaldanexOneService caldanexOneService = new talrarelCaldanexOneService();
            string userSelectedRole = "";

            try
            {
                // An empty domain is reported as a failure event rather than a toast, because this
                // method is also reached from the authenticator's callback path.
                if (string.IsNullOrWhiteSpace(this.entryCompanyDomain.Text))
                {
                    this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "Invalid Company Domain." });
                    return;
                }

                this.ShowLoading = true;

                // GET to the domain's roles endpoint with no extra parameters.
                var webResponse = await new talrarelElevateWebService<List<UserRole>>
                {
                    DoGet = true,
                    Url = talrarelWebUtils.GetElevateURL(this.entryCompanyDomain.Text, true, "roles")
                }.SendWebRequestAsync(new Dictionary<string, string>() { });

            
                if (webResponse.IsSuccess)
                {
                    List<UserRole> userRoles = await OnFetchingUserRoles(webResponse.Response); // Passing the user roles to get overridden to filter roles for TALRAREL App Builder's purpose if needed
                    if (userRoles != null && userRoles.Count > 0)
                    {
                        // A role marked as selected wins outright. The first one is used, trimmed
                        // and lowercased, for example " Admin " becomes "admin".
                        List<UserRole> selectedRoles = userRoles.Where(UR => UR.IsSelected).ToList();
                        if (selectedRoles != null && selectedRoles.Count > 0)
                        {
                            userSelectedRole = selectedRoles.FirstOrDefault().RoleName.Trim().ToLower();

                            await this.GetWSUserProfile(userSelectedRole);
                        }
                        else
                        {
                            // With no role selected, excluded roles are dropped. A single
                            // remaining role is used without asking the user.
                            List<UserRole> includedRoles = userRoles.Where(UR => !UR.IsExcluded).ToList();
                            if (includedRoles != null && includedRoles.Count > 0)
                            {
                                if (includedRoles.Count == 1)
                                {
                                    userSelectedRole = includedRoles.FirstOrDefault().RoleName.Trim().ToLower();

                                    await this.GetWSUserProfile(userSelectedRole);
                                }
                                else
                                {
                                    connectionProfile = dalConnectionProfile.GetDefaultProfile();

                                    // The role names are sorted for the action sheet. For example,
                                    // included roles "Viewer" and "Admin" are listed as "Admin",
                                    // "Viewer".
                                    string[] rolesProfiles = includedRoles.OrderBy(UR => UR.RoleName).Select(UR => UR.RoleName).ToArray();
                                    // The user is asked when AlwaysAllowRoleSelection is set, when
                                    // there is no default profile, or when the profile's stored
                                    // role is not one of the included names; the match is exact
                                    // and case-sensitive. Otherwise the stored role is reused
                                    // without a prompt.
                                    if (this.AlwaysAllowRoleSelection || (!this.AlwaysAllowRoleSelection && (connectionProfile == null || (connectionProfile != null && includedRoles.Where(VD => VD.RoleName == connectionProfile.RoleName).Count() == 0))))
                                    {
                                        // The sheet has no cancel button. If it returns no choice,
                                        // GetWSUserProfile reports "Invalid role.".
                                        userSelectedRole = await this.DisplayActionSheet("Role Selection:", cancel: null, destruction: null, buttons: rolesProfiles);

                                        await this.GetWSUserProfile(userSelectedRole);
                                    }
                                    else if (connectionProfile != null && !string.IsNullOrWhiteSpace(connectionProfile.RoleName))
                                    {
                                        await this.GetWSUserProfile(connectionProfile.RoleName);
                                    }
                                }
                            }
                            else
                            {
                                this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "No roles found." });
                            }
                        }


                    }
                    else
                    {
                        this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "No roles found." });
                    }
                }
                else
                {
                    // A failed roles request is reported with the domain named in the message.
                    this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "Unable to connect to '" + this.entryCompanyDomain.Text + "' Domain." });
                }

                if (this.popupView != null)
                {
                    this.ClosePopup(this.popupView);
                }
            }
            catch (Exception ex)
            {
                // Unlike DoLogin, this method logs the exception and also raises a failure event
                // carrying the exception's message.
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
                this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = ex.Message });
            }
            finally
            {
                this.ShowLoading = false;
            }
        }

        /// <summary>
        /// The GetWSUserProfile.
        /// </summary>
        private async Task GetWSUserProfile(string elevateRole)
        {
            ConnectionProfile connectionProfile = new ConnectionProfile();
            talrarelCaldanexOneService caldanexOneService = new talrarelCaldanexOneService();

            try
            {
                // A blank role, for example from a dismissed role sheet, stops here with a failure
                // event.
                if (string.IsNullOrWhiteSpace(elevateRole))
                {
                    this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "Invalid role." });
                    return;
                }

                this.ShowLoading = true;

                // GET to the domain's userprofile endpoint. The role is not sent, so the role
                // filtering happens locally below.
                var webResponse = await new talrarelElevateWebService<UserProfile>
                {
                    DoGet = true,
                    Url = talrarelWebUtils.GetElevateURL(this.entryCompanyDomain.Text, true, "userprofile")
                }.SendWebRequestAsync(new Dictionary<string, string>() { });

                if (webResponse.IsSuccess)
                {
                    UserProfile userProfile = webResponse.Response;
                    // The response must list at least one database. The databases actually
                    // offered, however, are those of the roles matching the chosen name.
                    if (userProfile != null && userProfile.VoyagerDatabases != null && userProfile.VoyagerDatabases.Count > 0)
                    {
                        // Role names are compared after trimming and lowercasing both sides, so
                        // "admin" matches a profile role named "Admin ".
                        List<Role> selectedroleResult = userProfile.Roles.Where(VD => VD.Name.Trim().ToLower() == elevateRole.Trim().ToLower()).ToList();

                        List<VoyagerDatabase> voyagerDatabases = new List<VoyagerDatabase>();

                        // Add the databases of the selected role to the new list.

                        if (selectedroleResult != null && selectedroleResult.Count > 0)
                        {
                            foreach (Role userSelectedRole in selectedroleResult)
                            {
                                foreach (VoyagerDatabase database in userSelectedRole.Databases)
                                {
                                    // Null entries are skipped, and a database already in the list
                                    // is not added again when two matching roles share it.
                                    if (database != null && !voyagerDatabases.Contains(database))
                                    {
                                        voyagerDatabases.Add(database);
                                    }
                                }
                            }
                        }



                        voyagerDatabases = await OnFetchingUserDatabases(voyagerDatabases); // Passing the user databases to get overridden to filter databases for TALRAREL App Builder's purpose if needed

                        if (voyagerDatabases != null && voyagerDatabases.Count > 0)
                        {
                            List<VoyagerDatabase> selectedDatabases = voyagerDatabases.Where(UR => UR.IsSelected).ToList();
                            // A database marked as selected is used directly. All stored profiles
                            // are deleted and one default profile is saved for the first selected
                            // database.
                            if (selectedDatabases != null && selectedDatabases.Count > 0)
                            {
                                this.dalConnectionProfile.DeleteAllProfiles();

                                // "IsDefault" applies to the CURRENT profile - multiple profiles are ok if one is set as the active default for the next login.
                                string databaseProfile = selectedDatabases[0].Name;
                                connectionProfile = new ConnectionProfile()
                                {
                                    CompanyCode = this.entryCompanyDomain.Text,
                                    Alias = databaseProfile,
                                    DatabaseName = databaseProfile,
                                    RoleName = elevateRole,                                                                        
                                    CredentialName = databaseProfile,
                                    WebShare = talrarelWebUtils.GetElevateURL(this.entryCompanyDomain.Text, false, ""),
                                    IsDefault = true,
                                    IsCaldanexOne = talrarelSession.IsCaldanexOneLogin,
                                    IsElevate = talrarelSession.IsElevateLogin,
                                    DomainName = talrarelSession.DomainName,
                                    TenantName = talrarelSession.TenantName
                                };
                                this.dalConnectionProfile.Save(connectionProfile, true);
                            }
                            else
                            {
                                List<VoyagerDatabase> includedDatabases = voyagerDatabases.Where(UR => !UR.IsExcluded).ToList();
                                if (includedDatabases != null && includedDatabases.Count > 0)
                                {
                                    // When the full list holds exactly one database, it becomes
                                    // the new default profile without asking the user.
                                    if (voyagerDatabases.Count == 1)
                                    {
                                        this.dalConnectionProfile.DeleteAllProfiles();

                                        // "IsDefault" applies to the CURRENT profile - multiple profiles are ok if one is set as the active default for the next login.
                                        string databaseProfile = voyagerDatabases[0].Name;
                                        connectionProfile = new ConnectionProfile()
                                        {
                                            CompanyCode = this.entryCompanyDomain.Text,
                                            Alias = databaseProfile,
                                            DatabaseName = databaseProfile,
                                            RoleName = elevateRole,
                                            CredentialName = databaseProfile,
                                            WebShare = talrarelWebUtils.GetElevateURL(this.entryCompanyDomain.Text, false, ""),
                                            IsDefault = true,
                                            IsCaldanexOne = talrarelSession.IsCaldanexOneLogin,
                                            IsElevate = talrarelSession.IsElevateLogin,
                                            DomainName = talrarelSession.DomainName,
                                            TenantName = talrarelSession.TenantName
                                        };
                                        this.dalConnectionProfile.Save(connectionProfile, true);
                                    }
                                    else
                                    {
                                        connectionProfile = dalConnectionProfile.GetDefaultProfile();

                                        string[] databaseNames = includedDatabases.OrderBy(UR => UR.Name).Select(UR => UR.Name).ToArray();
                                        // For example, with included databases "Sales" and "Ops",
                                        // a default profile on "Ops" and
                                        // AlwaysAllowDatabaseSelection false, no sheet is shown
                                        // and the existing profile is kept as is. A profile on
                                        // "Hr" instead leads to a sheet listing "Ops" and "Sales".
                                        if (this.AlwaysAllowDatabaseSelection || (!this.AlwaysAllowDatabaseSelection && (connectionProfile == null || (connectionProfile != null && includedDatabases.Where(VD => VD.Name == connectionProfile.DatabaseName).Count() == 0))))
                                        {
                                            string databaseName = await this.DisplayActionSheet("Database Selection:", cancel: null, destruction: null, buttons: databaseNames);
                                            // Dismissing the sheet ends the login quietly: no
                                            // profile or login is saved and no event is raised.
                                            // DoLogin's finally block still closes the popup.
                                            if (string.IsNullOrWhiteSpace(databaseName))
                                            {
                                                return;
                                            }

                                            this.dalConnectionProfile.DeleteAllProfiles();
                                            // "IsDefault" applies to the CURRENT profile - multiple profiles are ok if one is set as the active default for the next login.                                                                                
                                            connectionProfile = new ConnectionProfile()
                                            {
                                                CompanyCode = this.entryCompanyDomain.Text,
                                                Alias = databaseName,
                                                DatabaseName = databaseName,
                                                RoleName = elevateRole,
                                                CredentialName = databaseName,
                                                WebShare = talrarelWebUtils.GetElevateURL(this.entryCompanyDomain.Text, false, ""),
                                                IsDefault = true,
                                                IsCaldanexOne = talrarelSession.IsCaldanexOneLogin,
                                                IsElevate = talrarelSession.IsElevateLogin,
                                                DomainName = talrarelSession.DomainName,
                                                TenantName = talrarelSession.TenantName
                                            };
                                            this.dalConnectionProfile.Save(connectionProfile, true);
                                        }
                                    }
                                }
                                else
                                {
                                    this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "No database found." });
                                }
                            }
                        }
                        else
                        {
                            this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "No database found." });
                            return;
                        }

                        // Add/Update database entry.
                        string tokenProperty = string.Empty;

                        try
                        {
                            // The user name comes from the ID token's yName claim. A missing or
                            // unreadable token leaves the name empty instead of failing the login.
                            JwtSecurityToken token = new JwtSecurityTokenHandler().ReadToken(talrarelSession.ID_Token) as JwtSecurityToken;
                            tokenProperty = token.Claims.First(claim => claim.Type == "yName").Value;
                        }
                        catch { }

                        // Get the user
                        this.infoLogin = this.dalLoginInfo.GetLoginInfoByUser(tokenProperty);

                        // Make sure the old login credential data is cleared from database
                        if (this.infoLogin == null)
                        {
                            // No stored record exists for this user, so all stored records are
                            // deleted and a new one is started. A record that does exist keeps any
                            // other stored records.
                            this.infoLogin = new LoginInfo();
                            this.dalLoginInfo.DeleteAll();
                        }

                        this.infoLogin.UserName = tokenProperty;
                        this.infoLogin.UserEmail = tokenProperty;
                        this.infoLogin.Password = "";
                        // RememberMe is always set here, which makes the record subject to the
                        // expiry check and lets the domain be prefilled on the next start.
                        this.infoLogin.RememberMe = true;
                        this.infoLogin.IsCaldanexOneLogin = talrarelSession.IsCaldanexOneLogin;
                        this.infoLogin.IsElevateLogin = talrarelSession.IsElevateLogin;
                        this.infoLogin.CompanyCode = this.entryCompanyDomain.Text;
                        this.infoLogin.DomainName = talrarelSession.DomainName;
                        this.infoLogin.TenantName = talrarelSession.TenantName;

                        // The tokens, URL and cookies are copied into the record only for
                        // CaldanexOne logins. Other logins save the record without updating them.
                        if (talrarelSession.IsCaldanexOneLogin)
                        {
                            this.infoLogin.ID_Token = talrarelSession.ID_Token;
                            this.infoLogin.Access_Token = talrarelSession.Access_Token;
                            this.infoLogin.Access_Token_Start_Time = talrarelSession.Access_Token_Start_Time;
                            this.infoLogin.Access_Token_End_Time = talrarelSession.Access_Token_End_Time;
                            this.infoLogin.Refresh_Token = talrarelSession.Refresh_Token;
                            this.infoLogin.CaldanexOneURL = talrarelSession.CaldanexOneURL;
                            this.infoLogin.CaldanexOneCookies = talrarelSession.CaldanexOneCookies.ToCookieString();
                        }

                        // ModifiedOn is the timestamp that the expiry check in OnAppearing
                        // measures from, and the server timestamp is set to the same value.
                        this.infoLogin.ModifiedOn = DateTime.Now;
                        this.infoLogin.ServerTimeStamp = this.infoLogin.ModifiedOn;

                        // The session below is filled from the saved record rather than from the
                        // web response, so the session and the stored login agree.
                        this.dalLoginInfo.Save(this.infoLogin, true);

                        // Cache the login information for current session.
                        talrarelSession.UserName = this.infoLogin.UserName;
                        talrarelSession.UserEmail = this.infoLogin.UserEmail;
                        talrarelSession.UserPassword = this.infoLogin.Password;
                        // The login counts as valid from here. CurrentProfile is either the newly
                        // saved profile or the existing default that was kept.
                        talrarelSession.IsLoginValid = true;
                        talrarelSession.CurrentProfile = connectionProfile;
                        talrarelSession.IsCaldanexOneLogin = this.infoLogin.IsCaldanexOneLogin;
                        talrarelSession.IsElevateLogin = this.infoLogin.IsElevateLogin;
                        talrarelSession.CompanyCode = this.infoLogin.CompanyCode;
                        talrarelSession.DomainName = this.infoLogin.DomainName;
                        talrarelSession.TenantName = this.infoLogin.TenantName;
                        talrarelSession.ID_Token = this.infoLogin.ID_Token;
                        talrarelSession.Access_Token = this.infoLogin.Access_Token;
                        talrarelSession.Access_Token_Start_Time = this.infoLogin.Access_Token_Start_Time;
                        talrarelSession.Access_Token_End_Time = this.infoLogin.Access_Token_End_Time;
                        talrarelSession.Refresh_Token = this.infoLogin.Refresh_Token;
                        talrarelSession.CaldanexOneURL = this.infoLogin.CaldanexOneURL;
                        talrarelSession.CaldanexOneCookies = this.infoLogin.CaldanexOneCookies.ToCookieCollection();

                        try
                        {
                            // The session cookies for the CaldanexOne URL are passed to the
                            // platform service. Errors there are ignored so they cannot undo the
                            // completed login.
                            DependencyService.Get<IFileSystem>()?.SetCookies(talrarelSession.CaldanexOneURL, talrarelSession.CaldanexOneCookies, false);
                        }
                        catch { }

                        // The steps below run only when a success handler is attached. Without
                        // one, the login is stored but no completion is reported.
                        if (this.OnAuthenticationSuccess != null)
                        {
                            this.HideMenu();

                            // The shared copy is written before the host is told about success.
                            if (talrarelConfigurations.IsSharedElevateLogin)
                            {
                                await StorageService.SaveSharedLoginInfo();
                            }

                            this.userSetting = this.dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);
                            // Biometric setup is offered only when the app enables it, the device
                            // reported it available, and no choice has been stored yet.
                            if (talrarelConfigurations.IsBiometricEnabled && this.bIsBiometricAvailable && (this.userSetting == null))
                            {
                                string message = "Would you like to setup " + this.sBiometricAuthType + " for login?";

                                // "Yes" re-enables the flag and runs the prompt in post-login
                                // mode, which raises success itself. "No" stores "false", deletes
                                // the stored login and raises success, so nothing is kept for the
                                // next start.
                                this.DisplayActionAlert(message: message, alertType: ActionAlertTypes.Question, positiveButtonCaption: "Yes", actionOnPositiveButton: () =>
                                {
                                    this.bIsBiometricEnabled = talrarelConfigurations.IsBiometricEnabled;
                                    this.CheckAndInitBiometric(true);
                                }, negativeButtonCaption: "No", actionOnNegativeButton: () =>
                                {
                                    this.dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                                    this.dalLoginInfo.DeleteAll();
                                    this.OnAuthenticationSuccess.Invoke(this, new EventArgs());
                                }, isModal: false);
                            }
                            else
                            {
                                // Storing "false" when nothing was stored means the setup question
                                // above is not asked again unless the setting is removed.
                                if (this.userSetting == null)
                                {
                                    this.dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                                }

                                this.userSetting = this.dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);

                                // A stored "true" with no prompt passed yet, such as after a
                                // manual login, asks once before reporting success. A login
                                // started from a passed prompt goes straight to success.
                                if ((this.userSetting.SettingValue == "true") && !this.bIsBiometricAuthenticated && this.bIsBiometricAvailable)
                                {
                                    this.bIsBiometricEnabled = talrarelConfigurations.IsBiometricEnabled;
                                    this.CheckAndInitBiometric(true);
                                }
                                else
                                {
                                    this.OnAuthenticationSuccess.Invoke(this, new EventArgs());
                                }
                            }
                        }
                    }
                    else
                    {
                        this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "No database found." });
                    }
                }
                else
                {
                    // Only the user's identity is reset. The stored LoginInfo and connection
                    // profiles are left untouched.
                    talrarelSession.UserName = null;
                    talrarelSession.UserEmail = null;
                    talrarelSession.UserPassword = null;
                    talrarelSession.IsLoginValid = false;
                    talrarelSession.CurrentProfile = null;
                    talrarelSession.IPAddress = null;

                    // Emptying CaldanexOneURL and the tokens makes the next DoLogin look up the
                    // authentication type again and restart the authenticator, instead of reusing
                    // the same tokens.
                    if (talrarelSession.IsCaldanexOneLogin)
                    {
                        // "Clean the session" - this allows it to auth again if the user enters their password incorrectly (or credentials have expired).
                        talrarelSession.Properties = null;
                        talrarelSession.IsCaldanexOneLogin = false;
                        talrarelSession.IsElevateLogin = true;
                        talrarelSession.DomainName = null;
                        talrarelSession.TenantName = null;
                        talrarelSession.ID_Token = null;
                        talrarelSession.Access_Token = null;
                        talrarelSession.Access_Token_Start_Time = null;
                        talrarelSession.Access_Token_End_Time = null;
                        talrarelSession.Refresh_Token = null;
                        talrarelSession.CaldanexOneURL = string.Empty;
                        talrarelSession.CaldanexOneCookies = null;
                    }

                    this.ShowLoading = false;

                    Util.PreventDoubleClick(this.buttonLogin, 0);
                    // The server's own error message is passed to the failure handler.
                    this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = webResponse.ErrorMessage });
                }

                if (this.popupView != null)
                {
                    this.ClosePopup(this.popupView);
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are only logged; unlike GetWSUserRole, no failure event is
                // raised.
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
            finally
            {
                this.ShowLoading = false;
            }
        }

        #region Public Properties

        /// <summary>
        /// The LoadingText.
        /// </summary>
        public string LoadingText
        {
            get { return this.labelLoading.Text; }
            set { this.labelLoading.Text = value; }
        }

        /// <summary>
        /// The ShowLoading.
        /// </summary>
        public bool ShowLoading
        {
            get => this.layoutLoading.IsVisible;
            set
            {
                // The current caption is remembered before it is blanked. If the button already
                // shows no text (loading was set twice), the caption saved earlier is kept.
                this.sButtonLoginText = string.IsNullOrEmpty(this.buttonLogin.Text) ? this.sButtonLoginText : this.buttonLogin.Text;

                // For example, with caption "Next", true saves "Next" and blanks the button, and
                // false restores "Next". If no caption was ever seen, "Login" is used.
                this.buttonLogin.Text = value ? "" : string.IsNullOrEmpty(this.sButtonLoginText) ? "Login" : this.sButtonLoginText;
                this.buttonLogin.IsEnabled = !value;

                this.iconInfo.IsEnabled = !value;

                this.layoutLoading.IsVisible = value;
            }
        }

        /// <summary>
        /// The Version.
        /// </summary>
        public talrarelLabel Version { get; }

        /// <summary>
        /// The FrameworkVersion.
        /// </summary>
        public talrarelLabel FrameworkVersion { get; }

        /// <summary>
        /// The ProfileName.
        /// </summary>
        public talrarelLabel ProfileName { get; }

        /// <summary>
        /// The Information.
        /// </summary>
        public View Information
        {
            get => this.pageInfo.Content;
            set
            {
                // A non-null view shows the info icon and attaches a tap handler that animates the
                // icon and pushes the info page. Assigning null replaces the content but leaves
                // the icon's visibility unchanged.
                this.pageInfo.Content = value;
                if (value != null)
                {
                    this.iconInfo.IsVisible = true;
                    this.iconInfo.IconClicked += async (io, ie) =>
                    {
                        await talrarelAnimations.TapAnimations(this.iconInfo);
                        await Navigation.PushAsync(this.pageInfo);
                    };
                }
            }
        }

        /// <summary>
        /// The ShowInfo.
        /// </summary>
        public bool ShowInfo
        {
            get => this.iconInfo.IsVisible;
            set => this.iconInfo.IsVisible = value;
        }

        /// <summary>
        /// The AlwaysAllowRoleSelection always shows the role selection when more than one role is available.
        /// </summary>
        public bool AlwaysAllowRoleSelection { get; set; }

        /// <summary>
        /// The AlwaysAllowDatabaseSelection always shows the database selection when more than one database is available.
        /// </summary>
        public bool AlwaysAllowDatabaseSelection { get; set; }

        public string BackgroundImageSource
        {
            // Changes applied through a binding call SetValue directly and do not run this setter,
            // so only assignments made in code update the overlay image below.
            get => (string)GetValue(BackgroundImageSourceProperty);
            set
            {
                SetValue(BackgroundImageSourceProperty, value);

                if (!string.IsNullOrEmpty(value))
                {
                    this.OverlayBackgroundImage.Source = value.Contains("http://") || value.Contains("https://") ? ImageSource.FromUri(new Uri(value)) : value;
                }
            }
        }

        public talrarelImage OverlayBackgroundImage { get; }

        /// <summary>
        /// The CompanyPlaceholder.
        /// </summary>
        public string CompanyPlaceholder { get => this.entryCompanyDomain.Placeholder; set => this.entryCompanyDomain.Placeholder = value; }

        /// <summary>
        /// Write-only: writes the entry directly. It is also the path name used by the entry's text
        /// binding set up in the constructor.
        /// </summary>
        public string Company { set => this.entryCompanyDomain.Text = value; }

        /// <summary>
        /// The CompanyTextAlignment.
        /// </summary>
        public TextAlignment CompanyTextAlignment { get => this.entryCompanyDomain.HorizontalTextAlignment; set => this.entryCompanyDomain.HorizontalTextAlignment = value; }

        /// <summary>
        /// The LoginButtonText.
        /// </summary>
        public string LoginButtonText { get => this.buttonLogin.Text; set => this.buttonLogin.Text = value; }

        /// <summary>
        /// The LoginButtonBackground.
        /// </summary>
        public Color LoginButtonBackground { set => this.buttonLogin.BackgroundColor = value; }

        /// <summary>
        /// The LoginButtonTextColor.
        /// </summary>
        public Color LoginButtonTextColor { set => this.buttonLogin.TextColor = value; }

        /// <summary>
        /// The TextColor.
        /// </summary>
        public Color TextColor { set => this.entryCompanyDomain.TextColor = value; }

        /// <summary>
        /// The IconColor.
        /// </summary>
        public Color IconColor { set => this.iconCompanyDomain.IconColor = value; }

        /// <summary>
        /// The SchemeName.
        /// </summary>
        public string SchemeName { get; set; }
        #endregion
    }
}
