using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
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
    /// Subclasses provide the header view, the info content and handlers for the two authentication
    /// events. DoLogin runs its post-login steps only when OnAuthenticationSuccess has a
    /// subscriber.
    /// </summary>
    public abstract class talrarelLoginGalmeBexPage : talrarelBaseContentPage3
    {
        /// <summary>
        /// Sent as the APIToken parameter in every AuthenticateUser request that DoLogin builds,
        /// together with the credentials or the ID token.
        /// </summary>
        readonly string sAPIToken = "YOUR_API_TOKEN";

        readonly Controls.talrarelIcon iconConfig;
        readonly Controls.talrarelIcon iconInfo;

        readonly Controls.talrarelIcon iconUserName;
        readonly Controls.talrarelIcon iconPassword;
        readonly Controls.talrarelIcon iconBiometric;

        readonly Controls.talrarelEntry entryUserName;
        readonly Controls.talrarelEntry entryPassword;

        readonly Controls.talrarelBoxView boxViewUserName;
        readonly Controls.talrarelBoxView boxViewPassword;

        readonly Controls.talrarelCheckBox checkBoxRememberMe;

        readonly Controls.talrarelButton buttonLogin;

        readonly Controls.talrarelLabel labelLoading;
        readonly Controls.talrarelLabel labelRememberMe;

        readonly ActivityIndicator activityIndicator;

        /// <summary>
        /// Stays null until the first CaldanexOne authorization and is replaced each time
        /// AuthorizeCaldanexOneLogin runs, which is why every use outside that method goes through
        /// the null-conditional operator.
        /// </summary>
        talrarelCaldanexOneViewer oneViewer;

        readonly Grid gridContent;
        readonly Grid gridButtonLogin;
        readonly ScrollView scrollViewTop;

        readonly Controls.talrarelStackLayout layoutMain;
        readonly Controls.talrarelStackLayout layoutTop;
        readonly Controls.talrarelStackLayout layoutBottom;
        readonly Controls.talrarelStackLayout layoutLogin;
        readonly Controls.talrarelStackLayout layoutCaldanexOne;
        readonly Controls.talrarelStackLayout layoutUserName;
        readonly Controls.talrarelStackLayout layoutPassword;
        readonly Controls.talrarelStackLayout layoutLoading;
        readonly Controls.talrarelStackLayout layoutRememberMe;
        readonly Controls.talrarelStackLayout layoutVersion;

        readonly Controls.talrarelFrame frameHeader;

        /// <summary>
        /// Set only when OnAppearing shows the processing layout for a stored CaldanexOne login.
        /// DoLogin passes it to ClosePopup on both the success and the failure path, so it can
        /// still be null at that point.
        /// </summary>
        private View popupView;
        readonly talrarelInfoPage pageInfo;

        /// <summary>
        /// Serves as the page's BindingContext. Both entries bind their Text to its Username and
        /// Password, and CanLogin uses the status code it returns to choose between logging in and
        /// showing an error toast.
        /// </summary>
        readonly talrarelLoginCredentials credentialsLogin;

        /// <summary>
        /// Loaded from storage in OnAppearing and replaced by the saved record in DoLogin.
        /// CheckAndInitBiometric reads the stored username and password from here, so it needs a
        /// loaded record before it can do anything.
        /// </summary>
        private LoginInfo infoLogin;
        /// <summary>
        /// The global biometric user setting. Null means the user has not yet chosen, and this
        /// decides both the silent probe in OnAppearing and the "set up biometrics?" question after
        /// a successful login.
        /// </summary>
        private UserSettings userSetting;

        public event EventHandler OnAuthenticationSuccess;
        /// <summary>
        /// Raised with the server's error message when authentication fails, with a fixed message
        /// when CaldanexOne sign-in is cancelled, and with the viewer's message when the viewer
        /// reports an error.
        /// </summary>
        public event EventHandler<AuthEventArgs> OnAuthenticationFailure;

        public View LoginHeader
        {
            set { frameHeader.Content = value; }
        }

        public string LoadingText
        {
            get { return labelLoading.Text; }
            set { labelLoading.Text = value; }
        }

        public bool ShowLoading
        {
            get { return layoutLoading.IsVisible; }
            set
            {
                // The button text is saved before it is blanked, so that it can be restored later.
                // For example, with text "Sign in", setting true saves "Sign in" and clears the
                // button. Setting false then finds the text empty, keeps the saved value and shows
                // "Sign in" again. If no text was ever saved, "Login" is used.
                sButtonLoginText = string.IsNullOrEmpty(buttonLogin.Text) ? sButtonLoginText : buttonLogin.Text;

                // The spinner layout shares the button's grid cell, so the label is cleared while
                // loading to let the indicator show cleanly over the button.
                buttonLogin.Text = value ? "" : string.IsNullOrEmpty(sButtonLoginText) ? "Login" : sButtonLoginText;
                buttonLogin.IsEnabled = !value;
                // The settings and info icons are disabled together with the button, so the
                // profile cannot be changed while a request is running.
                iconConfig.IsEnabled = !value;
                iconInfo.IsEnabled = !value;

                layoutLoading.IsVisible = value;
            }
        }

        public Controls.talrarelLabel Version { get; }
        public Controls.talrarelLabel FrameworkVersion { get; }
        public Controls.talrarelLabel ProfileName { get; }

        public View Information
        {
            get { return pageInfo.Content; }
            set
            {
                // Setting a non-null view shows the info icon and attaches a tap handler that
                // animates the icon and then pushes pageInfo, which wraps the given view.
                pageInfo.Content = value;

                if (value != null)
                {
                    iconInfo.IsVisible = true;
                    iconInfo.IconClicked += async (object io, EventArgs ie) =>
                    {
                        await Utils.talrarelAnimations.TapAnimations(iconInfo, 100);
                        await Navigation.PushAsync(pageInfo);
                    };
                }
            }
        }

        public bool ShowSettings
        {
            get { return iconConfig.IsVisible; }
            set
            {
                iconConfig.IsVisible = value;
            }
        }

        /// <summary>
        /// Backing store for BackgroundImageSource, with an empty string as the default. The
        /// constructor reads it once, and the setter pushes every later non-empty value to
        /// OverlayBackgroundImage.
        /// </summary>
        private static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(string), typeof(string), "", BindingMode.TwoWay);

        public string BackgroundImageSource
        {
            get { return (string)GetValue(BackgroundImageSourceProperty); }
            set
            {
                SetValue(BackgroundImageSourceProperty, value);

                if (!string.IsNullOrEmpty(value))
                {
                    OverlayBackgroundImage.Source = value.Contains("http://") || value.Contains("https://") ? ImageSource.FromUri(new Uri(value)) : value;
                }
            }
        }
        public Controls.talrarelImage OverlayBackgroundImage { get; }

        public string UsernamePlaceholder
        {
            get { return entryUserName.Placeholder; }
            set { entryUserName.Placeholder = value; }
        }

        public string PasswordPlaceholder
        {
            get { return entryPassword.Placeholder; }
            set { entryPassword.Placeholder = value; }
        }

        public string Username
        {
            set { entryUserName.Text = value; }
        }

        public string Password
        {
            set { entryPassword.Text = value; }
        }

        public TextAlignment UsernameTextAlignment
        {
            get { return entryUserName.HorizontalTextAlignment; }
            set { entryUserName.HorizontalTextAlignment = value; }
        }

        public TextAlignment PasswordTextAlignment
        {
            get { return entryPassword.HorizontalTextAlignment; }
            set { entryPassword.HorizontalTextAlignment = value; }
        }

        public string LoginButtonText
        {
            get { return buttonLogin.Text; }
            set { buttonLogin.Text = value; }
        }

        public Color LoginButtonBackground
        {
            set { buttonLogin.BackgroundColor = value; }
        }

        public Color LoginButtonTextColor
        {
            set { buttonLogin.TextColor = value; }
        }

        public Color TextColor
        {
            set
            {
                entryUserName.TextColor = value;
                entryPassword.TextColor = value;
                labelRememberMe.TextColor = value;
            }
        }

        public Color IconColor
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

        /// <summary>
        /// When this is anything other than None, its integer value is sent as the UserType
        /// parameter of the authentication request.
        /// </summary>
        public RentCaféUserTypes RentCaféUserType { get; set; }

        /// <summary>
        /// Starts out Unknown and is set from the device on each appearance, but only when
        /// biometrics are enabled in the app configuration.
        /// </summary>
        FingerprintAvailability fingerprintAvailability = FingerprintAvailability.Unknown;
        readonly talrarelLoginInfoDAL dalLoginInfo = new talrarelLoginInfoDAL();
        readonly talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();

        /// <summary>
        /// Created in OnAppearing. DoLogin and CheckAndInitBiometric use it later, so both rely on
        /// the page having appeared at least once.
        /// </summary>
        talrarelUserSettingsDAL dalUserSettings;
        /// <summary>
        /// True only when the stored biometric setting parses as true, or after the user accepts
        /// biometric setup. OnAppearing forces it to false when there is no stored login to reuse.
        /// </summary>
        bool bIsBiometricEnabled;
        /// <summary>
        /// Reflects what the device reported on the last probe. A NotAvailable result from any
        /// prompt turns it off and hides the biometric icon.
        /// </summary>
        bool bIsBiometricAvailable;
        /// <summary>
        /// Set once a biometric prompt succeeds. It stops DoLogin from asking again when the login
        /// itself was started by a biometric success.
        /// </summary>
        bool bIsBiometricAuthenticated;
        AuthenticationType authenticationType;
        /// <summary>
        /// Text shown in prompts, for example "Face ID" or "Fingerprint/Face recognition". It is
        /// chosen from the authentication type and the platform reported in OnAppearing.
        /// </summary>
        string sBiometricAuthType = string.Empty;
        private string sButtonLoginText = "";

        public talrarelLoginGalmeBexPage(string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            // The base page's title and icon are hidden because frameHeader, which LoginHeader
            // fills, takes their place.
            PageTitle.IsVisible = false;
            PageIcon.IsVisible = false;

            // The app is initialized and this instance is registered as the login page before any
            // control is built, because later theme and configuration lookups in the constructor
            // read global configuration.
            talrarelConfigurations.InitializeApp();
            talrarelConfigurations.LoginPage = this;

            Title = "Login";

            credentialsLogin = new talrarelLoginCredentials();
            pageInfo = new talrarelInfoPage();

            // Must be set before the entries are created, so that their bindings resolve against
            // the credentials object.
            BindingContext = credentialsLogin;

            gridContent = new Grid()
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
                },
            };

            SetContent(gridContent);

            // The background image starts out empty because the bindable property still holds its
            // empty default at this point. Later values arrive through the BackgroundImageSource
            // setter.
            OverlayBackgroundImage = new Controls.talrarelImage()
            {
                Aspect = Aspect.AspectFill,
                Source = string.IsNullOrEmpty(BackgroundImageSource) ? "" : BackgroundImageSource.Contains("http://") || BackgroundImageSource.Contains("https://") ? ImageSource.FromUri(new Uri(BackgroundImageSource)) : BackgroundImageSource
            };

            // The image and layoutMain share cell 0,0, with the image added first, so the image is
            // drawn behind the whole form.
            gridContent.Children.Add(OverlayBackgroundImage, 0, 0);

            layoutMain = new Controls.talrarelStackLayout()
            {
                Padding = 0,
                Spacing = 0
            };

            gridContent.Children.Add(layoutMain, 0, 0);

            scrollViewTop = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            layoutMain.Children.Add(scrollViewTop);

            layoutTop = new Controls.talrarelStackLayout()
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            scrollViewTop.Content = layoutTop;

            // The login form has a fixed width of 300 and is centred both ways inside the
            // scrollable top area, so it stays narrow on tablets.
            layoutLogin = new Controls.talrarelStackLayout()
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

            frameHeader = new Controls.talrarelFrame()
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            layoutLogin.Children.Add(frameHeader);

            layoutUserName = new Controls.talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            layoutLogin.Children.Add(layoutUserName);

            entryUserName = new Controls.talrarelEntry()
            {
                Placeholder = "Username",
                CaptionPosition = Controls.talrarelBaseInput.CaptionPositions.CaptionOff,
                InputType = Controls.talrarelEntry.talrarelInputType.Email,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsBorderLess = true,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_username",
                Padding = 0
            };

            // Binding the text to credentialsLogin.Username lets CanLogin check whatever the user
            // typed. Username and password assignments made in code pass through the same entries.
            entryUserName.SetBinding(Controls.talrarelEntry.TextProperty, nameof(credentialsLogin.Username));
            layoutUserName.Children.Add(entryUserName);

            iconUserName = new Controls.talrarelIcon("FontAwesome_Pro_Regular.otf")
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

            // Every icon in the form is sized to twice the entry's font size, so that icons keep
            // their size relative to the text under any theme.
            iconUserName.IconSize = entryUserName.FontSize * 2;
            iconUserName.IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption);

            layoutUserName.Children.Add(iconUserName);

            boxViewUserName = new Controls.talrarelBoxView()
            {
                DisplayType = Controls.talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = new Thickness(0, 0, 0, 10)
            };

            layoutLogin.Children.Add(boxViewUserName);

            layoutPassword = new Controls.talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            layoutLogin.Children.Add(layoutPassword);

            entryPassword = new Controls.talrarelEntry()
            {
                IsPassword = true,
                Placeholder = "Password",
                CaptionPosition = Controls.talrarelBaseInput.CaptionPositions.CaptionOff,
                InputType = Controls.talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsBorderLess = true,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_password",
                Padding = 0
            };

            entryPassword.SetBinding(Controls.talrarelEntry.TextProperty, nameof(credentialsLogin.Password));
            layoutPassword.Children.Add(entryPassword);

            // Starts hidden. OnAppearing shows it only when biometrics are both enabled and
            // available, and tapping it starts a biometric login.
            iconBiometric = new Controls.talrarelIcon("FontAwesome_Pro_Regular.otf")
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

            iconPassword = new Controls.talrarelIcon("FontAwesome_Pro_Regular.otf")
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

            boxViewPassword = new Controls.talrarelBoxView()
            {
                DisplayType = Controls.talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = new Thickness(0, 0, 0, 10)
            };

            layoutLogin.Children.Add(boxViewPassword);

            layoutRememberMe = new Controls.talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0
            };

            layoutLogin.Children.Add(layoutRememberMe);

            checkBoxRememberMe = new Controls.talrarelCheckBox()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                IsCaptionVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                AccessibilityID = "acc_id_chk_remember_me"
            };

            layoutRememberMe.Children.Add(checkBoxRememberMe);

            // The label is a separate control from the checkbox. The tap recognizer below makes a
            // tap on the text toggle the checkbox as well.
            labelRememberMe = new TALRAREL.Mobile.Controls.talrarelLabel()
            {
                Text = "Remember Me",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
                Margin = 0
            };

            labelRememberMe.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);

            layoutRememberMe.Children.Add(labelRememberMe);

            TapGestureRecognizer tapRememberMe = new TapGestureRecognizer();

            tapRememberMe.Tapped += (object o, EventArgs e) =>
            {
                checkBoxRememberMe.IsChecked = !checkBoxRememberMe.IsChecked;
            };

            labelRememberMe.GestureRecognizers.Add(tapRememberMe);

            gridButtonLogin = new Grid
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

            layoutLogin.Children.Add(gridButtonLogin);

            buttonLogin = new Controls.talrarelButton()
            {
                Text = "Login",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPrimary = true,
                FontAttributes = FontAttributes.Bold,
                AccessibilityID = "acc_id_btn_login",
                Padding = 0,
                Margin = 0,
            };

            // The button and layoutLoading go into the same single grid cell. ShowLoading switches
            // between them by blanking the button and making the spinner row visible.
            gridButtonLogin.Children.Add(buttonLogin, 0, 0);

            layoutLoading = new Controls.talrarelStackLayout()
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

            // Android shows the loading label in capitals, and other platforms in title case.
            labelLoading = new Controls.talrarelLabel
            {
                Margin = 0,
                Text = Device.RuntimePlatform == "Android" ? "AUTHENTICATING..." : "Authenticating...",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The theme stores font size as a string, so it is parsed with the invariant culture
            // to read a value such as "16.5" the same way in every device locale. A value that
            // cannot be parsed throws here and stops construction.
            labelLoading.FontSize = double.Parse(Theme.talrarelStyle.Button.Primary.FontSize, System.Globalization.CultureInfo.InvariantCulture);
            labelLoading.TextColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);
            labelLoading.FontAttributes = FontAttributes.Bold;

            layoutLoading.Children.Add(labelLoading);

            //----CALDANEX ONE------
            layoutCaldanexOne = new Controls.talrarelStackLayout()
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Sibling of layoutLogin inside layoutTop. AuthorizeCaldanexOneLogin shows this
            // container and hides the form, and InitiateCaldanexLogin does the reverse.
            layoutTop.Children.Add(layoutCaldanexOne);

            layoutBottom = new Controls.talrarelStackLayout()
            {
                Padding = new Thickness(15, 7, 15, 7),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Theme.GetColor("50%Black")
            };

            // The footer is added as a separate content layer, not inside the scroll view, so it
            // stays visible. OnSizeAllocated uses its measured height to adjust layoutTop.
            AddLayer(layoutBottom, LayerType.ContentLayer);

            //----VERSION----
            layoutVersion = new Controls.talrarelStackLayout()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            layoutBottom.Children.Add(layoutVersion);

            // Shows the app's own version from Xamarin.Essentials. FrameworkVersion below shows
            // the version of the assembly that contains talrarelLoginPage.
            Version = new TALRAREL.Mobile.Controls.talrarelLabel()
            {
                Margin = 0,
                Text = Xamarin.Essentials.AppInfo.Version.ToString(),
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.SmallText
            };

            Version.TextColor = Color.White;

            layoutVersion.Children.Add(Version);

            FrameworkVersion = new TALRAREL.Mobile.Controls.talrarelLabel()
            {
                Margin = 0,
                Text = Util.GetAssemblyVersion(typeof(talrarelLoginPage)),
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.TinyText
            };

            FrameworkVersion.TextColor = Color.White;

            layoutVersion.Children.Add(FrameworkVersion);

            // Left empty here. OnAppearing fills it with the default profile's alias, or with the
            // tenant name for a CaldanexOne login that has no default profile.
            ProfileName = new TALRAREL.Mobile.Controls.talrarelLabel()
            {
                Margin = 0,
                Text = "",
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.SmallText,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            ProfileName.TextColor = Color.White;

            layoutBottom.Children.Add(ProfileName);

            iconConfig = new TALRAREL.Mobile.Controls.talrarelIcon("FontAwesome_Pro_Regular.otf")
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

            iconInfo = new TALRAREL.Mobile.Controls.talrarelIcon("FontAwesome_Pro_Regular.otf")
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
            //--------


            entryUserName.Completed += (object sender, System.EventArgs args) =>
            {
                // On Android the keyboard is dismissed explicitly before focus moves, and the
                // Focused handler below shows it again for the password entry.
                if (Device.RuntimePlatform == "Android")
                {
                    DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
                }

                entryPassword.Focus();
            };

            if (Device.RuntimePlatform == "Android")
            {
                entryPassword.Focused += (object a, FocusEventArgs c) =>
                {
                    DependencyService.Get<IForceKeyboardDismissalService>().ShowKeyboard();
                };
            }

            entryPassword.Completed += (object sender, System.EventArgs args) =>
            {
                if (Device.RuntimePlatform == "Android")
                {
                    DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
                }

                // Pressing the keyboard's completion key in the password entry has the same effect
                // as tapping the login button.
                CanLogin();
            };

            iconBiometric.IconClicked += (object sender, EventArgs args) =>
            {
                CheckAndInitBiometric();
            };

            iconPassword.IconClicked += (object sender, EventArgs args) =>
            {
                // Toggles masking and keeps the icon in step, with "visibility off" meaning the
                // password is hidden. Focus is put back so the user can go on typing.
                entryPassword.IsPassword = !entryPassword.IsPassword;
                iconPassword.Icon = entryPassword.IsPassword ? IconSet.md_Visibility_Off : IconSet.md_Visibility;
                entryPassword.Focus();
            };

            // Both remember options show the checkbox and start it checked, while None hides it.
            // Any other option value leaves the checkbox as constructed. OnAppearing later
            // overwrites the checked state from the stored login.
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

            buttonLogin.Clicked += (object sender, EventArgs args) =>
            {
                // Util.PreventDoubleClick is applied before validation, so a second quick tap
                // cannot start a parallel login.
                Util.PreventDoubleClick(buttonLogin);
                CanLogin();
            };

            if (string.IsNullOrWhiteSpace(talrarelConfigurations.AppVersion))
            {
                // Falls back to the version of the concrete subclass's assembly, because GetType
                // returns the runtime type and not this abstract base.
                talrarelConfigurations.AppVersion = Util.GetAssemblyVersion(this.GetType());
            }

            iconConfig.IconClicked += (object sender, EventArgs args) =>
            {
                // The icon is disabled on the first tap so that repeated taps push only one
                // settings page. OnAppearing enables it again when the user comes back.
                iconConfig.IsEnabled = false;
                Navigation.PushAsync(new talrarelAddUserProfileGalmeBex(this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
            };
        }

        #region --- Events ----
        /// <summary>
        /// Runs on every appearance and is also called directly by the CaldanexOne handlers to
        /// restart the flow. Being async void, any exception after an await is caught only by the
        /// try blocks inside it. The order matters: the profile is resolved first, then the
        /// biometric setting and stored login, then session restore and any automatic login.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            iconConfig.IsEnabled = true;

            talrarelNavigationPage.SetHasNavigationBar(this, false);
            talrarelConfigurations.LoginPage = this;
            // Raises a change notification named "BackgroundImage" each time the page appears.
            OnPropertyChanged("BackgroundImage");
            
            buttonLogin.IsEnabled = true;
            
            try
            {
                // Must run first. It creates a default profile if none exists and either starts
                // CaldanexOne authorization or shows the username and password form. At that
                // moment bIsBiometricEnabled still holds the value from the previous appearance.
                CreateLoginProfile();

                if (dalConnectionProfile.GetDefaultProfile() != null)
                {
                    ProfileName.Text = dalConnectionProfile.GetDefaultProfile().Alias;
                }
                else
                {
                    ProfileName.Text = talrarelSession.IsCaldanexOneLogin ? talrarelSession.TenantName : "";
                }

                if (talrarelSession.IsCaldanexOneLogin || (dalConnectionProfile.GetDefaultProfile() != null && dalConnectionProfile.GetDefaultProfile().IsCaldanexOne))
                {
                    // The CaldanexOne viewer is pushed down by twice the status bar height,
                    // because the page hides the navigation bar.
                    layoutCaldanexOne.Margin = new Thickness(0, talrarelConfigurations.StatusBarHeight*2, 0, 0);
                }

                dalUserSettings = new talrarelUserSettingsDAL();
                userSetting = dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);

                if (userSetting != null)
                {
                    // Parsing leaves the flag false for any value other than "true" or "false".
                    // When the setting is missing, the flag keeps its previous value in this page
                    // instance.
                    bool.TryParse(userSetting.SettingValue.ToLower(), out bIsBiometricEnabled);
                }

                infoLogin = dalLoginInfo.GetLoginInfo();

                // Without biometrics, a stored password login keeps only its username, password
                // and RememberMe. Tokens, token times and cookies are blanked and saved, and the
                // record is reloaded so that later steps see the trimmed copy.
                if (!bIsBiometricEnabled && infoLogin != null && infoLogin.IsCaldanexOneLogin == false)
                {
                    infoLogin.ID_Token = "";
                    infoLogin.Access_Token = "";
                    infoLogin.Access_Token_Start_Time = null;
                    infoLogin.Access_Token_End_Time = null;
                    infoLogin.Refresh_Token = "";
                    infoLogin.CaldanexOneCookies = "";
                    dalLoginInfo.Save(infoLogin);

                    infoLogin = dalLoginInfo.GetLoginInfo();
                }
                else if(!bIsBiometricEnabled && dalConnectionProfile.GetDefaultProfile() != null && infoLogin != null && infoLogin.IsCaldanexOneLogin == true)
                {
                    // A stored CaldanexOne login without biometrics will be re-authorized through
                    // the viewer, so a processing popup covers the page. DoLogin closes it when
                    // authentication finishes.
                    popupView = ShowPopup(Util.GetProcessingLayout("Authenticating..."));
                }

                try
                {
                    // The device is probed only when the app enables biometrics and the user has
                    // either not chosen yet or chose true. An explicit "false" setting skips the
                    // whole block and leaves the icon hidden.
                    if (talrarelConfigurations.IsBiometricEnabled && (userSetting == null || (userSetting != null && bIsBiometricEnabled == true)))
                    {
                        if (infoLogin == null)
                        {
                            // With no stored login there is nothing to unlock, so the icon stays
                            // hidden. Availability is still detected, so DoLogin can offer setup
                            // after a manual login.
                            bIsBiometricEnabled = false;
                        }

                        authenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
                        fingerprintAvailability = await CrossFingerprint.Current.GetAvailabilityAsync(false);

                        switch (authenticationType)
                        {
                            case AuthenticationType.Fingerprint:
                                if (fingerprintAvailability == FingerprintAvailability.Available)
                                {
                                    bIsBiometricAvailable = true;
                                    iconBiometric.Icon = IconSet.md_Fingerprint;
                                    sBiometricAuthType = Device.RuntimePlatform == "iOS" ? "Touch ID" : "Fingerprint/Face recognition";

                                    if (Device.RuntimePlatform == "Android" && talrarelConfigurations.bIsAndroidFacialRecognitionAvailable)
                                    {
                                        sBiometricAuthType = "Fingerprint/Face recognition";
                                    }
                                }
                                else
                                {
                                    bIsBiometricAvailable = false;
                                    sBiometricAuthType = "";
                                }
                                break;
                            case AuthenticationType.Face:
                                // For a face-based type, the flags and label change only when the
                                // device reports Available, so an unavailable face sensor leaves
                                // the values from an earlier probe in place.
                                if (fingerprintAvailability == FingerprintAvailability.Available)
                                {
                                    bIsBiometricAvailable = true;
                                    iconBiometric.Icon = IconSet.md_Face;
                                    sBiometricAuthType = Device.RuntimePlatform == "iOS" ? "Face ID" : "Facial Recognition";
                                }
                                break;
                            case AuthenticationType.None:
                                bIsBiometricAvailable = false;
                                sBiometricAuthType = "";
                                break;
                        }

                        // Runs only before the user has chosen. The prompt is cancelled after 500
                        // ms, so it works as a probe: a NotAvailable result turns biometrics off,
                        // and any other result changes nothing.
                        if (bIsBiometricEnabled && bIsBiometricAvailable && userSetting == null)
                        {
                            AuthenticationRequestConfiguration conf = new AuthenticationRequestConfiguration("Authentication", talrarelConfigurations.BiometricDisplayMessage);
                            FingerprintAuthenticationResult res = await CrossFingerprint.Current.AuthenticateAsync(conf, new CancellationTokenSource(TimeSpan.FromMilliseconds(500)).Token);

                            if (res != null && res.Authenticated == false && res.Status == FingerprintAuthenticationResultStatus.NotAvailable)
                            {
                                bIsBiometricAvailable = false;
                                bIsBiometricEnabled = false;
                                iconBiometric.IsVisible = bIsBiometricEnabled && bIsBiometricAvailable;
                            }
                        }

                        iconBiometric.IsVisible = bIsBiometricEnabled && bIsBiometricAvailable;
                    }
                }
                catch
                {
                }               

                if (infoLogin != null)
                {
                    // The stored login is copied into the shared session before any automatic
                    // login, because DoLogin and the CaldanexOne viewer read credentials and
                    // tokens from talrarelSession and not from the entries.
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
                        // Cookies are stored as one string in LoginInfo and turned back into a
                        // collection for the session. DoLogin does the reverse with
                        // ToCookieString.
                        talrarelSession.CaldanexOneCookies = infoLogin.CaldanexOneCookies.ToCookieCollection();

                        if (infoLogin.RememberMe && talrarelConfigurations.LoginOption == LoginOptions.RememberPasswordAndAutoLogin)
                        {
                            // CaldanexOne auto-login passes empty credentials. DoLogin then sends
                            // the restored ID token as the AccessToken parameter.
                            DoLogin("", "");
                        }
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(entryUserName.Text))
                        {
                            entryUserName.Focus();
                        }
                        else
                        {
                            entryPassword.Focus();
                        }

                        switch (talrarelConfigurations.LoginOption)
                        {
                            case LoginOptions.None:
                                break;
                            case LoginOptions.RememberPassword:
                                // A LoginExpireInDays of 0 turns expiry off. For example, a record
                                // saved 10 days ago with a limit of 7 and RememberMe set is
                                // deleted, and the user sees a toast. Records without RememberMe
                                // are never expired here and are never pre-filled either.
                                if ((DateTime.Now - infoLogin.ModifiedOn).TotalDays >= talrarelConfigurations.LoginExpireInDays && talrarelConfigurations.LoginExpireInDays != 0 && infoLogin.RememberMe==true)
                                {
                                    dalLoginInfo.DeleteAll();
                                    DisplayToast("Local session expired. Please login again.", Controls.ToastType.Information, "", false);
                                }
                                else
                                {
                                    if (infoLogin.RememberMe == true)
                                    {
                                        entryUserName.Text = infoLogin.UserName;
                                        entryPassword.Text = infoLogin.Password;
                                    }

                                    // In this mode a biometric prompt is offered after an 800 ms
                                    // delay, and a successful prompt logs in with the stored
                                    // username and password.
                                    if (bIsBiometricEnabled)
                                    {
                                        CheckAndInitBiometric(false);
                                    }
                                }
                                break;
                            case LoginOptions.RememberPasswordAndAutoLogin:
                                if ((DateTime.Now - infoLogin.ModifiedOn).TotalDays >= talrarelConfigurations.LoginExpireInDays && talrarelConfigurations.LoginExpireInDays != 0 && infoLogin.RememberMe == true)
                                {
                                    dalLoginInfo.DeleteAll();
                                    DisplayToast("Local session expired. Please login again.", Controls.ToastType.Information, "", false);
                                }
                                else
                                {
                                    if (infoLogin.RememberMe == true)
                                    {
                                        entryUserName.Text = infoLogin.UserName;
                                        entryPassword.Text = infoLogin.Password;
                                    }

                                    // Auto-login runs only when both remembered values are
                                    // non-blank and RememberMe is set. An expired record takes the
                                    // branch above and never reaches this point.
                                    if (!string.IsNullOrWhiteSpace(infoLogin.UserName) && !string.IsNullOrWhiteSpace(infoLogin.Password) && infoLogin.RememberMe==true)
                                    {
                                        DoLogin(infoLogin.UserName, infoLogin.Password);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Only the exception message is logged. The page stays as it was, so a failure
                // here can leave the form without focus or filled values.
                talrarelDatabaseLogging.SaveLog(exc.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Page padding is reset on every layout pass. The top area then gets a negative top
            // padding equal to the footer's height, for example -48 for a 48-unit footer, which
            // shifts the centred form up by that amount.
            Padding = 0;

            if (layoutTop != null && layoutBottom != null)
            {
                layoutTop.Padding = new Thickness(0, -layoutBottom.Height, 0, 0);
            }
        }
        #endregion

        private void CanLogin()
        {
            // A return of 0 starts DoLogin with the entry texts, 1 means missing credentials, and
            // 2 means a missing or incomplete default profile, which is also shown in the toast
            // title as "Setup - Level:2". Any other code does nothing.
            if (credentialsLogin != null)
            {
                var res = credentialsLogin.CanLogin();

                switch (res)
                {
                    case 0:
                        DoLogin(entryUserName.Text, entryPassword.Text);
                        break;
                    case 1:
                        DisplayToast("Please enter Username and Password", ToastType.Error, "Security");
                        break;
                    case 2:
                        DisplayToast("Default Profile not set or is incomplete.", ToastType.Error, "Setup - Level:" + res.ToString().Trim());
                        break;
                }
            }
        }

        private async void DoLogin(string userName, string password)
        {
            try
            {
                string sUserName = "";

                if (!string.IsNullOrWhiteSpace(userName))
                {
                    sUserName = userName.ToLower().Trim();
                }

                Util.PreventDoubleClick(buttonLogin);

                if (talrarelSession.IsCaldanexOneLogin)
                {
                    // For CaldanexOne logins the viewer's own progress indicator is shown instead
                    // of the button spinner. Both the success and the failure path hide it again
                    // at the end.
                    oneViewer?.ShowProgress();
                }

                var connectionProfile = dalConnectionProfile.GetDefaultProfile();

                // Returns before ShowLoading is set, so the button is never blanked for this
                // error.
                if (connectionProfile == null)
                {
                    DisplayToast("No connection profile found.", ToastType.Error);
                    return;
                }

                if (talrarelConfigurations.IsCertificatePinningEnabled)
                {
                    // The key already saved on the profile joins the accepted list once, so a
                    // certificate the user trusted earlier passes the check below on later logins.
                    if (talrarelConfigurations.CertificateAuthorityPublicKeys != null &&
                        !string.IsNullOrWhiteSpace(connectionProfile.ServerCertificatePublicKey) &&
                        !talrarelConfigurations.CertificateAuthorityPublicKeys.Contains(connectionProfile.ServerCertificatePublicKey))
                        talrarelConfigurations.CertificateAuthorityPublicKeys.Add(connectionProfile.ServerCertificatePublicKey);

                    if (!await talrarelCertificatePinning.IsCertificateValid(connectionProfile.WebShare, talrarelConfigurations.CertificateAuthorityPublicKeys))
                    {
                        // If the user answers Yes, the server's current public key is saved on the
                        // profile and DoLogin runs again after 500 ms. That retry adds the new key
                        // to the list and passes the check. The current call always returns here,
                        // whatever the answer.
                        if (talrarelConfigurations.AllowUserToAddCertificateToSafeList)
                        {
                            DisplayActionAlert("Unable to verify server certificate. Would you like to trust this certificate and continue?", ActionAlertTypes.Question, "Yes", async () =>
                            {
                                connectionProfile.ServerCertificatePublicKey = talrarelCertificatePinning.GetPublicKeyFromURL(connectionProfile.WebShare);
                                dalConnectionProfile.Save(connectionProfile);

                                await Task.Delay(500);

                                DoLogin(sUserName, password);

                                await Task.Delay(500);
                            }, "No", () => { });
                        }
                        else
                        {
                            DisplayToast("Unable to verify server certificate. Please contact your administrator.", ToastType.Error);
                        }
                        return;
                    }
                }


                // Loading is shown only after pinning has passed. The session then receives the
                // normalized username and raw password before the request is built, because the
                // parameters below read them from talrarelSession.
                ShowLoading = true;
                iconConfig.IsEnabled = false;

                talrarelSession.UserName = sUserName;
                talrarelSession.UserEmail = sUserName;
                talrarelSession.UserPassword = password;

                var webRequest = new Utils.talrarelCafeWebService<List<CafeUserInfo>>
                {
                    Url = connectionProfile.WebShare
                };

                var reqParameters = new Dictionary<string, string>() { { "RequestType", "AuthenticateUser" }, { "APIToken", sAPIToken } };

                if (talrarelSession.IsCaldanexOneLogin)
                {
                    // A CaldanexOne login sends only the URL-encoded ID token. Username and
                    // password are sent only for the credential path.
                    reqParameters.Add("AccessToken", WebUtility.UrlEncode(talrarelSession.ID_Token));
                }
                else
                {
                    reqParameters.Add("UserName", WebUtility.UrlEncode(talrarelSession.UserEmail));
                    reqParameters.Add("Password", WebUtility.UrlEncode(talrarelSession.UserPassword));
                }

                if (RentCaféUserType != RentCaféUserTypes.None)
                {
                    reqParameters.Add("UserType", ((int)RentCaféUserType).ToString());
                }

                var webResponse = await webRequest.SendWebRequestAsync(reqParameters);

                if (webResponse.IsSuccess)
                {
                    try
                    {
                        // The display name is replaced by the token's "yName" claim. When the ID
                        // token is null, unreadable or lacks that claim, the exception is
                        // swallowed and sUserName keeps the typed value.
                        var handler = new JwtSecurityTokenHandler();
                        var decodedToken = (JwtSecurityToken)handler.ReadToken(talrarelSession.ID_Token);
                        sUserName = decodedToken.Claims.First(claim => claim.Type == "yName").Value;
                    }
                    catch { }

                    var userInfo = webResponse.Response.FirstOrDefault();

                    talrarelSession.UserName = sUserName;
                    talrarelSession.UserEmail = sUserName;
                    talrarelSession.CurrentProfile = connectionProfile;
                    talrarelSession.IsLoginValid = true;
                    // The first returned user supplies the company code. Properties in the session
                    // are replaced only when the server returns at least one.
                    talrarelSession.CompanyCode = userInfo.CompanyId.ToString();

                    if (userInfo.Property != null && userInfo.Property.Count > 0)
                    {
                        talrarelSession.Properties = userInfo.Property;
                    }

                    try
                    {
                        //Saving cookies to local disk.
                        IFileSystem fileSystem = DependencyService.Get<IFileSystem>();

                        if (fileSystem != null)
                        {
                            // Session cookies are written to disk through the platform IFileSystem
                            // service when one is registered. Any failure is ignored and does not
                            // affect login.
                            fileSystem.SetCookies(talrarelSession.CaldanexOneURL, talrarelSession.CaldanexOneCookies);
                        }
                    }
                    catch
                    {
                    }

                    infoLogin = dalLoginInfo.GetLoginInfoByUser(sUserName);

                    // When no stored record matches this user, all stored logins are deleted
                    // before a new one is created, so another user's saved password does not
                    // remain beside the new record.
                    if (infoLogin == null)
                    {
                        infoLogin = new LoginInfo();

                        dalLoginInfo.DeleteAll();
                    }

                    infoLogin.UserName = sUserName;
                    infoLogin.UserEmail = sUserName;
                    infoLogin.Password = password;
                    // RememberMe is taken from the checkbox at the moment of success. The
                    // CaldanexOne callback forces the box on before it calls DoLogin.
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
                        infoLogin.CaldanexOneCookies = talrarelSession.CaldanexOneCookies.ToCookieString();
                    }
                    // ModifiedOn drives the LoginExpireInDays check in OnAppearing.
                    // ServerTimeStamp is set to the same local time.
                    infoLogin.ModifiedOn = DateTime.Now;
                    infoLogin.ServerTimeStamp = infoLogin.ModifiedOn;
                    dalLoginInfo.Save(infoLogin);

                    if (OnAuthenticationSuccess != null)
                    {
                        HideMenu();
                        userSetting = dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);

                        // When the user has never chosen, they are asked after the first
                        // successful login. Yes starts a biometric prompt, and its success raises
                        // OnAuthenticationSuccess. No stores "false", deletes the stored login,
                        // which drops remember-me, and raises the event at once.
                        if (talrarelConfigurations.IsBiometricEnabled && bIsBiometricAvailable && userSetting == null)
                        {
                            string msg = "Would you like to setup " + sBiometricAuthType + " for login?";
                            DisplayActionAlert(msg, ActionAlertTypes.Question, "Yes", () =>
                            {
                                bIsBiometricEnabled = talrarelConfigurations.IsBiometricEnabled;
                                CheckAndInitBiometric(true);
                            }, "No", () =>
                            {
                                //OnLogOut
                                dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                                dalLoginInfo.DeleteAll();

                                OnAuthenticationSuccess(this, new EventArgs());
                            }, true);
                        }
                        else
                        {
                            if (userSetting == null)
                            {
                                // A missing setting is stored as "false" so that the reload on the
                                // next line always returns a record and SettingValue can be read.
                                dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                            }

                            userSetting = dalUserSettings.GetGlobalSetting(UserSettingType.Biometric);

                            // A re-prompt happens only when the user enabled biometrics and this
                            // login did not come from a biometric success. For example, typing the
                            // password by hand with the setting "true" prompts once, and a
                            // fingerprint-started login goes straight to the success event.
                            bool bAuthCheck = userSetting.SettingValue == "true" && !bIsBiometricAuthenticated && bIsBiometricAvailable;

                            if (bAuthCheck)
                            {
                                bIsBiometricEnabled= talrarelConfigurations.IsBiometricEnabled;
                                CheckAndInitBiometric(true);
                            }
                            else
                            {
                                ClosePopup(popupView);
                                OnAuthenticationSuccess(this, new EventArgs());
                            }
                        }
                    }
                }
                else
                {
                    // On failure the credential fields, profile and IP address in the session are
                    // cleared, and the button and settings icon are restored before
                    // OnAuthenticationFailure is raised.
                    talrarelSession.UserName = null;
                    talrarelSession.UserEmail = null;
                    talrarelSession.UserPassword = null;
                    talrarelSession.IsLoginValid = false;
                    talrarelSession.CurrentProfile = null;
                    talrarelSession.IPAddress = null;

                    ShowLoading = false;
                    Util.PreventDoubleClick(buttonLogin);
                    iconConfig.IsEnabled = true;
                    HideMenu();
                    ClosePopup(popupView);

                    OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = webResponse.ErrorMessage });

                    // IsCaldanexOneLogin itself is not cleared, so a rejected token clears the
                    // other CaldanexOne fields and a fresh authorization starts in the viewer at
                    // once.
                    if (talrarelSession.IsCaldanexOneLogin)
                    {
                        talrarelSession.Properties = null;
                        talrarelSession.DomainName = null;
                        talrarelSession.TenantName = null;
                        talrarelSession.ID_Token = null;
                        talrarelSession.Access_Token = null;
                        talrarelSession.Access_Token_Start_Time = null;
                        talrarelSession.Access_Token_End_Time = null;
                        talrarelSession.Refresh_Token = null;
                        talrarelSession.CaldanexOneURL = null;
                        talrarelSession.CaldanexOneCookies = null;

                        AuthorizeCaldanexOneLogin();
                    }
                }

                oneViewer?.HideProgress();
            }
            catch(Exception exc)
            {
                // Unexpected errors turn off loading, which also enables the button again, hide
                // the viewer's progress and log the message. No failure event is raised on this
                // path.
                ShowLoading = false;
                oneViewer?.HideProgress();
                HideMenu();
                talrarelDatabaseLogging.SaveLog(exc.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        /// <summary>
        /// Deletes cached web-service calls and stored logins, stops the assistant task when
        /// enabled, clears disk cookies, resets the database connection and nulls every session
        /// field. User settings, including the biometric choice, survive only when
        /// bKeepUserSettings is true.
        /// </summary>
        internal static void ClearSession(bool bKeepUserSettings = false)
        {
            var dalCache = new Mobile.BaseData.talrarelWebServiceCallsDAL();
            dalCache.DeleteAll();

            var dalLoginInfo = new Mobile.BaseData.talrarelLoginInfoDAL();
            dalLoginInfo.DeleteAll();

            if (talrarelConfigurations.UseAssistant)
            {
                talrarelConfigurations.StopAITask();
            }

            if (!bKeepUserSettings)
            {
                var dalSettings = new Mobile.BaseData.talrarelUserSettingsDAL();
                dalSettings.DeleteAll();
            }

            try
            {
                //Clearing cookies from local disk.
                IFileSystem fileSystem = DependencyService.Get<IFileSystem>();

                if (fileSystem != null)
                {
                    fileSystem.ClearCookies();
                }
            }
            catch
            {
            }


            // The connection is reset after the deletes above, so those DAL calls run on the old
            // connection first.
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

        public static void ForceLogOut(bool bKeepUserSettings = false)
        {
            // Public wrapper over ClearSession. The cancelled-CaldanexOne path calls it with
            // defaults, which also removes user settings.
            ClearSession(bKeepUserSettings);
        }

        #region ---------- Private Functions ---------        
        /// <summary>
        /// Shape of each item in the AuthenticateUser response. DoLogin reads only CompanyId and
        /// Property from the first item.
        /// </summary>
        private class CafeUserInfo
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public long CompanyId { get; set; }
            public RentCaféUserTypes UserType { get; set; }
            public List<Property> Property { get; set; }
        }

        private void AuthorizeCaldanexOneLogin()
        {
            // The settings icon stays usable while the viewer is shown, so the user can still
            // switch away from a CaldanexOne profile.
            layoutLogin.IsVisible = false;
            layoutCaldanexOne.IsVisible = true;
            iconConfig.IsEnabled = true;

            if (oneViewer != null)
            {
                // Handlers are detached from the previous viewer before it is dropped, so a late
                // Completed or Error from it cannot start a second login.
                oneViewer.Completed -= OneViewer_Completed;
                oneViewer.Error -= OneViewer_Error;
                oneViewer = null;
            }

            InitializeCaldanexOneLogin();
            oneViewer.Authorize();
        }

        private void InitializeCaldanexOneLogin()
        {
            // The viewer takes DomainName and TenantName, the latter as ClientID, from the
            // session, so CreateLoginProfile or the restored LoginInfo must have set them before
            // this call.
            oneViewer = new talrarelCaldanexOneViewer()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShortRefreshTokenLifespan = talrarelConfigurations.HasShortRefreshTokenLifespan,
                DomainName = talrarelSession.DomainName,
                ClientID = talrarelSession.TenantName,
            };

            oneViewer.Completed += OneViewer_Completed;
            oneViewer.Error += OneViewer_Error;

            // The container is cleared first, so it only ever holds the newest viewer.
            layoutCaldanexOne.Children.Clear();
            layoutCaldanexOne.Children.Add(oneViewer);
        }

        private void InitiateCaldanexLogin()
        {
            // Shows the username and password form and hides the CaldanexOne container.
            layoutLogin.IsVisible = true;
            layoutCaldanexOne.IsVisible = false;
        }

        private void OneViewer_Completed(object sender, AuthenticatorCompletedEventArgs e)
        {
            // A cancelled sign-in raises the failure event and logs out completely, user settings
            // included. It then restarts OnAppearing only if the current page is of a type
            // assignable from this page's runtime type.
            if (e.IsCancelled)
            {
                OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = "CaldanexOne Authentication Cancelled." });

                ForceLogOut();

                if (talrarelConfigurations.CurrentPage != null && talrarelConfigurations.CurrentPage.GetType().IsAssignableFrom(this.GetType()))
                {
                    this.OnAppearing();
                }
                return;
            }
            else if (e.IsAuthenticated)
            {
                // A successful result must contain both "id_token" and "access_token", because
                // indexing a missing key throws and the handler has no guard around it.
                talrarelSession.ID_Token = e.Properties["id_token"];
                talrarelSession.Access_Token = e.Properties["access_token"];

                try
                {
                    var handler = new JwtSecurityTokenHandler();                    
                    var decodedToken = (JwtSecurityToken)handler.ReadToken(talrarelSession.Access_Token);                    
                    // "nbf" and "exp" are Unix seconds turned into DateTime values in UTC clock
                    // time. For example, an exp 3600 seconds after nbf gives an end time one hour
                    // after the start time. Parse errors are ignored and leave the earlier times
                    // in place.
                    talrarelSession.Access_Token_Start_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(decodedToken.Claims.First(claim => claim.Type == "nbf").Value)).DateTime;
                    talrarelSession.Access_Token_End_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(decodedToken.Claims.First(claim => claim.Type == "exp").Value)).DateTime;
                }
                catch { }

                // Refresh tokens are optional. When none is returned, the session keeps any
                // refresh token it already had.
                if (e.Properties.ContainsKey("refresh_token"))
                {
                    talrarelSession.Refresh_Token = e.Properties["refresh_token"];
                }

                // Remember-me is forced on so the token-based login is saved with RememberMe set.
                // The empty credentials make DoLogin send the new ID token.
                checkBoxRememberMe.IsChecked = true;
                //Everything is OK. Do login.
                DoLogin("", "");
            }
        }

        private void OneViewer_Error(object sender, AuthenticatorErrorEventArgs e)
        {
            OnAuthenticationFailure?.Invoke(this, new AuthEventArgs() { ErrorMessage = e.Message });
            // After reporting the error, the whole appearance flow runs again. For a CaldanexOne
            // profile this starts a new authorization through CreateLoginProfile.
            this.OnAppearing();
        }

        private void CreateLoginProfile()
        {
            var dalProfile = new Mobile.BaseData.talrarelConnectionProfileDAL();

            if (dalProfile != null)
            {
                var profile = dalProfile.GetDefaultProfile();

                if (profile == null)
                {
                    // With no default profile, a manual RentCafé profile marked as default is
                    // created and points at the QA or live endpoint, chosen by debug mode. This
                    // means GetDefaultProfile below returns a profile on a first run.
                    var selrozoQAProfile = new ConnectionProfile()
                    {
                        Alias = talrarelConfigurations.IsDebugModeON ? "GalmeBex QA" : "GalmeBex Live",
                        AuthenticationMethod = AuthenticationMethods.Manual,
                        CompanyCode = "",
                        DatabaseServer = "",
                        DatabaseName = "",
                        IsAdvancedSecurity = false,
                        CredentialName = "",
                        WebShare = talrarelConfigurations.IsDebugModeON ? "https://api.rental-qa.example/RentalAPI.aspx" : "https://api.rental.example/RentalAPI.aspx",
                        WebShareType = WebshareTypes.RentCafé,
                        IsDefault = true,
                        IsCaldanexOne = false,
                        DomainName = "",
                        TenantName = "",
                        LoginType = ""
                    };

                    dalProfile.Save(selrozoQAProfile);
                }

                profile = dalProfile.GetDefaultProfile();

                if (profile.IsCaldanexOne || talrarelSession.IsCaldanexOneLogin)
                {
                    // Domain and tenant come from the profile only when the session has no tenant
                    // yet and the profile has one. A blank profile domain falls back to a fixed
                    // identity host, and values restored from LoginInfo take precedence.
                    if (string.IsNullOrWhiteSpace(talrarelSession.TenantName) && !string.IsNullOrWhiteSpace(profile.TenantName))
                    {
                        talrarelSession.DomainName = string.IsNullOrWhiteSpace(profile.DomainName) ? "identity.example" : profile.DomainName.Trim();
                        talrarelSession.TenantName = profile.TenantName.Trim(); ;
                    }

                    talrarelSession.IsCaldanexOneLogin = true;
                    AuthorizeCaldanexOneLogin();
                }
                else
                {
                    InitiateCaldanexLogin();
                    // Choosing a non-CaldanexOne profile also clears the CaldanexOne flag and
                    // names from the session, so DoLogin takes the username and password path.
                    talrarelSession.IsCaldanexOneLogin = false;
                    talrarelSession.DomainName = "";
                    talrarelSession.TenantName = "";

                    // bIsBiometricEnabled still holds its value from the previous appearance here,
                    // because OnAppearing reads the biometric setting only after this method
                    // returns.
                    if (bIsBiometricEnabled == false)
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

        /// <summary>
        /// Does nothing unless biometrics are enabled and available and a stored login has a
        /// username, plus a password when the login is not CaldanexOne. When bIsAlreadyLoggedIn is
        /// true, the user has just authenticated and is being offered setup. When it is false, the
        /// prompt itself performs the login.
        /// </summary>
        private async void CheckAndInitBiometric(bool bIsAlreadyLoggedIn = false)
        {
            try
            {
                if (bIsBiometricEnabled && bIsBiometricAvailable && infoLogin != null && !string.IsNullOrWhiteSpace(infoLogin.UserName) && (talrarelSession.IsCaldanexOneLogin || !string.IsNullOrWhiteSpace(infoLogin.Password)))
                {
                    if(!bIsAlreadyLoggedIn)
                    {
                        // The 800 ms wait applies only to the login-screen path and gives the page
                        // time to settle before the system prompt opens.
                        await Task.Delay(800);
                    }

                    ShowLoading = false;

                    if (bIsAlreadyLoggedIn)
                    {
                        // The setup wording adds the BiometricSetupLocation sentence only when
                        // that location is configured. The prompt below reads the message from
                        // configuration, so the text must be assigned first.
                        talrarelConfigurations.BiometricDisplayMessage = "Use " + sBiometricAuthType + " for faster and easier access to your app." + (string.IsNullOrWhiteSpace(talrarelConfigurations.BiometricSetupLocation) ? "" : " You can change this setting anytime from " + talrarelConfigurations.BiometricSetupLocation + ".");
                    }
                    else
                    {
                        talrarelConfigurations.BiometricDisplayMessage = "Log in using " + sBiometricAuthType + ".";
                    }

                    AuthenticationRequestConfiguration conf = new AuthenticationRequestConfiguration("Authentication", talrarelConfigurations.BiometricDisplayMessage);
                    FingerprintAuthenticationResult res = await CrossFingerprint.Current.AuthenticateAsync(conf);

                    if (res.Authenticated)
                    {
                        bIsBiometricAuthenticated = true;
                        if (infoLogin != null && !string.IsNullOrWhiteSpace(infoLogin.UserName))
                        {
                            ShowLoading = true;
                            // The setting is stored as "true" only after a successful prompt, so
                            // cancelling setup never enables biometrics.
                            dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "true");

                            entryUserName.Text = infoLogin.UserName;

                            if (bIsAlreadyLoggedIn)
                            {
                                // In setup mode the login has already succeeded, so the success
                                // event is raised directly. On the login-screen path DoLogin runs
                                // with the stored credentials, and bIsBiometricAuthenticated stops
                                // it from prompting again.
                                OnAuthenticationSuccess(this, new EventArgs());
                            }
                            else
                            {
                                DoLogin(infoLogin.UserName, infoLogin.Password);
                            }
                        }
                    }
                    else
                    {
                        bIsBiometricAuthenticated = false;

                        // Any failure that is not a cancellation shows a warning, with "Biometrics
                        // unavailable" used when the plugin gives no message. A NotAvailable
                        // status also turns biometrics off and hides the icon for the rest of this
                        // page's life.
                        if (res.Status != FingerprintAuthenticationResultStatus.Canceled && (res.ErrorMessage ?? "").ToLower() != "cancel")
                        {
                            if (res.Status == FingerprintAuthenticationResultStatus.NotAvailable)
                            {
                                bIsBiometricAvailable = false;
                                bIsBiometricEnabled = false;
                                iconBiometric.IsVisible = bIsBiometricEnabled && bIsBiometricAvailable;
                            }

                            if (string.IsNullOrEmpty(res.ErrorMessage))
                            {
                                res.ErrorMessage = "Biometrics unavailable";
                            }

                            DisplayToast(res.ErrorMessage, Controls.ToastType.Warning);
                            return;
                        }
                        else if (res.Status == FingerprintAuthenticationResultStatus.Failed && (res.ErrorMessage ?? "").ToLower() == "cancel" && bIsAlreadyLoggedIn)
                        {
                            dalUserSettings.SetGlobalSetting(UserSettingType.Biometric, "false");
                            dalLoginInfo.DeleteAll();
                            OnAuthenticationSuccess(this, new EventArgs());
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
