/*
 * Builds an abstract login screen in code and runs the sign-in paths it offers: a typed username
 * and password posted through the "Login" web service, a token sign-in hosted in a
 * talrarelCaldanexOneViewer, and fingerprint or face checks through CrossFingerprint. OnAppearing
 * is the hub. It makes sure a connection profile exists (CreateLoginProfile), loads the stored
 * LoginInfo and the biometric setting, copies them into the static talrarelSession, and then
 * focuses the form, asks for biometrics or logs in by itself. DoLogin and DoLoginCaldanexOne call
 * the services, write the stored LoginInfo back through talrarelLoginInfoDAL, and finish by
 * raising OnAuthenticationSuccess or OnAuthenticationFailure, possibly after a biometric setup
 * question or a forced password change popup. State is shared through talrarelSession,
 * talrarelConfigurations and the page's own flag fields, so the order of these calls matters.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Subclasses supply the header, texts, colours and the handlers for the two authentication
    /// events. The instance registers itself as talrarelConfigurations.LoginPage both in the
    /// constructor and again in every OnAppearing.
    /// </summary>
    public abstract class talrarelLoginPage : talrarelBaseContentPage3
    {
        #region Bindable Properties
        /// <summary>
        /// Backing store for the background image path or URL. Its default is an empty string,
        /// which is why the constructor's first image source resolves to empty until a subclass
        /// assigns a value.
        /// </summary>
        static readonly BindableProperty BackgroundImageSourceProperty =
            BindableProperty.Create("BackgroundImageSource", typeof(string), typeof(string), "", BindingMode.TwoWay);

        public string BackgroundImageSource
        {
            get { return (string)GetValue(BackgroundImageSourceProperty); }
            set
            {
                SetValue(BackgroundImageSourceProperty, value);
                if (!string.IsNullOrEmpty(value))
                {
                    OverlayBackgroundImage.Source = value.Contains("http://") || value.Contains("https://") ?
                        ImageSource.FromUri(new Uri(value)) : (ImageSource)value;
                }
            }
        }
        #endregion

        #region Controls
        /// <summary>
        /// These two icons sit in the bottom bar. ShowLoading disables both while a request is
        /// running, and OnAppearing re-enables iconConfig.
        /// </summary>
        readonly talrarelIcon iconConfig;
        readonly talrarelIcon iconInfo;

        readonly talrarelIcon iconUserName;
        readonly talrarelIcon iconPassword;
        /// <summary>
        /// Stays hidden until OnAppearing finds biometrics both enabled and available. Tapping it
        /// calls CheckAndInitBiometric.
        /// </summary>
        readonly talrarelIcon iconBiometric;

        readonly talrarelEntry entryUserName;
        readonly talrarelEntry entryPassword;

        readonly talrarelBoxView boxViewUserName;
        readonly talrarelBoxView boxViewPassword;

        readonly talrarelCheckBox checkBoxRememberMe;

        readonly talrarelButton buttonLogin;
        readonly talrarelLabel labelLoading;
        readonly talrarelLabel labelRememberMe;
        readonly ActivityIndicator activityIndicator;
        /// <summary>
        /// AuthorizeCaldanexOneLogin replaces this viewer with a new instance each time it runs. It
        /// first detaches the old viewer's Completed and Error handlers, so only the current viewer
        /// reports back to this page.
        /// </summary>
        talrarelCaldanexOneViewer oneViewer;
        #endregion

        #region Layouts
        readonly Grid gridContent;
        readonly Grid gridButtonLogin;
        readonly talrarelStackLayout layoutMain;
        /// <summary>
        /// layoutTop holds two alternatives, the credential form (layoutLogin) and the viewer host
        /// (layoutCaldanexOne). InitiateCaldanexLogin shows the form and AuthorizeCaldanexOneLogin
        /// shows the viewer; only one is meant to be visible at a time.
        /// </summary>
        readonly talrarelStackLayout layoutTop;
        readonly talrarelStackLayout layoutBottom;
        readonly talrarelStackLayout layoutLogin;
        readonly talrarelStackLayout layoutCaldanexOne;
        readonly talrarelStackLayout layoutUserName;
        readonly talrarelStackLayout layoutPassword;
        readonly talrarelStackLayout layoutLoading;
        readonly talrarelStackLayout layoutRememberMe;
        readonly talrarelStackLayout layoutVersion;

        readonly ScrollView scrollViewTop;
        readonly talrarelFrame frameHeader;
        #endregion

        /// <summary>
        /// Kept so that a repeat call to ShowChangePasswordPopup can close the earlier popup first,
        /// and so the Change handler can close the popup when it is done.
        /// </summary>
        View popupViewChangePassword;
        /// <summary>
        /// The processing popup opened by OnAppearing before an automatic token login.
        /// DoLoginCaldanexOne and OnAppearing pass it to ClosePopup later; it can still be null at
        /// that point if it was never opened.
        /// </summary>
        View popupView;

        readonly talrarelInfoPage pageInfo;
        /// <summary>
        /// This is the page's BindingContext. The username and password entries bind to its
        /// Username and Password properties, and CanLogin turns the result code of its CanLogin
        /// method into an action.
        /// </summary>
        readonly talrarelLoginCredentials credentialsLogin;
        /// <summary>
        /// The single stored login record. OnAppearing loads it, a successful login replaces it,
        /// and CheckAndInitBiometric refuses to run without it and a non-blank UserName.
        /// </summary>
        LoginInfo infoLogin;
        /// <summary>
        /// The global Biometric user setting. Null means no choice has been stored yet; that is the
        /// case that triggers the setup question after a login. Otherwise the page stores the
        /// strings "true" or "false" in it.
        /// </summary>
        UserSettings userSetting;
        AuthenticationType authenticationType;
        FingerprintAvailability fingerprintAvailability = FingerprintAvailability.Unknown;
        readonly talrarelLoginInfoDAL dalLoginInfo = new talrarelLoginInfoDAL();
        readonly talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
        talrarelUserSettingsDAL dalUserSettings;
        /// <summary>
        /// The user's biometric choice. OnAppearing parses it from userSetting and forces it to
        /// false when no login record exists. It becomes talrarelConfigurations.IsBiometricEnabled
        /// when the user accepts the setup question.
        /// </summary>
        bool bIsBiometricEnabled;
        /// <summary>
        /// Set by OnAppearing from the device check. CheckAndInitBiometric clears it when the
        /// plugin reports NotAvailable.
        /// </summary>
        bool bIsBiometricAvailable;
        /// <summary>
        /// Set by CheckAndInitBiometric on a successful scan. The post-login code reads it to avoid
        /// asking for a second scan in the same run.
        /// </summary>
        bool bIsBiometricAuthenticated = false;
        /// <summary>
        /// Readable label for the available method, inserted into the prompt texts. It is empty
        /// when no method is available.
        /// </summary>
        string sBiometricAuthType = string.Empty;
        /// <summary>
        /// Set from the Login response text. When it is true, the stored login is deleted and the
        /// change-password popup replaces the success event.
        /// </summary>
        bool bForcePasswordChange = false;
        string sForcePasswordChangeMessage = string.Empty;
        string sButtonLoginText = ""; //this variable is used to remeber the current value or Login button
        /// <summary>
        /// Written as the out target of ValidateCaldanexOneURLOrSubdomain and read by
        /// CreateLoginProfile right after, to split the host into tenant and domain names.
        /// </summary>
        Uri uriCaldanexOne;

        /// <summary>
        /// Subclasses subscribe to these. Success is raised only after any biometric or
        /// password-change step; failure carries the server or viewer error text.
        /// </summary>
        public event EventHandler OnAuthenticationSuccess;
        public event EventHandler<AuthEventArgs> OnAuthenticationFailure;

        /// <summary>
        /// Write-only: the given view becomes the content of the transparent frame at the top of
        /// the credential form.
        /// </summary>
        public View LoginHeader
        {
            set
            {
                frameHeader.Content = value;
            }
        }

        public string LoadingText
        {
            get { return labelLoading.Text; }
            set { labelLoading.Text = value; }
        }

        /// <summary>
        /// The text of the login button is hidden rather than overwritten while loading. For
        /// example, with the button showing "Sign In", setting true saves "Sign In" and blanks the
        /// button. Setting false then sees the blank text, keeps the saved value and restores "Sign
        /// In". If no text was ever saved, "Login" is used.
        /// </summary>
        public bool ShowLoading
        {
            get { return layoutLoading.IsVisible; }
            set
            {
                sButtonLoginText = string.IsNullOrEmpty(buttonLogin.Text) ? sButtonLoginText : buttonLogin.Text;
                buttonLogin.Text = value ? "" : string.IsNullOrEmpty(sButtonLoginText) ? "Login" : sButtonLoginText;
                buttonLogin.IsEnabled = !value;
                iconConfig.IsEnabled = !value;
                iconInfo.IsEnabled = !value;
                layoutLoading.IsVisible = value;
            }
        }

        public talrarelLabel Version { get; }
        public talrarelLabel FrameworkVersion { get; }
        public talrarelLabel ProfileName { get; }

        /// <summary>
        /// A non-null view shows the info icon and attaches a click handler that plays the tap
        /// animation and then pushes pageInfo. Assigning null clears the content but leaves the
        /// icon's visibility and handlers as they were.
        /// </summary>
        public View Information
        {
            get { return pageInfo.Content; }
            set
            {
                pageInfo.Content = value;
                if (value != null)
                {
                    iconInfo.IsVisible = true;
                    iconInfo.IconClicked += async (object io, EventArgs ie) =>
                    {
                        await talrarelAnimations.TapAnimations(iconInfo, 100);
                        await Navigation.PushAsync(pageInfo);
                    };
                }
            }
        }

        public bool ShowSettings
        {
            get { return iconConfig.IsVisible; }
            set { iconConfig.IsVisible = value; }
        }

        #region Back Image
        public talrarelImage OverlayBackgroundImage { get; }
        #endregion

        #region Inputs
        public string UsernamePlaceholder { get { return entryUserName.Placeholder; } set { entryUserName.Placeholder = value; } }
        public string PasswordPlaceholder { get { return entryPassword.Placeholder; } set { entryPassword.Placeholder = value; } }
        /// <summary>
        /// Write-only setters that fill the entries. The entries are bound to credentialsLogin,
        /// which is what CanLogin checks.
        /// </summary>
        public string Username { set { entryUserName.Text = value; } }
        public string Password { set { entryPassword.Text = value; } }
        public TextAlignment UsernameTextAlignment { get { return entryUserName.HorizontalTextAlignment; } set { entryUserName.HorizontalTextAlignment = value; } }
        public TextAlignment PasswordTextAlignment { get { return entryPassword.HorizontalTextAlignment; } set { entryPassword.HorizontalTextAlignment = value; } }
        #endregion

        #region Login Button
        public string LoginButtonText { get { return buttonLogin.Text; } set { buttonLogin.Text = value; } }
        public Xamarin.Forms.Color LoginButtonBackground { set { buttonLogin.BackgroundColor = value; } }
        public Xamarin.Forms.Color LoginButtonTextColor { set { buttonLogin.TextColor = value; } }
        #endregion

        #region Colors
        /// <summary>
        /// Affects the two entries and the Remember Me label only. The bottom-bar labels are set to
        /// white in the constructor.
        /// </summary>
        public Xamarin.Forms.Color TextColor
        {
            set
            {
                entryUserName.TextColor = value;
                entryPassword.TextColor = value;
                labelRememberMe.TextColor = value;
            }
        }

        /// <summary>
        /// Applies to the three input icons and to both checkbox states. The bottom-bar icons keep
        /// the white colour set in the constructor.
        /// </summary>
        public Xamarin.Forms.Color IconColor
        {
            set
            {
                iconUserName.IconColor = value;
                iconPassword.IconColor = value;
                iconBiometric.IconColor = value;
                checkBoxRememberMe.ColorChecked = value;
                checkBoxRememberMe.ColorUnchecked = value;
            }
        }
        #endregion

        /// <summary>
        /// Builds the whole view tree in code and wires its events. Nothing is read from storage
        /// here; that happens in OnAppearing. InitializeApp runs before any other configuration
        /// value is used.
        /// </summary>
        public talrarelLoginPage(string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            this.PageTitle.IsVisible = false;
            this.PageIcon.IsVisible = false;

            talrarelConfigurations.InitializeApp();

            talrarelConfigurations.LoginPage = this;
            this.Title = "Login";
            credentialsLogin = new talrarelLoginCredentials();
            pageInfo = new talrarelInfoPage();

            // Must be set before the SetBinding calls below, so that the "Username" and "Password"
            // paths resolve against credentialsLogin.
            this.BindingContext = credentialsLogin;

            #region Content
            // A one-cell grid, so the background image and the main layout stack in the same cell.
            // The view added later is drawn on top.
            this.gridContent = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star}
                }
            };

            this.SetContent(gridContent);

            #region Background Image
            // At this point BackgroundImageSource still holds its empty default, so the source
            // starts empty; a later assignment to the property loads the image.
            this.OverlayBackgroundImage = new talrarelImage
            {
                Aspect = Aspect.Fill,
                Source = string.IsNullOrEmpty(BackgroundImageSource) ? "" : BackgroundImageSource.Contains("http://") || BackgroundImageSource.Contains("https://") ?
                    ImageSource.FromUri(new Uri(BackgroundImageSource)) : (ImageSource)BackgroundImageSource
            };
            gridContent.Children.Add(OverlayBackgroundImage, 0, 0);
            #endregion

            this.layoutMain = new talrarelStackLayout
            {
                Padding = 0,
                Spacing = 0
            };
            // Added after the image in the same cell, so the form is drawn over the background.
            gridContent.Children.Add(layoutMain, 0, 0);

            scrollViewTop = new ScrollView { Orientation = ScrollOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            layoutMain.Children.Add(scrollViewTop);

            #region TopLayout
            layoutTop = new talrarelStackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            scrollViewTop.Content = layoutTop;

            #region Login
            // Fixed 300-unit width, centred horizontally and vertically inside the scrolling area.
            layoutLogin = new talrarelStackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 5,
                WidthRequest = 300,
                IsVisible = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            layoutTop.Children.Add(layoutLogin);

            this.frameHeader = new talrarelFrame()
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            layoutLogin.Children.Add(frameHeader);

            #region Input Username
            layoutUserName = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            layoutLogin.Children.Add(layoutUserName);

            this.entryUserName = new talrarelEntry
            {
                Placeholder = "Username",
                CaptionPosition = talrarelBaseInput.CaptionPositions.CaptionOff,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsBorderLess = true,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_username",
                Padding = 0
            };
            entryUserName.SetBinding(talrarelEntry.TextProperty, "Username");
            layoutUserName.Children.Add(entryUserName);

            iconUserName = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Icon = IconSet.md_Person_Outline,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,

                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Padding = 0,
                Margin = new Thickness(0, 0, 0, 5),
                IconPadding = 0
            };
            // Icons are sized from the entry font. For example, a font size of 14 gives 28-unit
            // icons. The same rule is used for every icon on the page.
            iconUserName.IconSize = entryUserName.FontSize * 2;
            iconUserName.IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption);

            layoutUserName.Children.Add(iconUserName);
            #endregion

            boxViewUserName = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = new Thickness(0, 0, 0, 10)
            };
            layoutLogin.Children.Add(boxViewUserName);

            #region Input Password
            layoutPassword = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            layoutLogin.Children.Add(layoutPassword);

            this.entryPassword = new talrarelEntry
            {
                IsPassword = true,
                Placeholder = "Password",
                CaptionPosition = talrarelBaseInput.CaptionPositions.CaptionOff,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsBorderLess = true,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_password",
                Padding = 0
            };
            entryPassword.SetBinding(talrarelEntry.TextProperty, "Password");
            layoutPassword.Children.Add(entryPassword);

            // Hidden at construction. OnAppearing sets its glyph (fingerprint or face) and its
            // visibility once the device check has run.
            iconBiometric = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Icon = IconSet.md_Fingerprint,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,

                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                IsVisible = false,
                AccessibilityID = "acc_id_icon_biometric",
                Padding = 0,
                Margin = new Thickness(0, 0, 0, 5),
                IconPadding = 0
            };
            iconBiometric.IconSize = entryUserName.FontSize * 2;
            iconBiometric.IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption);

            layoutPassword.Children.Add(iconBiometric);

            // Starts with the visibility-off glyph to match IsPassword = true on the password
            // entry. The click handler keeps the two in step.
            iconPassword = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Icon = IconSet.md_Visibility_Off,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,

                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Padding = 0,
                Margin = new Thickness(0, 0, 0, 5),
                IconPadding = 0
            };
            iconPassword.IconSize = entryUserName.FontSize * 2;
            iconPassword.IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption);

            layoutPassword.Children.Add(iconPassword);
            #endregion

            boxViewPassword = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = new Thickness(0, 0, 0, 10)
            };
            layoutLogin.Children.Add(boxViewPassword);

            #region Remember Me
            labelRememberMe = new talrarelLabel
            {
                Text = "Remember Me",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LabelType = LabelTypes.Caption,
                Margin = 0
            };
            labelRememberMe.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);

            // Lets a tap on the label text toggle the checkbox as well, not only a tap on the box.
            var tapGestureRecognizerRememberMe = new TapGestureRecognizer();
            tapGestureRecognizerRememberMe.Tapped += (o, e) =>
            {
                checkBoxRememberMe.IsChecked = !checkBoxRememberMe.IsChecked;
            };

            labelRememberMe.GestureRecognizers.Add(tapGestureRecognizerRememberMe);

            layoutRememberMe = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0

            };
            layoutLogin.Children.Add(layoutRememberMe);

            this.checkBoxRememberMe = new talrarelCheckBox()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                IsCaptionVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                AccessibilityID = "acc_id_chk_remember_me",
            };
            layoutRememberMe.Children.Add(checkBoxRememberMe);
            layoutRememberMe.Children.Add(labelRememberMe);
            #endregion

            // Single-cell grid: the button and the loading row below sit in the same cell, and
            // ShowLoading decides which one is visible.
            this.gridButtonLogin = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                HeightRequest = 50,
                Margin = new Thickness(0, 20, 0, 0)
            };
            layoutLogin.Children.Add(gridButtonLogin);

            #region Button Login
            this.buttonLogin = new talrarelButton
            {
                Text = "Login",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPrimary = true,
                FontAttributes = FontAttributes.Bold,
                AccessibilityID = "acc_id_btn_login",
                Padding = 0,
                Margin = 0

            };
            gridButtonLogin.Children.Add(buttonLogin, 0, 0);


            layoutLoading = new talrarelStackLayout()
            {
                IsVisible = false,
                Padding = 10,
                Margin = 0,
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand

            };
            gridButtonLogin.Children.Add(layoutLoading, 0, 0);

            activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            activityIndicator.Color = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);

            layoutLoading.Children.Add(activityIndicator);

            // Uppercase text on Android and title case elsewhere. LoadingText can replace it.
            this.labelLoading = new talrarelLabel()
            {
                Margin = 0,
                Text = Device.RuntimePlatform == Device.Android ? "AUTHENTICATING..." : "Authenticating...",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The theme stores the font size as text. Parsing with the invariant culture means
            // "16.5" reads as 16.5 even where the device culture uses a comma for decimals.
            labelLoading.FontSize = double.Parse(Theme.talrarelStyle.Button.Primary.FontSize, System.Globalization.CultureInfo.InvariantCulture);
            labelLoading.TextColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);
            labelLoading.FontAttributes = FontAttributes.Bold;
            layoutLoading.Children.Add(labelLoading);
            #endregion

            #endregion

            #region CaldanexOne Layout
            // Hidden until AuthorizeCaldanexOneLogin shows it and loads a viewer into it.
            // OnAppearing may give it a top margin.
            layoutCaldanexOne = new talrarelStackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            layoutTop.Children.Add(layoutCaldanexOne);
            #endregion
            #endregion

            #region Bottom Layout
            // The bottom bar is added as a content layer rather than inside the scroll view.
            // OnSizeAllocated uses its measured height to offset the scrolling content.
            layoutBottom = new talrarelStackLayout
            {
                Padding = new Thickness(15, 7, 15, 7),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Theme.GetColor("50%Black")
            };
            this.AddLayer(layoutBottom, LayerType.ContentLayer);

            layoutVersion = new talrarelStackLayout
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            layoutBottom.Children.Add(layoutVersion);

            // Version of the installed app package as reported by Xamarin.Essentials AppInfo.
            this.Version = new talrarelLabel
            {
                Margin = 0,
                Text = AppInfo.Version.ToString(),
                LabelType = LabelTypes.SmallText,
                TextColor = Xamarin.Forms.Color.White
            };
            layoutVersion.Children.Add(Version);

            // Version of the assembly that contains talrarelLoginPage itself, which can differ
            // from the app version shown above.
            this.FrameworkVersion = new talrarelLabel
            {
                Margin = 0,
                Text = Util.GetAssemblyVersion(typeof(talrarelLoginPage)),
                LabelType = LabelTypes.TinyText,
                TextColor = Xamarin.Forms.Color.White
            };
            layoutVersion.Children.Add(FrameworkVersion);

            // Left empty here; OnAppearing fills it with the default profile alias or the session
            // tenant name.
            this.ProfileName = new talrarelLabel
            {
                Margin = 0,
                Text = string.Empty,
                LabelType = LabelTypes.SmallText,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Xamarin.Forms.Color.White
            };
            layoutBottom.Children.Add(ProfileName);

            this.iconConfig = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Margin = 0,
                Padding = 0,
                IconPadding = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                Icon = IconSet.md_Settings,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_icon_config"
            };
            iconConfig.IconSize = entryUserName.FontSize * 2;
            iconConfig.IconColor = Color.White;
            layoutBottom.Children.Add(iconConfig);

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
                AccessibilityID = "acc_id_icon_info"
            };
            iconInfo.IconSize = entryUserName.FontSize * 2;
            iconInfo.IconColor = Color.White;
            layoutBottom.Children.Add(iconInfo);
            #endregion

            #endregion

            #region Events
            // Pressing return in the username field moves focus to the password field. On Android
            // the keyboard is explicitly dismissed first.
            entryUserName.Completed += (object sender, EventArgs args) =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
                }

                entryPassword.Focus();
            };

            // On Android the password field explicitly asks for the keyboard when it gains focus,
            // because the username handler dismisses it just before.
            if (Device.RuntimePlatform == Device.Android)
            {
                entryPassword.Focused += (a, c) =>
                {
                    DependencyService.Get<IForceKeyboardDismissalService>().ShowKeyboard();
                };
            }

            // Return in the password field starts the same checks as the login button.
            entryPassword.Completed += (object sender, EventArgs args) =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
                }
                CanLogin();
            };

            iconBiometric.IconClicked += (object sender, EventArgs args) =>
            {
                CheckAndInitBiometric();
            };

            // Toggles masking. For example, with the password masked, a tap unmasks it and shows
            // the visibility glyph, and the next tap masks it again with the visibility-off glyph.
            // Focus goes back to the entry either way.
            iconPassword.IconClicked += (object sender, EventArgs args) =>
            {
                entryPassword.IsPassword = !entryPassword.IsPassword;
                iconPassword.Icon = entryPassword.IsPassword ? IconSet.md_Visibility_Off : IconSet.md_Visibility;
                entryPassword.Focus();
            };

            // Both remember options show the checkbox pre-checked. None hides it, and the checked
            // state then comes only from a stored LoginInfo or a viewer sign-in. Other option
            // values leave the defaults.
            switch (talrarelConfigurations.LoginOption)
            {
                case LoginOptions.RememberPassword:
                    layoutRememberMe.IsVisible = true;
                    checkBoxRememberMe.IsChecked = true;
                    break;
                case LoginOptions.RememberPasswordAndAutoLogin:
                    layoutRememberMe.IsVisible = true;
                    checkBoxRememberMe.IsChecked = true;
                    break;
                case LoginOptions.None:
                    layoutRememberMe.IsVisible = false;
                    break;
            }

            // Util.PreventDoubleClick is applied to the button before the credential checks run.
            buttonLogin.Clicked += (object sender, EventArgs args) =>
            {
                Util.PreventDoubleClick(buttonLogin, 0);
                CanLogin();
            };

            // When no app version is configured, it falls back to the assembly of the concrete
            // subclass (GetType()), not this base class's assembly.
            if (string.IsNullOrWhiteSpace(talrarelConfigurations.AppVersion))
            {
                talrarelConfigurations.AppVersion = Util.GetAssemblyVersion(GetType());
            }

            // The icon is disabled at once so repeat taps do nothing; OnAppearing enables it
            // again. With no saved profiles the profile-creation page becomes a new navigation
            // root. Otherwise the profiles list is pushed onto the current stack.
            iconConfig.IconClicked += (object sender, EventArgs args) =>
            {
                iconConfig.IsEnabled = false;

                if (dalConnectionProfile.GetAllProfiles().Count == 0)
                {
                    Application.Current.MainPage = new talrarelNavigationPage(new talrarelAddUserProfile(this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName), false);
                }
                else
                {
                    Navigation.PushAsync(new talrarelProfilesPage(this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
                }
            };
            #endregion
        }

        /// <summary>
        /// async void, so callers cannot await it. Its whole body is wrapped in a try block whose
        /// exceptions are logged. DoLoginCaldanexOne, OneViewer_Completed and OneViewer_Error call
        /// it directly to restart the login flow.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            iconConfig.IsEnabled = true;
            // Hides the navigation bar for this page on every appearance, not only the first.
            talrarelNavigationPage.SetHasNavigationBar(this, false);

            talrarelConfigurations.LoginPage = this;
            OnPropertyChanged("BackgroundImage");
            buttonLogin.IsEnabled = true;

            #region Login
            try
            {
                // Runs first because it can replace the MainPage, open the viewer or ask for a
                // tenant subdomain before any stored login is applied.
                await CreateLoginProfile();

                // Shows the default profile alias unless a profile import is pending. In that
                // case, or without a default profile, it shows the session tenant name for token
                // logins and nothing otherwise.
                if (dalConnectionProfile.GetDefaultProfile() != null && !talrarelConfigurations.DoImportCaldanexOneProfiles)
                {
                    ProfileName.Text = dalConnectionProfile.GetDefaultProfile().Alias;
                }
                else
                {
                    ProfileName.Text = talrarelSession.IsCaldanexOneLogin ? talrarelSession.TenantName : "";
                }

                // Pushes the viewer area down by twice the status bar height. For example, a
                // 24-unit bar gives a 48-unit top margin.
                if (talrarelSession.IsCaldanexOneLogin || (dalConnectionProfile.GetDefaultProfile() != null && dalConnectionProfile.GetDefaultProfile().IsCaldanexOne))
                {
                    layoutCaldanexOne.Margin = new Thickness(0, talrarelConfigurations.StatusBarHeight * 2, 0, 0);
                }

                dalUserSettings = new talrarelUserSettingsDAL();
                userSetting = dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);
                if (userSetting != null)
                {
                    // The setting text is lowercased before parsing, so "True" counts as true.
                    // Text that does not parse leaves bIsBiometricEnabled false, as TryParse does
                    // on failure.
                    bool.TryParse(userSetting.SettingValue.ToLower(), out bIsBiometricEnabled);
                }

                infoLogin = dalLoginInfo.GetLoginInfo();

                // Without biometrics, a stored non-token login keeps its username and password but
                // has its token fields and cookies blanked. The record is saved and then read
                // back, so infoLogin reflects what is stored.
                if (!bIsBiometricEnabled & infoLogin != null && !infoLogin.IsCaldanexOneLogin)
                {
                    infoLogin.ID_Token = "";
                    infoLogin.Access_Token = "";
                    infoLogin.Access_Token_Start_Time = null;
                    infoLogin.Access_Token_End_Time = null;
                    infoLogin.Refresh_Token = "";
                    infoLogin.CaldanexOneCookies = "";

                    dalLoginInfo.Save(infoLogin, true);

                    infoLogin = dalLoginInfo.GetLoginInfo();
                }
                else if (!bIsBiometricEnabled && dalConnectionProfile.GetDefaultProfile() != null && infoLogin != null && infoLogin.IsCaldanexOneLogin && infoLogin.RememberMe 
                    && talrarelConfigurations.LoginOption == LoginOptions.RememberPasswordAndAutoLogin)
                {
                    // Covers the screen while DoLoginCaldanexOne runs automatically further down.
                    // It is shown only when a remembered token login will auto-login without
                    // biometrics.
                    popupView = ShowPopup(Util.GetProcessingLayout("Authenticating..."), false);
                }

                #region Check Biometric Availability
                try
                {
                    // The device check runs only when the app enables biometrics and the user has
                    // not stored "false". A null setting still runs the check, so the setup
                    // question can be offered after the next login.
                    if (talrarelConfigurations.IsBiometricEnabled)
                    {
                        if (userSetting == null || (userSetting != null && bIsBiometricEnabled))
                        {
                            // Without a stored login there is nothing for a scan to unlock, so
                            // biometrics are turned off for this appearance while the device check
                            // still runs.
                            if (infoLogin == null)
                            {
                                bIsBiometricEnabled = false;
                            }

                            // The plugin reports both the kind of sensor and whether it can be
                            // used now. The switch combines them into bIsBiometricAvailable, the
                            // icon glyph and the label used in prompts.
                            authenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();

                            fingerprintAvailability = await CrossFingerprint.Current.GetAvailabilityAsync();

                            switch (authenticationType)
                            {
                                case AuthenticationType.Fingerprint:
                                    if (fingerprintAvailability == FingerprintAvailability.Available)
                                    {
                                        bIsBiometricAvailable = true;
                                        iconBiometric.Icon = IconSet.md_Fingerprint;
                                        // On a usable fingerprint sensor the label depends on the
                                        // platform. On Android it is forced to the combined
                                        // fingerprint/face text when the configuration flag says
                                        // facial recognition is present.
                                        sBiometricAuthType = Device.RuntimePlatform == Device.iOS ? "Touch ID" : "Fingerprint/Face recognition";
                                        if (Device.RuntimePlatform == Device.Android)
                                        {
                                            if (talrarelConfigurations.bIsAndroidFacialRecognitionAvailable)
                                            {
                                                sBiometricAuthType = "Fingerprint/Face recognition";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bIsBiometricAvailable = false;
                                        sBiometricAuthType = "";
                                    }
                                    break;
                                // For a face sensor, only the Available case updates the flag,
                                // glyph and label. Any other availability leaves the earlier
                                // values in place.
                                case AuthenticationType.Face:
                                    if (fingerprintAvailability == FingerprintAvailability.Available)
                                    {
                                        bIsBiometricAvailable = true;
                                        iconBiometric.Icon = IconSet.md_Face;
                                        sBiometricAuthType = Device.RuntimePlatform == Device.iOS ? "Face ID" : "Facial Recognition";
                                    }
                                    break;
                                case AuthenticationType.None:
                                    bIsBiometricAvailable = false;
                                    sBiometricAuthType = "";
                                    break;
                            }

                            // Probe run only while no biometric choice is stored. It asks for
                            // authentication with a 500 ms cancellation token, and a NotAvailable
                            // result turns biometrics off and hides the icon. bIsBiometricEnabled
                            // can only be true here from an earlier assignment, because a null
                            // setting is never parsed.
                            if (bIsBiometricEnabled && bIsBiometricAvailable && userSetting == null)
                            {
                                AuthenticationRequestConfiguration conf = new AuthenticationRequestConfiguration("Authentication", talrarelConfigurations.BiometricDisplayMessage);

                                FingerprintAuthenticationResult result = await CrossFingerprint.Current.AuthenticateAsync(conf, new CancellationTokenSource(TimeSpan.FromMilliseconds(500)).Token);

                                if (result != null && !result.Authenticated && result.Status == FingerprintAuthenticationResultStatus.NotAvailable)
                                {
                                    bIsBiometricAvailable = false;
                                    bIsBiometricEnabled = false;
                                    iconBiometric.IsVisible = bIsBiometricEnabled && bIsBiometricAvailable;
                                }
                            }

                            // The icon is shown only when both flags hold. Errors from the plugin
                            // are swallowed by the empty catch below, so the rest of OnAppearing
                            // still runs and the icon keeps its last visibility.
                            iconBiometric.IsVisible = bIsBiometricEnabled && bIsBiometricAvailable;
                        }
                    }
                }
                catch
                {
                }
                #endregion

                // For the class type LoginInfo, default is null. Nothing below runs without a
                // stored login.
                if (infoLogin != default)
                {
                    // The stored record is copied into the static session before any login call,
                    // because DoLogin, DoLoginCaldanexOne and the viewer read the session rather
                    // than the record.
                    checkBoxRememberMe.IsChecked = infoLogin.RememberMe;
                    talrarelSession.UserName = infoLogin.UserName;
                    talrarelSession.UserEmail = infoLogin.UserEmail;
                    talrarelSession.UserPassword = infoLogin.Password;
                    talrarelSession.IsCaldanexOneLogin = infoLogin.IsCaldanexOneLogin;
                    talrarelSession.IsElevateLogin = infoLogin.IsElevateLogin;
                    talrarelSession.CompanyCode = infoLogin.CompanyCode;
                    if (infoLogin.IsCaldanexOneLogin)
                    {
                        talrarelSession.DomainName = infoLogin.DomainName;
                        talrarelSession.TenantName = infoLogin.TenantName;
                        talrarelSession.ID_Token = infoLogin.ID_Token;
                        talrarelSession.Access_Token = infoLogin.Access_Token;
                        talrarelSession.Access_Token_Start_Time = infoLogin.Access_Token_Start_Time;
                        talrarelSession.Access_Token_End_Time = infoLogin.Access_Token_End_Time;
                        talrarelSession.Refresh_Token = infoLogin.Refresh_Token;
                        talrarelSession.CaldanexOneURL = infoLogin.CaldanexOneURL;
                        // The stored cookie string is turned back into a cookie collection with
                        // the ToCookieCollection extension. DoLoginCaldanexOne later hands this
                        // collection to the file-system service.
                        talrarelSession.CaldanexOneCookies = infoLogin.CaldanexOneCookies.ToCookieCollection();

                        // Token login with auto-login: a biometric check guards it when enabled,
                        // otherwise the login runs at once. Without auto-login a biometric check
                        // is still offered. With neither, the processing popup is closed.
                        if (infoLogin.RememberMe && talrarelConfigurations.LoginOption == LoginOptions.RememberPasswordAndAutoLogin)
                        {
                            if (bIsBiometricEnabled)
                            {
                                CheckAndInitBiometric();
                            }
                            else
                            {
                                DoLoginCaldanexOne();
                            }
                        }
                        else if (bIsBiometricEnabled)
                        {
                            CheckAndInitBiometric();
                        }
                        else
                        {
                            ClosePopup(popupView);
                        }
                    }
                    else
                    {
                        // Focus goes to the first empty field, but only when no biometric prompt
                        // is expected to take over the screen.
                        if (!bIsBiometricEnabled)
                        {
                            if (string.IsNullOrWhiteSpace(entryUserName.Text))
                            {
                                entryUserName.Focus();
                            }
                            else
                            {
                                entryPassword.Focus();
                            }
                        }

                        switch (talrarelConfigurations.LoginOption)
                        {
                            // Without a remember option nothing is prefilled.
                            // CheckAndInitBiometric still runs and returns at once when its own
                            // conditions fail.
                            case LoginOptions.None:
                                CheckAndInitBiometric();
                                break;
                            case LoginOptions.RememberPassword:
                                // Local expiry check. For example, with LoginExpireInDays = 7 and
                                // a record modified 10.5 days ago, TotalDays 10.5 is not under 7,
                                // so a remembered login is deleted and the user is told to log in
                                // again. A setting of 0 turns the expiry off.
                                bool isValid = (DateTime.Now - infoLogin.ModifiedOn).TotalDays < talrarelConfigurations.LoginExpireInDays;
                                if (!isValid && talrarelConfigurations.LoginExpireInDays != 0 && infoLogin.RememberMe)
                                {
                                    dalLoginInfo.DeleteAll();
                                    DisplayToast("Local session expired. Please login again.");
                                    break;
                                }

                                // A remembered login refills both fields before the biometric
                                // check, so a cancelled scan still leaves a ready-to-submit form.
                                if (infoLogin.RememberMe)
                                {
                                    entryUserName.Text = infoLogin.UserName;
                                    entryPassword.Text = infoLogin.Password;
                                }

                                CheckAndInitBiometric();
                                break;
                            case LoginOptions.RememberPasswordAndAutoLogin:
                                // The same expiry rule as RememberPassword, but a remembered login
                                // with both username and password present logs in straight away
                                // through DoLogin, without a biometric check.
                                isValid = (DateTime.Now - infoLogin.ModifiedOn).TotalDays < talrarelConfigurations.LoginExpireInDays;
                                if (!isValid && talrarelConfigurations.LoginExpireInDays != 0 && infoLogin.RememberMe)
                                {
                                    dalLoginInfo.DeleteAll();
                                    DisplayToast("Local session expired. Please login again.");
                                    break;
                                }

                                if (infoLogin.RememberMe)
                                {
                                    entryUserName.Text = infoLogin.UserName;
                                    entryPassword.Text = infoLogin.Password;
                                }

                                if (!string.IsNullOrWhiteSpace(infoLogin.UserName) && !string.IsNullOrWhiteSpace(infoLogin.Password) && infoLogin.RememberMe)
                                {
                                    DoLogin(infoLogin.UserName, infoLogin.Password);
                                }
                                break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the form stays as it was when the error
                // occurred.
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR, 0, "", "", "", "", "");
            }
            #endregion
        }

        /// <summary>
        /// Runs on every size change, so the offset below follows the bottom bar's current measured
        /// height.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            Padding = 0;
            if (layoutTop != null && layoutBottom != null)
            {
                // The scrolling content is pulled up by the bar height. For example, a 48-unit bar
                // gives a top padding of -48. Before the bar is measured, its Height is the
                // Xamarin.Forms default of -1, so the padding is briefly 1.
                layoutTop.Padding = new Thickness(0, -layoutBottom.Height, 0, 0);
            }
        }

        #region Login
        /// <summary>
        /// Maps the credential check onto an action. Code 0 logs in with the entry texts, 1 reports
        /// missing credentials, and 2 reports a missing or incomplete default profile. Any other
        /// code does nothing.
        /// </summary>
        void CanLogin()
        {
            if (credentialsLogin == null)
                return;

            int flag = credentialsLogin.CanLogin();
            switch (flag)
            {
                case 0:
                    DoLogin(entryUserName.Text, entryPassword.Text);
                    break;
                case 1:
                    DisplayToast("Please enter Username and Password", ToastType.Error, "Security");
                    break;
                case 2:
                    DisplayToast("Default Profile not set or is incomplete.", ToastType.Error, "Setup - Level:" + flag.ToString().Trim());
                    break;
            }
        }

        /// <summary>
        /// async void with its own catch, which hides the menu and logs the error message. The
        /// token branch restarts the viewer. The credential branch optionally checks the server
        /// certificate, calls Login, saves the record and then walks through the password-change
        /// and biometric steps before raising the success event.
        /// </summary>
        async void DoLogin(string userName, string password)
        {
            try
            {
                string sUserName = "";

                if (!string.IsNullOrWhiteSpace(userName))
                {
                    // Usernames are stored and sent lowercased and trimmed. For example, "  User1
                    // " becomes "user1", and GetLoginInfoByUser later looks up that form.
                    sUserName = userName.ToLower().Trim();
                }

                Util.PreventDoubleClick(buttonLogin, 0);

                // A session already flagged as a token login is not posted with a password. Its
                // tokens are blanked and the viewer is reopened. The follow-up DoLoginCaldanexOne
                // call happens here only if the viewer has filled the tokens by the time Authorize
                // returns; otherwise OneViewer_Completed continues the flow.
                if (talrarelSession.IsCaldanexOneLogin)
                {
                    //this conditon is when user try to login again using same login info after user clicked logout button 
                    talrarelSession.ID_Token = "";
                    talrarelSession.Access_Token = "";
                    talrarelSession.Access_Token_Start_Time = null;
                    talrarelSession.Access_Token_End_Time = null;
                    talrarelSession.Refresh_Token = "";
                    AuthorizeCaldanexOneLogin();
                    if (!string.IsNullOrWhiteSpace(talrarelSession.ID_Token) && !string.IsNullOrWhiteSpace(talrarelSession.Access_Token) && talrarelSession.CurrentProfile != null)
                    {
                        DoLoginCaldanexOne();

                    }
                }
                else
                {
                    #region Certificate Pinning
                    // Pinning uses the configured public-key list plus the key stored on the
                    // default profile. That key is added to the shared list once, so repeat logins
                    // do not duplicate it.
                    if (talrarelConfigurations.IsCertificatePinningEnabled)
                    {
                        var profile = dalConnectionProfile.GetDefaultProfile();
                        if (profile != null)
                        {
                            if (talrarelConfigurations.CertificateAuthorityPublicKeys != null && !string.IsNullOrWhiteSpace(profile.ServerCertificatePublicKey)
                                && !talrarelConfigurations.CertificateAuthorityPublicKeys.Contains(profile.ServerCertificatePublicKey))
                            {
                                talrarelConfigurations.CertificateAuthorityPublicKeys.Add(profile.ServerCertificatePublicKey);
                            }
                            // An invalid certificate either asks the user to trust it, when
                            // allowed, or ends with an error toast. Both paths return before any
                            // credentials are sent.
                            bool isValid = await talrarelCertificatePinning.IsCertificateValid(profile.WebShare, talrarelConfigurations.CertificateAuthorityPublicKeys, false, false);
                            if (!isValid)
                            {
                                if (talrarelConfigurations.AllowUserToAddCertificateToSafeList)
                                {
                                    // When the user accepts, the key currently served at the
                                    // profile's WebShare is stored on the profile and saved. After
                                    // waiting for the alert to dismiss, DoLogin runs again with
                                    // the already-normalised username, and the stored key now
                                    // passes the check above.
                                    DisplayActionAlert("Unable to verify server certificate. Would you like to trust this certificate and continue?", ActionAlertTypes.Question, "Yes",
                                    async () =>
                                    {
                                        profile.ServerCertificatePublicKey = talrarelCertificatePinning.GetPublicKeyFromURL(profile.WebShare);
                                        dalConnectionProfile.Save(profile, true);

                                        //wait for alert to dismiss
                                        await Task.Delay(500);
                                        DoLogin(sUserName, password);
                                        await Task.Delay(500);
                                    }
                                    , "No", () =>
                                    {

                                    }, false);//alert
                                    return;
                                }
                                else
                                {
                                    DisplayToast("Unable to verify server certificate. Please contact your administrator.", ToastType.Error);
                                    return;
                                }
                            }
                        }
                    }
                    #endregion


                    // From here on, the button and the bottom icons are disabled until a failure
                    // path or a later page change releases them.
                    ShowLoading = true;
                    iconConfig.IsEnabled = false;

                    // The session receives the credentials before the request, which is sent with
                    // an empty parameter dictionary.
                    talrarelSession.UserName = sUserName;
                    talrarelSession.UserPassword = password;

                    talrarelWebAPIService<string> obWebService = new talrarelWebAPIService<string>("Login");
                    talrarelWebResponse<string> response = await obWebService.SendWebRequestAsync(new Dictionary<string, string>());

                    if (response.IsSuccess)
                    {
                        // Success here only means the call completed. A response of "false" in any
                        // case is a rejected login, and it resets the session and form exactly as
                        // a failed request does.
                        if (response.Response.ToLower() == "false")
                        {
                            talrarelSession.UserName = null;
                            talrarelSession.UserPassword = null;
                            talrarelSession.IsLoginValid = false;
                            talrarelSession.CurrentProfile = null;
                            talrarelSession.IPAddress = null;
                            ShowLoading = false;
                            Util.PreventDoubleClick(buttonLogin, 0);
                            iconConfig.IsEnabled = true;
                            HideMenu();
                            OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = response.ErrorMessage });
                            return;
                        }
                        else
                        {
                            // Two exact server messages mean the password must be reset. Any other
                            // message, including none, clears the flag and the stored message.
                            if (response.ErrorMessage == "Admin has forced a Password change. Please Reset your Password and Login again. Thank You." ||
                                response.ErrorMessage == "Please Reset your Password and Login again. Thank You.")
                            {
                                bForcePasswordChange = true;
                                sForcePasswordChangeMessage = response.ErrorMessage;
                            }
                            else
                            {
                                bForcePasswordChange = false;
                                sForcePasswordChangeMessage = string.Empty;
                            }
                        }

                        if (talrarelSession.IsCaldanexOneLogin)
                        {
                            talrarelWebAPIService<string> obWebServiceUser = new talrarelWebAPIService<string>("GetUser");
                            talrarelWebResponse<string> responseUser = await obWebServiceUser.SendWebRequestAsync(new Dictionary<string, string>());
                            if (responseUser.IsSuccess && !string.IsNullOrWhiteSpace(responseUser.Response))
                            {
                                talrarelSession.UserEmail = responseUser.Response.Trim();
                            }
                        }

                        // A login is marked valid only after the response check, and the session
                        // profile is whatever default profile exists at that moment.
                        talrarelSession.CurrentProfile = dalConnectionProfile.GetDefaultProfile();
                        talrarelSession.IsLoginValid = true;

                        // On a forced change nothing is remembered, so the next start shows an
                        // empty form.
                        if (bForcePasswordChange)
                        {
                            dalLoginInfo.DeleteAll();
                        }
                        else
                        {
                            // Keeps at most one stored login. For example, if "user1" is stored
                            // and "user2" now logs in, no record matches, the table is emptied and
                            // a fresh record for "user2" is saved. A returning "user1" reuses and
                            // updates the existing record.
                            infoLogin = dalLoginInfo.GetLoginInfoByUser(sUserName);
                            if (infoLogin == null)
                            {
                                infoLogin = new LoginInfo();
                                dalLoginInfo.DeleteAll();
                            }

                            infoLogin.UserName = sUserName;
                            infoLogin.UserEmail = "";
                            infoLogin.Password = password;
                            // The checkbox state is saved with the record. OnAppearing uses it
                            // later to decide whether to prefill the form and whether auto-login
                            // may run.
                            infoLogin.RememberMe = checkBoxRememberMe.IsChecked;

                            infoLogin.IsCaldanexOneLogin = talrarelSession.IsCaldanexOneLogin;
                            infoLogin.IsElevateLogin = talrarelSession.IsElevateLogin;
                            infoLogin.CompanyCode = talrarelSession.CompanyCode;

                            if (talrarelSession.IsCaldanexOneLogin)
                            {
                                infoLogin.DomainName = talrarelSession.DomainName;
                                infoLogin.TenantName = talrarelSession.TenantName;
                                infoLogin.ID_Token = talrarelSession.ID_Token;
                                infoLogin.Access_Token = talrarelSession.Access_Token;
                                infoLogin.Access_Token_Start_Time = talrarelSession.Access_Token_Start_Time;
                                infoLogin.Access_Token_End_Time = talrarelSession.Access_Token_End_Time;
                                infoLogin.Refresh_Token = talrarelSession.Refresh_Token;
                                infoLogin.CaldanexOneURL = talrarelSession.CaldanexOneURL;

                                // Cookies are stored as text through ToCookieString, and
                                // OnAppearing turns them back with ToCookieCollection.
                                infoLogin.CaldanexOneCookies = talrarelSession.CaldanexOneCookies.ToCookieString();

                            }

                            // ModifiedOn drives the local expiry check in OnAppearing, so it is
                            // refreshed on every successful login.
                            infoLogin.ModifiedOn = DateTime.Now;
                            infoLogin.ServerTimeStamp = infoLogin.ModifiedOn;
                            dalLoginInfo.Save(infoLogin, true);
                        }

                        // With no success subscriber, the code stops after saving and leaves the
                        // loading state on.
                        if (OnAuthenticationSuccess != null)
                        {
                            HideMenu();

                            if(talrarelConfigurations.UseAssistant)
                            {
                                talrarelConfigurations.StartAITask();
                            }

                            if (bForcePasswordChange)
                            {
                                ShowChangePasswordPopup();
                            }
                            else
                            {
                                userSetting = dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);

                                // After a first login with a usable sensor and no stored choice,
                                // the user is asked once. Yes enables biometrics and runs a scan
                                // with bIsAlreadyLoggedIn true. No stores "false", deletes the
                                // stored login and raises success.
                                if (talrarelConfigurations.IsBiometricEnabled && bIsBiometricAvailable && userSetting == null)
                                {
                                    string sMessage = "Would you like to setup " + sBiometricAuthType + " for login?";

                                    DisplayActionAlert(sMessage, ActionAlertTypes.Question, "Yes",
                                    () =>
                                    {
                                        bIsBiometricEnabled = talrarelConfigurations.IsBiometricEnabled;
                                        CheckAndInitBiometric(true);
                                    }
                                    , "No", () =>
                                    {
                                        dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                                        dalLoginInfo.DeleteAll();
                                        OnAuthenticationSuccess(this, new EventArgs());
                                    }, true);//alert
                                }
                                else
                                {
                                    // Trace when no question was asked: a null setting, for
                                    // example because no sensor is available, is stored as "false"
                                    // and read back, so the code falls through to the plain
                                    // success event.
                                    if (userSetting == null)
                                    {
                                        dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                                    }

                                    userSetting = dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);

                                    // With biometrics switched on, a login that did not come from
                                    // a scan in this run asks for one before success. A login that
                                    // came from a scan, or a device without a sensor, raises
                                    // success at once.
                                    if (userSetting.SettingValue == "true")
                                    {
                                        if (!bIsBiometricAuthenticated && bIsBiometricAvailable)
                                        {
                                            bIsBiometricEnabled = talrarelConfigurations.IsBiometricEnabled;
                                            CheckAndInitBiometric(true);
                                        }
                                        else
                                        {
                                            OnAuthenticationSuccess(this, new EventArgs());
                                        }
                                    }
                                    else
                                    {
                                        OnAuthenticationSuccess(this, new EventArgs());
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // Transport or server failure: the session credentials and profile are
                        // cleared, the form is unlocked and the failure event carries the
                        // service's error text.
                        talrarelSession.UserName = null;
                        talrarelSession.UserPassword = null;
                        talrarelSession.IsLoginValid = false;
                        talrarelSession.CurrentProfile = null;
                        talrarelSession.IPAddress = null;
                        ShowLoading = false;
                        Util.PreventDoubleClick(buttonLogin, 0);
                        iconConfig.IsEnabled = true;
                        HideMenu();
                        OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = response.ErrorMessage });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the login path hides the menu and is only logged; the loading
                // state is not reset here.
                HideMenu();
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR, 0, "", "", "", "", "");
            }
        }

        /// <summary>
        /// Token login after the viewer has produced tokens. It may first import profiles, then
        /// calls Login, stores the token record, syncs cookies and raises success or failure. Early
        /// returns for import pages and errors skip the HideProgress call at the end.
        /// </summary>
        async void DoLoginCaldanexOne()
        {

            if (oneViewer != null)
            {
                oneViewer.ShowProgress();
            }

            // Tenant details are copied onto profiles before the default profile is read below.
            UpdateCaldanexOneTenantName();

            talrarelSession.IsCaldanexOneLogin = true;
            iconConfig.IsEnabled = false;

            talrarelCaldanexOneService oneCaldanex = new talrarelCaldanexOneService();

            ConnectionProfile connectionProfile = dalConnectionProfile.GetDefaultProfile();

            // Profiles are imported when an import is requested or when there is no default
            // profile yet. The ID token, tenant name and refresh-lifespan flag are passed to the
            // service.
            if (talrarelConfigurations.DoImportCaldanexOneProfiles || connectionProfile == null)
            {
                List<ConnectionProfile> profiles = await oneCaldanex.GetVoyagerProfiles(talrarelSession.ID_Token, talrarelSession.TenantName, talrarelConfigurations.HasShortRefreshTokenLifespan);

                HideMenu();

                if (profiles != null)
                {
                    bool newProfileFound = false;
                    // The whole list is scanned; one returned ID that is missing locally is enough
                    // to count as new.
                    foreach (ConnectionProfile cProfile in profiles)
                    {
                        if (dalConnectionProfile.GetProfileByID(cProfile.ID) == null)
                        {
                            newProfileFound = true;
                        }
                    }

                    // An empty list also lands here, so the count checks below only see one or
                    // more profiles.
                    if (!newProfileFound)
                    {
                        DisplayToast("No new profiles found.");
                        await Navigation.PushAsync(new talrarelProfilesPage(this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
                        return;
                    }

                    // Several profiles open the import picker. A single new profile becomes the
                    // default: if other profiles exist, the old default is unset and the profiles
                    // page opens. If none exist, the flow continues straight into the login below.
                    if (profiles.Count > 1)
                    {
                        await Navigation.PushAsync(new talrarelViewImportedProfiles(this, profiles, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
                        return;
                    }
                    else if (profiles.Count == 1)
                    {
                        ConnectionProfile oneCaldanexDevProfile = profiles[0];
                        if (dalConnectionProfile.GetAllProfiles().Count > 0)
                        {
                            if (connectionProfile != null)
                            {
                                connectionProfile.IsDefault = false;
                                dalConnectionProfile.Save(connectionProfile, true);
                            }

                            oneCaldanexDevProfile.IsDefault = true;
                            dalConnectionProfile.Save(oneCaldanexDevProfile, true);

                            await Navigation.PushAsync(new talrarelProfilesPage(this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
                            return;
                        }
                        else
                        {
                            oneCaldanexDevProfile.IsDefault = true;
                            dalConnectionProfile.Save(oneCaldanexDevProfile, true);
                        }
                    }
                }
                else
                {
                    // A null list means the fetch failed. The service's error text is shown, or a
                    // plain notice when it has none, and after the toast duration OnAppearing
                    // restarts the flow.
                    if (string.IsNullOrWhiteSpace(oneCaldanex.ErrorMessage))
                    {
                        DisplayToast("No profiles found.");
                    }
                    else
                    {
                        DisplayToast(oneCaldanex.ErrorMessage, ToastType.Error);
                    }

                    if (oneViewer != null)
                    {
                        oneViewer.IsEnabled = false;
                    }
                    iconConfig.IsEnabled = true;

                    await Task.Delay(TimeSpan.FromSeconds(talrarelConfigurations.ToastDuration));
                    OnAppearing();

                    return;
                }
                // Reached only when the flow continues after an import, so the import is not
                // requested again on the next appearance.
                talrarelConfigurations.DoImportCaldanexOneProfiles = false;
            }


            // The session profile must be set before Login is called, because the request is built
            // without parameters.
            talrarelSession.CurrentProfile = dalConnectionProfile.GetDefaultProfile();

            talrarelWebAPIService<string> obWebService = new talrarelWebAPIService<string>("Login");
            talrarelWebResponse<string> response = await obWebService.SendWebRequestAsync(new Dictionary<string, string>());

            if (response.IsSuccess)
            {
                string sSuccess = response.Response;

                // Only "true" and "false" are recognised, in any case. Any other success text
                // continues as a login, and bForcePasswordChange keeps whatever value an earlier
                // DoLogin left in it.
                if (sSuccess.ToLower() == "true")
                {
                    bForcePasswordChange = false;
                    sForcePasswordChangeMessage = string.Empty;
                }
                else if (sSuccess.ToLower() == "false")
                {
                    HideMenu();
                    ClosePopup(popupView);

                    OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "Login Failure. " + response.ErrorMessage });

                    // A rejected token login writes a diagnostic block to the database log. Token
                    // values are never written: in debug mode only the marker "[redacted]" appears
                    // for each token that is present.
                    string message = "CaldanexOne Login Logs: \n";

                    if (talrarelConfigurations.CaldanexOneLogs != null)
                    {
                        foreach (string item in talrarelConfigurations.CaldanexOneLogs)
                        {
                            message = message + item + "\n";
                        }
                    }

                    message = message + "URL: " + obWebService.Url?.ToString() + "\n";
                    if (talrarelConfigurations.IsDebugModeON)
                    {
                        message = message + "ID Token: " + (string.IsNullOrEmpty(talrarelSession.ID_Token) ? "" : "[redacted]") + "\n";
                        message = message + "Access Token: " + (string.IsNullOrEmpty(talrarelSession.Access_Token) ? "" : "[redacted]") + "\n";
                        message = message + "Refresh Token: " + (string.IsNullOrEmpty(talrarelSession.Refresh_Token) ? "" : "[redacted]") + "\n";
                    }
                    message = message + "AppName: " + talrarelConfigurations.AppName + "\n";
                    message = message + "AppVersion: " + talrarelConfigurations.AppVersion + "\n";
                    message = message + "ClassName: talrarelCommonService\n";
                    message = message + "MethodName: Login\n";
                    message = message + "UseJavaScriptSerializer: " + obWebService.UseJavaScriptSerializer.ToString() + "\n";
                    message = message + "Timeout: " + obWebService.Timeout.ToString() + "\n";
                    message = message + "Response ErrorMessage: " + response.ErrorMessage + "\n";
                    message = message + "Response IsSuccess: " + response.IsSuccess.ToString() + "\n";
                    message = message + "Response Raw: " + response.RawResponse + "\n";
                    message = message + "Response: " + response.Response.ToString() + "\n";

                    talrarelDatabaseLogging.SaveLog(message, talrarelDatabaseLogging.talrarelLogType.OTHER, 0, "", "", "", "", "");

                    // The stored login and session tokens are cleared and the viewer is reopened,
                    // so the user signs in again from scratch.
                    dalLoginInfo.DeleteAll();
                    talrarelSession.ID_Token = "";
                    talrarelSession.Access_Token = "";
                    talrarelSession.Access_Token_Start_Time = null;
                    talrarelSession.Access_Token_End_Time = null;
                    talrarelSession.Refresh_Token = "";

                    iconConfig.IsEnabled = true;
                    AuthorizeCaldanexOneLogin();
                    return;
                }

                if (talrarelSession.IsCaldanexOneLogin)
                {
                    talrarelWebAPIService<string> obWebServiceUser = new talrarelWebAPIService<string>("GetUser");
                    talrarelWebResponse<string> responseUser = await obWebServiceUser.SendWebRequestAsync(new Dictionary<string, string>());
                    if (responseUser.IsSuccess && !string.IsNullOrWhiteSpace(responseUser.Response))
                    {
                        // For token logins the GetUser response text, trimmed, becomes both the
                        // session user name and the email.
                        talrarelSession.UserName = responseUser.Response.Trim();
                        talrarelSession.UserEmail = responseUser.Response.Trim();
                    }
                }

                talrarelSession.IsLoginValid = true;

                #region Set Cookies to synchronize session
                // The session cookies are handed to the platform file-system service. Errors are
                // swallowed so a cookie problem cannot block the login.
                try
                {
                    IFileSystem fileSystem = DependencyService.Get<IFileSystem>();
                    if (fileSystem != null)
                    {
                        fileSystem.SetCookies(talrarelSession.CaldanexOneURL, talrarelSession.CaldanexOneCookies);
                    }
                }
                catch
                {
                }
                #endregion

                // Fills in a missing tenant or domain name on the default profile from the
                // session, and saves only when one of them was blank.
                ConnectionProfile defaultProfile = dalConnectionProfile.GetDefaultProfile();
                if (defaultProfile != null)
                {
                    if (string.IsNullOrWhiteSpace(defaultProfile.TenantName) || string.IsNullOrWhiteSpace(defaultProfile.DomainName))
                    {
                        defaultProfile.TenantName = talrarelSession.TenantName;
                        defaultProfile.DomainName = talrarelSession.DomainName;
                        dalConnectionProfile.Save(defaultProfile, true);
                    }
                }

                if (bForcePasswordChange)
                {
                    dalLoginInfo.DeleteAll();
                }
                else
                {
                    // Any previous record is always deleted, so the store holds only this token
                    // login. It is saved with an empty password and RememberMe true, and
                    // OnAppearing's remember and auto-login checks read those values.
                    dalLoginInfo.DeleteAll();
                    infoLogin = new LoginInfo
                    {
                        UserName = talrarelSession.UserName,
                        UserEmail = talrarelSession.UserEmail,

                        Password = "",

                        RememberMe = true,

                        IsCaldanexOneLogin = true,
                        IsElevateLogin = false,
                        CompanyCode = "",

                        DomainName = talrarelSession.DomainName,
                        TenantName = talrarelSession.TenantName,
                        ID_Token = talrarelSession.ID_Token,
                        Access_Token = talrarelSession.Access_Token,
                        Access_Token_Start_Time = talrarelSession.Access_Token_Start_Time,
                        Access_Token_End_Time = talrarelSession.Access_Token_End_Time,
                        Refresh_Token = talrarelSession.Refresh_Token,
                        CaldanexOneURL = talrarelSession.CaldanexOneURL,
                        CaldanexOneCookies = talrarelSession.CaldanexOneCookies.ToCookieString(),
                        ModifiedOn = DateTime.Now
                    };

                    infoLogin.ServerTimeStamp = infoLogin.ModifiedOn;
                    dalLoginInfo.Save(infoLogin, true);
                }

                HideMenu();

                // As in DoLogin, nothing after saving happens without a success subscriber. In the
                // two direct success calls below the handler receives null event args, while the
                // biometric paths pass a new EventArgs.
                if (OnAuthenticationSuccess != null)
                {
                    if (talrarelConfigurations.UseAssistant)
                    {
                        talrarelConfigurations.StartAITask();
                    }

                    if (bForcePasswordChange)
                    {
                        ShowChangePasswordPopup();
                    }
                    else
                    {
                        userSetting = dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);

                        // The same biometric question and the same opt-in and opt-out handling as
                        // DoLogin, with the processing popup closed before success is raised.
                        if (talrarelConfigurations.IsBiometricEnabled && bIsBiometricAvailable && userSetting == null)
                        {
                            string sMessage = "Would you like to setup " + sBiometricAuthType + " for login?";

                            DisplayActionAlert(sMessage, ActionAlertTypes.Question, "Yes",
                            () =>
                            {
                                bIsBiometricEnabled = talrarelConfigurations.IsBiometricEnabled;
                                CheckAndInitBiometric(true);
                            }
                            , "No", () =>
                            {
                                dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                                dalLoginInfo.DeleteAll();
                                OnAuthenticationSuccess(this, new EventArgs());
                            }, true);//alert
                        }
                        else
                        {
                            if (userSetting == null)
                            {
                                dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                            }

                            userSetting = dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);

                            if (userSetting.SettingValue == "true")
                            {
                                if (!bIsBiometricAuthenticated && bIsBiometricAvailable)
                                {
                                    bIsBiometricEnabled = talrarelConfigurations.IsBiometricEnabled;
                                    CheckAndInitBiometric(true);
                                }
                                else
                                {
                                    ClosePopup(popupView);
                                    OnAuthenticationSuccess(this, null);
                                }
                            }
                            else
                            {
                                ClosePopup(popupView);
                                OnAuthenticationSuccess(this, null);
                            }
                        }
                    }
                }
            }
            else
            {
                // The request itself failed. The failure event fires first and the diagnostic log
                // is written with null checks, because the service or response fields may be
                // missing. The record and tokens are then cleared and the viewer reopened.
                HideMenu();
                ClosePopup(popupView);

                OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "Login Failure. " + response.ErrorMessage });

                string message = "CaldanexOne Login Logs: \n";
                if (talrarelConfigurations.CaldanexOneLogs != null)
                {
                    foreach (string item in talrarelConfigurations.CaldanexOneLogs)
                    {
                        message = message + item + "\n";
                    }
                }

                if (obWebService != null)
                {
                    message = message + "UseJavaScriptSerializer: " + obWebService.UseJavaScriptSerializer.ToString() + "\n";
                    if (obWebService.Url != null)
                    {
                        message = message + "URL: " + obWebService.Url?.ToString() + "\n";
                    }

                    if (obWebService.Timeout != null)
                    {
                        message = message + "Timeout: " + obWebService.Timeout.ToString() + "\n";
                    }
                }

                message = message + "AppName: " + talrarelConfigurations.AppName + "\n";
                message = message + "AppVersion: " + talrarelConfigurations.AppVersion + "\n";
                message = message + "ClassName: talrarelCommonService\n";
                message = message + "MethodName: Login\n";
                if (talrarelConfigurations.IsDebugModeON)
                {
                    message = message + "ID Token: " + (string.IsNullOrEmpty(talrarelSession.ID_Token) ? "" : "[redacted]") + "\n";
                    message = message + "Access Token: " + (string.IsNullOrEmpty(talrarelSession.Access_Token) ? "" : "[redacted]") + "\n";
                    message = message + "Refresh Token: " + (string.IsNullOrEmpty(talrarelSession.Refresh_Token) ? "" : "[redacted]") + "\n";
                }

                if (response != null)
                {
                    message = message + "Response ErrorMessage: " + response.ErrorMessage + "\n";
                    message = message + "Response IsSuccess: " + response.IsSuccess.ToString() + "\n";
                    message = message + "Response Raw: " + response.RawResponse + "\n";
                    if (response.Response != null)
                    {
                        message = message + "Response: " + response.Response.ToString() + "\n";
                    }
                }

                talrarelDatabaseLogging.SaveLog(message, talrarelDatabaseLogging.talrarelLogType.OTHER, 0, "", "", "", "", "");

                dalLoginInfo.DeleteAll();
                talrarelSession.ID_Token = "";
                talrarelSession.Access_Token = "";
                talrarelSession.Access_Token_Start_Time = null;
                talrarelSession.Access_Token_End_Time = null;
                talrarelSession.Refresh_Token = "";

                iconConfig.IsEnabled = true;
                AuthorizeCaldanexOneLogin();
            }

            // Reached only on paths without an early return.
            if (oneViewer != null)
            {
                oneViewer.HideProgress();
            }
        }
        #endregion

        /// <summary>
        /// Static so it can run without a page instance. It empties the web-call and login tables,
        /// stops the assistant task, deletes user settings unless asked to keep them and clears
        /// platform cookies. After the database connection is reset, every session field is nulled.
        /// </summary>
        internal static void ClearSession(bool bKeepUserSettings = false)
        {
            talrarelWebServiceCallsDAL dalWebServiceTransactions = new talrarelWebServiceCallsDAL();
            dalWebServiceTransactions.DeleteAll();

            talrarelLoginInfoDAL dalUserLogin = new talrarelLoginInfoDAL();
            dalUserLogin.DeleteAll();

            if(talrarelConfigurations.UseAssistant)
            {
                talrarelConfigurations.StopAITask();
            }

            // Passing false also deletes the stored biometric choice, so the setup question comes
            // back after the next login.
            if (!bKeepUserSettings)
            {
                talrarelUserSettingsDAL dalUserSettings = new talrarelUserSettingsDAL();
                dalUserSettings.DeleteAll();
            }
            #region Clear Cookies
            try
            {
                IFileSystem fileSystem = DependencyService.Get<IFileSystem>();
                if (fileSystem != null)
                {
                    fileSystem.ClearCookies();
                }
            }
            catch
            {
            }
            #endregion
            // Runs after all table deletions.
            talrarelBaseDAL.ResetConnection();

            talrarelSession.UserName = null;
            talrarelSession.UserEmail = null;
            talrarelSession.UserPassword = null;
            talrarelSession.IsLoginValid = false;
            talrarelSession.CurrentProfile = null;
            talrarelSession.IsCaldanexOneLogin = false;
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
        /// Public entry point to the same cleanup; it adds no steps of its own.
        /// </summary>
        public static void ForceLogOut(bool bKeepUserSettings = false)
        {
            ClearSession(bKeepUserSettings);
        }

        /// <summary>
        /// Switches the form to the viewer and unblocks the settings icon. It discards any earlier
        /// viewer so old events stop arriving, builds a new one and starts the authorization.
        /// </summary>
        void AuthorizeCaldanexOneLogin()
        {
            layoutLogin.IsVisible = false;
            layoutCaldanexOne.IsVisible = true;
            iconConfig.IsEnabled = true;

            if (oneViewer != null)
            {
                oneViewer.Completed -= OneViewer_Completed;
                oneViewer.Error -= OneViewer_Error;
                oneViewer = null;
            }
            // Must come before Authorize, because the old oneViewer reference was just set to
            // null.
            InitializeCaldanexOneLogin();
            oneViewer.Authorize();
        }

        /// <summary>
        /// The viewer takes the domain and uses the tenant name as its ClientID, so both session
        /// values must be filled before this runs. CreateLoginProfile prompts for them when they
        /// are missing.
        /// </summary>
        void InitializeCaldanexOneLogin()
        {
            oneViewer = new talrarelCaldanexOneViewer()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShortRefreshTokenLifespan = talrarelConfigurations.HasShortRefreshTokenLifespan,
                DomainName = talrarelSession.DomainName,
                ClientID = talrarelSession.TenantName
            };

            oneViewer.Completed += OneViewer_Completed;
            oneViewer.Error += OneViewer_Error;

            // Clearing first keeps exactly one viewer inside the container.
            layoutCaldanexOne.Children.Clear();
            layoutCaldanexOne.Children.Add(oneViewer);

        }

        /// <summary>
        /// Shows the credential form and hides the viewer area; the viewer itself is left as it
        /// was.
        /// </summary>
        void InitiateCaldanexLogin()
        {
            layoutLogin.IsVisible = true;
            layoutCaldanexOne.IsVisible = false;
        }

        /// <summary>
        /// A cancel reports failure and logs out completely. A success stores the tokens, derives
        /// their validity window and continues into DoLoginCaldanexOne. Any other outcome does
        /// nothing.
        /// </summary>
        void OneViewer_Completed(object sender, AuthenticatorCompletedEventArgs e)
        {
            if (e.IsCancelled)
            {
                OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "CaldanexOne Authentication Cancelled." });
                // ForceLogOut with its default argument also deletes user settings. The flow
                // restarts only if the current page's type is this page's type or a base of it.
                ForceLogOut();

                if (talrarelConfigurations.CurrentPage != null)
                {
                    if (talrarelConfigurations.CurrentPage.GetType().IsAssignableFrom(GetType()))
                    {
                        OnAppearing();
                    }
                }
            }
            else if (e.IsAuthenticated)
            {
                talrarelSession.ID_Token = e.Properties["id_token"];
                talrarelSession.Access_Token = e.Properties["access_token"];

                try
                {
                    // The access token is read as a JWT without validation. Its nbf and exp claims
                    // are Unix seconds converted to DateTime values. If a claim is missing or the
                    // token cannot be read, the catch leaves the previous times in place.
                    JwtSecurityToken jwtSecurityToken = (JwtSecurityToken)new JwtSecurityTokenHandler().ReadToken(talrarelSession.Access_Token);
                    talrarelSession.Access_Token_Start_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(jwtSecurityToken.Claims.First(claim => claim.Type == "nbf").Value)).DateTime;
                    talrarelSession.Access_Token_End_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(jwtSecurityToken.Claims.First(claim => claim.Type == "exp").Value)).DateTime;
                }
                catch
                {
                }


                // A refresh token is optional; without one, the session keeps its previous value.
                if (e.Properties.ContainsKey("refresh_token"))
                {
                    talrarelSession.Refresh_Token = e.Properties["refresh_token"];
                }

                // Checking the box keeps the form consistent with DoLoginCaldanexOne, which stores
                // RememberMe as true regardless.
                checkBoxRememberMe.IsChecked = true;
                DoLoginCaldanexOne();
            }
        }

        void OneViewer_Error(object sender, AuthenticatorErrorEventArgs e)
        {
            OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = e.Message });
            OnAppearing();
        }

        /// <summary>
        /// Decides what the page shows before any stored login is used: a profile setup page, the
        /// viewer or the credential form. For token profiles it may prompt for the tenant subdomain
        /// first.
        /// </summary>
        async Task CreateLoginProfile()
        {
            if (dalConnectionProfile == null)
                return;

            int count = dalConnectionProfile.GetAllProfiles().Count;
            if (count == 0 && !talrarelSession.IsCaldanexOneLogin)
            {
                // When manual setup is the only setup enabled, the manual profile editor becomes
                // the navigation root. Otherwise the setup chooser is pushed onto an existing
                // stack, or becomes the root when this page is alone.
                if (!talrarelConfigurations.IsCaldanexOneSetupEnabled && !talrarelConfigurations.IsCafeSetupEnabled && !talrarelConfigurations.IsQRCodeSetupEnabled
                    && talrarelConfigurations.IsManualSetupEnabled)
                {
                    Application.Current.MainPage = new talrarelNavigationPage(new talrarelAddEditProfile(this, null, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName), false);
                }
                else
                {
                    if (Navigation.NavigationStack.Count > 1)
                    {
                        // The push is discarded rather than awaited, so the rest of OnAppearing
                        // continues while the setup page opens.
                        _ = Navigation.PushAsync(new talrarelAddUserProfile(this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
                    }
                    else
                    {
                        Application.Current.MainPage = new talrarelNavigationPage(new talrarelAddUserProfile(this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName), false);
                    }
                }
            }
            else if (count == 0 && talrarelSession.IsCaldanexOneLogin)
            {
                // A token session with no saved profiles goes straight to the viewer, using
                // whatever tenant and domain the session holds.
                AuthorizeCaldanexOneLogin();
            }
            else if (count > 0)
            {
                ConnectionProfile profile = dalConnectionProfile.GetDefaultProfile();

                // Profiles exist but none is the default: the form is shown with an error and no
                // login starts.
                if (profile == null)
                {
                    HideMenu();
                    InitiateCaldanexLogin();
                    DisplayToast("Please select default profile.", ToastType.Error);
                }
                else if (profile.IsCaldanexOne || talrarelSession.IsCaldanexOneLogin)
                {
                    // Missing session names are copied, trimmed, from the default profile. Only if
                    // one is still blank is the user asked for a subdomain.
                    if (string.IsNullOrWhiteSpace(talrarelSession.TenantName) || string.IsNullOrWhiteSpace(talrarelSession.DomainName))
                    {
                        if (string.IsNullOrWhiteSpace(talrarelSession.TenantName) && !string.IsNullOrWhiteSpace(profile.TenantName))
                        {
                            talrarelSession.TenantName = profile.TenantName.Trim();
                        }

                        if (string.IsNullOrWhiteSpace(talrarelSession.DomainName) && !string.IsNullOrWhiteSpace(profile.DomainName))
                        {
                            talrarelSession.DomainName = profile.DomainName.Trim();
                        }

                        if (string.IsNullOrWhiteSpace(talrarelSession.TenantName) || string.IsNullOrWhiteSpace(talrarelSession.DomainName))
                        {
                            string subdomain = string.Empty;

                            string caldanexOneURLOrSubdomain = await DisplayPromptAsync("CaldanexOne", "Yardione Subdomain is missing for selected webshare. Please enter the CaldanexOne Subdomain.", "OK", "Cancel", placeholder: "Enter CaldanexOne Subdomain");
                            if (!string.IsNullOrWhiteSpace(caldanexOneURLOrSubdomain))
                            {
                                // Validation also sets uriCaldanexOne, which the lines below read.
                                bool isValid = ValidateCaldanexOneURLOrSubdomain(caldanexOneURLOrSubdomain);

                                if (uriCaldanexOne != null && !uriCaldanexOne.IsAbsoluteUri)
                                {
                                    // A relative result, for example input that held the fixed
                                    // host text but no scheme, is turned into an absolute https
                                    // URI. If that fails, uriCaldanexOne becomes null and the
                                    // split below is skipped.
                                    Uri.TryCreate("https://" + uriCaldanexOne.OriginalString.Trim(), UriKind.Absolute, out uriCaldanexOne);
                                }

                                if (uriCaldanexOne != null && isValid)
                                {
                                    string url = uriCaldanexOne.Host;

                                    // The first host label becomes the tenant and the rest the
                                    // domain. For example, host a.b.c gives tenant a and domain
                                    // b.c. A host without a dot clears both.
                                    if (url.Contains("."))
                                    {
                                        subdomain = url.Substring(0, url.IndexOf("."));
                                        talrarelSession.DomainName = url.Replace(subdomain + ".", "");
                                    }
                                    else
                                    {
                                        subdomain = string.Empty;
                                        talrarelSession.DomainName = string.Empty;
                                    }

                                    talrarelSession.TenantName = subdomain;
                                }
                            }
                            else
                            {
                                // Cancel or a blank entry clears both names, shows an error and
                                // waits two seconds. The viewer below still opens with the empty
                                // names.
                                talrarelSession.TenantName = string.Empty;
                                talrarelSession.DomainName = string.Empty;
                                DisplayToast("Invalid CaldanexOne Subdomain.", ToastType.Error);
                                await Task.Delay(TimeSpan.FromSeconds(2));

                            }
                        }
                    }
                    // Runs whether or not the prompt produced usable names.
                    AuthorizeCaldanexOneLogin();

                }
                else
                {
                    if (!dalConnectionProfile.GetDefaultProfile().IsCaldanexOne && !talrarelSession.IsCaldanexOneLogin)
                    {
                        HideMenu();
                    }

                    InitiateCaldanexLogin();

                    // As in OnAppearing, focus goes to the first empty field, but only when no
                    // biometric prompt is expected.
                    if (!bIsBiometricEnabled)
                    {
                        if (string.IsNullOrWhiteSpace(entryUserName.Text))
                        {
                            entryUserName.Focus();
                        }
                        else
                        {
                            entryPassword.Focus();
                        }
                    }
                }
            }
        }

        #region Change Password
        /// <summary>
        /// Builds and shows a popup with old, new and confirm fields. The Change handler checks the
        /// input, calls ChangePassword and then resets the login state in every outcome.
        /// </summary>
        void ShowChangePasswordPopup()
        {
            var LayoutMain = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300
            };

            var layoutTitle = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor),
                Padding = 10,
                Spacing = 10,
                Margin = 0
            };
            LayoutMain.Children.Add(layoutTitle);

            talrarelLabel labelRightTitle = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LabelType = LabelTypes.ItemTitle,
                Text = "Change Password",
                TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor)
            };
            layoutTitle.Children.Add(labelRightTitle);

            var layoutInputs = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 20,
                Spacing = 10,
                Margin = 0
            };
            LayoutMain.Children.Add(layoutInputs);

            talrarelEntry entryOldPassword = new talrarelEntry
            {
                IsPassword = true,
                Caption = "Old Password",
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_old_password",
                Padding = 0
            };
            layoutInputs.Children.Add(entryOldPassword);

            talrarelEntry entryNewPassword = new talrarelEntry
            {
                IsPassword = true,
                Caption = "New Password",
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_new_password",
                Padding = 0
            };
            layoutInputs.Children.Add(entryNewPassword);

            talrarelEntry entryConfirmPassword = new talrarelEntry
            {
                IsPassword = true,
                Caption = "Confirm New Password",
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_confirm_password",
                Padding = 0
            };
            layoutInputs.Children.Add(entryConfirmPassword);

            Grid gridButtons = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = 10,
                HeightRequest = 50
            };

            LayoutMain.Children.Add(gridButtons);

            talrarelButton buttonChangePassword = new talrarelButton
            {
                Text = "Change",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPrimary = true,
                FontAttributes = FontAttributes.Bold,
                AccessibilityID = "acc_id_btn_change_password",
                Padding = 0,
                Margin = 0
            };
            // Button and loading row share the single grid cell, as on the main form.
            gridButtons.Children.Add(buttonChangePassword, 0, 1, 0, 1);

            talrarelStackLayout layoutLoadingChangePassword = new talrarelStackLayout()
            {
                IsVisible = false,
                Padding = 10,
                Margin = 0,
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand

            };
            gridButtons.Children.Add(layoutLoadingChangePassword, 0, 1, 0, 1);

            ActivityIndicator activityIndicatorChangePassword = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            activityIndicatorChangePassword.Color = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);

            layoutLoadingChangePassword.Children.Add(activityIndicatorChangePassword);

            talrarelLabel labelLoadingChangePassword = new talrarelLabel()
            {
                Margin = 0,
                Text = Device.RuntimePlatform == Device.Android ? "CHANGING..." : "Changing...",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            labelLoadingChangePassword.FontSize = double.Parse(Theme.talrarelStyle.Button.Primary.FontSize, System.Globalization.CultureInfo.InvariantCulture);
            labelLoadingChangePassword.TextColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);
            labelLoadingChangePassword.FontAttributes = FontAttributes.Bold;
            layoutLoadingChangePassword.Children.Add(labelLoadingChangePassword);

            // The loading row appears before validation, and each failed check restores the button
            // text and hides the row again.
            buttonChangePassword.Clicked += async (sender, e) =>
            {
                buttonChangePassword.IsEnabled = false;
                buttonChangePassword.Text = "";
                layoutLoadingChangePassword.IsVisible = true;
                // The old password is compared with the session password from the last DoLogin,
                // not checked on the server.
                if (entryOldPassword.Text != talrarelSession.UserPassword)
                {
                    DisplayToast("Old password incorrect", ToastType.Error);
                    buttonChangePassword.IsEnabled = true;
                    buttonChangePassword.Text = "Change";
                    layoutLoadingChangePassword.IsVisible = false;
                    return;
                }
                // The checks run in a fixed order. For example, with a correct old "a1", new ""
                // and confirm "", the match and sameness checks pass and the blank check rejects
                // the input.
                if (entryNewPassword.Text != entryConfirmPassword.Text)
                {
                    DisplayToast("New password doesn't match", ToastType.Error);
                    buttonChangePassword.IsEnabled = true;
                    buttonChangePassword.Text = "Change";
                    layoutLoadingChangePassword.IsVisible = false;
                    return;
                }
                if (entryNewPassword.Text == entryOldPassword.Text)
                {
                    DisplayToast("New password can't be same as old password", ToastType.Error);
                    buttonChangePassword.IsEnabled = true;
                    buttonChangePassword.Text = "Change";
                    layoutLoadingChangePassword.IsVisible = false;
                    return;
                }
                if (string.IsNullOrWhiteSpace(entryNewPassword.Text) || string.IsNullOrWhiteSpace(entryConfirmPassword.Text))
                {
                    DisplayToast("New password can't be blank", ToastType.Error);
                    buttonChangePassword.IsEnabled = true;
                    buttonChangePassword.Text = "Change";
                    layoutLoadingChangePassword.IsVisible = false;
                    return;
                }
                // Only the new password is sent; the service call itself carries no old password.
                Dictionary<string, string> parameters = new Dictionary<string, string>()
                    {
                        { "NewPassword", entryNewPassword.Text }
                    };

                talrarelWebAPIService<string> obWebService = new talrarelWebAPIService<string>("ChangePassword");
                talrarelWebResponse<string> response = await obWebService.SendWebRequestAsync(parameters);

                // Only the exact lowercase "true" counts as success here; any other text is shown
                // as the error. A failed request shows no toast at all.
                if (response.IsSuccess)
                {
                    if (response.Response == "true")
                    {
                        DisplayToast("Password has been changed. Please login again.", ToastType.Success);
                    }
                    else
                    {
                        DisplayToast(response.Response, ToastType.Error);
                    }
                }

                if (popupViewChangePassword != null)
                {
                    ClosePopup(popupViewChangePassword);
                }

                // Whatever the result, the popup closes, the stored login and session credentials
                // are cleared and the form is unlocked with an empty password, so the user must
                // log in again.
                infoLogin = new LoginInfo();
                dalLoginInfo.DeleteAll();
                talrarelSession.UserName = null;
                talrarelSession.UserPassword = null;
                talrarelSession.IsLoginValid = false;
                talrarelSession.CurrentProfile = null;
                talrarelSession.IPAddress = null;
                ShowLoading = false;
                Util.PreventDoubleClick(buttonLogin, 0);
                iconConfig.IsEnabled = true;
                HideMenu();
                entryPassword.Text = "";
            };

            if (popupViewChangePassword != null)
            {
                ClosePopup(popupViewChangePassword);
            }
            popupViewChangePassword = ShowPopup(LayoutMain);

            // Shows the server's reset message saved by DoLogin alongside the popup.
            DisplayToast(sForcePasswordChangeMessage, ToastType.Information);
        }
        #endregion

        /// <summary>
        /// Copies the default tenant's domain and tenant names onto token profiles that lack them.
        /// Tenant records are then deleted when any exist for the session email or when a default
        /// tenant was found.
        /// </summary>
        void UpdateCaldanexOneTenantName()
        {
            CaldanexOneTenant tenant = dalConnectionProfile.GetDefaultCaldanexOneTenant();

            List<ConnectionProfile> profiles = dalConnectionProfile.GetCaldanexOneProfilesWithoutTenantName();

            if (tenant != null && profiles != null && profiles.Count > 0)
            {
                foreach (ConnectionProfile profile in profiles)
                {
                    profile.DomainName = tenant.DomainName;
                    profile.TenantName = tenant.TenantName;
                    dalConnectionProfile.Save(profile, true);
                }
            }

            List<CaldanexOneTenant> tenantProfiles = dalConnectionProfile.GetCaldanexOneTenantProfiles(talrarelSession.UserEmail);
            if ((tenantProfiles != null && tenantProfiles.Count > 0) || tenant != null)
            {
                dalConnectionProfile.DeleteCaldanexOneTenants();
            }
        }

        /// <summary>
        /// async void, and the whole body sits in a catch that swallows errors. It runs a scan only
        /// when biometrics are enabled and available and a stored login with a username exists.
        /// With bIsAlreadyLoggedIn false it continues into a login; with it true it completes a
        /// setup.
        /// </summary>
        async void CheckAndInitBiometric(bool bIsAlreadyLoggedIn = false)
        {
            try
            {
                if (bIsBiometricEnabled && bIsBiometricAvailable && infoLogin != null && !string.IsNullOrWhiteSpace(infoLogin.UserName))
                {
                    // A credential login replays the stored password through DoLogin, so one must
                    // exist. Token logins use the session tokens instead.
                    if (talrarelSession.IsCaldanexOneLogin || !string.IsNullOrWhiteSpace(infoLogin.Password))
                    {
                        // Waits 800 ms before scanning when the scan starts a login, but not when
                        // it follows an already completed login.
                        if (!bIsAlreadyLoggedIn)
                        {
                            await Task.Delay(800);
                        }
                        
                        ShowLoading = false;

                        if (bIsAlreadyLoggedIn)
                        {
                            talrarelConfigurations.BiometricDisplayMessage = "Use " + sBiometricAuthType + " for faster and easier access to your app." +
                                (string.IsNullOrWhiteSpace(talrarelConfigurations.BiometricSetupLocation) ? "" : " You can change this setting anytime from " + talrarelConfigurations.BiometricSetupLocation + ".");
                        }
                        else
                        {
                            talrarelConfigurations.BiometricDisplayMessage = "Log in using " + sBiometricAuthType + ".";
                        }

                        AuthenticationRequestConfiguration conf = new AuthenticationRequestConfiguration("Authentication", talrarelConfigurations.BiometricDisplayMessage);

                        // No cancellation token here, unlike the 500 ms probe in OnAppearing, so
                        // the prompt stays until the user or the system ends it.
                        FingerprintAuthenticationResult result = await CrossFingerprint.Current.AuthenticateAsync(conf);

                        if (result.Authenticated)
                        {
                            bIsBiometricAuthenticated = true;
                            if (infoLogin != null && !string.IsNullOrWhiteSpace(infoLogin.UserName))
                            {
                                ShowLoading = true;

                                // Any successful scan stores "true", so accepting the setup
                                // question and passing the scan is what switches biometrics on.
                                dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "true");
                                entryUserName.Text = infoLogin.UserName;

                                if (bIsAlreadyLoggedIn)
                                {
                                    OnAuthenticationSuccess(this, new EventArgs());
                                }
                                else
                                {
                                    // A token login continues only when both ID and access tokens
                                    // are present; otherwise the scan ends with the loading state
                                    // still shown.
                                    if (talrarelSession.IsCaldanexOneLogin)
                                    {
                                        if (!string.IsNullOrWhiteSpace(talrarelSession.ID_Token) && !string.IsNullOrWhiteSpace(talrarelSession.Access_Token))
                                        {
                                            DoLoginCaldanexOne();
                                        }
                                    }
                                    else
                                    {
                                        DoLogin(infoLogin.UserName, infoLogin.Password);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Trace of the failure cases. Canceled status or a "cancel" message
                            // with another status shows nothing. Any other failure shows a
                            // warning, with a default text when the plugin gives none, and
                            // NotAvailable also turns biometrics off.
                            bIsBiometricAuthenticated = false;
                            if (result.Status != FingerprintAuthenticationResultStatus.Canceled && result.ErrorMessage?.ToLower() != "cancel")
                            {
                                if (result.Status == FingerprintAuthenticationResultStatus.NotAvailable)
                                {
                                    bIsBiometricAvailable = false;
                                    bIsBiometricEnabled = false;
                                    iconBiometric.IsVisible = bIsBiometricEnabled && bIsBiometricAvailable;
                                }

                                if (string.IsNullOrEmpty(result.ErrorMessage))
                                {
                                    result.ErrorMessage = "Biometrics unavailable";
                                }

                                DisplayToast(result.ErrorMessage, ToastType.Warning);
                            }
                            else if ((result.Status == FingerprintAuthenticationResultStatus.Failed && result.ErrorMessage?.ToLower() == "cancel") && bIsAlreadyLoggedIn)
                            {
                                // A Failed status whose message is "cancel", in any case, during
                                // setup counts as declining. It stores "false", deletes the stored
                                // login and still raises success, because the user is already
                                // logged in.
                                dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                                dalLoginInfo.DeleteAll();
                                OnAuthenticationSuccess(this, new EventArgs());
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Accepts either a full URL or a bare subdomain and leaves the parsed result in
        /// uriCaldanexOne. It returns true only when one interpretation produced a URI. Blank input
        /// and exceptions give false.
        /// </summary>
        bool ValidateCaldanexOneURLOrSubdomain(string caldanexOneURLOrSubdomain)
        {
            bool isValid = false;
            bool isUrl = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(caldanexOneURLOrSubdomain))
                {
                    //1. Check if full URL is passed.
                    isUrl = Uri.TryCreate(caldanexOneURLOrSubdomain.ToLower(), UriKind.RelativeOrAbsolute, out uriCaldanexOne);
                    // RelativeOrAbsolute parsing accepts a bare word such as a subdomain as a
                    // relative URI, so the real URL test is the next one. The input must contain
                    // "identityhub" in any case and at least one dot; splitting on "." gives at
                    // least two parts exactly when a dot is present.
                    if (isUrl)
                    {
                        string[] strARUrlName = caldanexOneURLOrSubdomain.Split(".");
                        if (caldanexOneURLOrSubdomain.ToLower().Contains("identityhub") && strARUrlName.Count() >= 2)
                        {
                            isUrl = true;
                        }
                        else
                        {
                            isUrl = false;
                        }
                    }

                    //2. Check if CaldanexOne Subdomain is passed.
                    bool isSubdomain = false;
                    if (!isUrl && !string.IsNullOrWhiteSpace(caldanexOneURLOrSubdomain))
                    {
                        // A bare subdomain is trimmed, wrapped as an https host under the fixed
                        // suffix and lowercased. For example, " Tenant1 " yields a host starting
                        // with "tenant1.", which CreateLoginProfile splits into tenant "tenant1"
                        // and the suffix as the domain.
                        isSubdomain = Uri.TryCreate(("https://" + caldanexOneURLOrSubdomain.Trim() + ".identityhub.example").ToLower(), UriKind.RelativeOrAbsolute, out uriCaldanexOne);
                    }

                    if ((isUrl || isSubdomain) && uriCaldanexOne != null)
                    {
                        isValid = true;
                    }
                    else
                    {
                        isValid = false;
                    }
                }
            }
            catch
            {
            }
            // A failed parse leaves uriCaldanexOne null, since TryCreate sets its out value to
            // null on failure.
            return isValid;
        }
    }
}
