/*
 * Builds a settings page where the user picks how to add a connection profile: by subdomain or QR
 * scan, by company code, by a QR code for a full profile, or by manual entry. Each section is
 * shown only when its configuration flag is on. Every section's proceed control first records the
 * chosen AuthenticationMethod and then calls NextButtonClicked. That method normalises the input,
 * runs Validate, and then calls FetchProfiles. FetchProfiles either writes session and profile
 * data directly or pushes the next page for the chosen method. Validate leaves its parsed URI in a
 * field, and FetchCaldanexOneProfiles later reads that field to split the host into tenant and
 * domain.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Resources;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Page with four optional setup sections. All per-request state lives in instance fields that
    /// NextButtonClicked, Validate and the fetch methods read in sequence.
    /// </summary>
    class talrarelAddUserProfile : talrarelBaseContentPage3, INotifyPropertyChanged
    {
        #region "Constructor"

        /// <summary>
        /// Set by every section handler just before NextButtonClicked runs. Validate, the
        /// error-toast switch and FetchProfiles all branch on this value, so each handler must
        /// assign it first.
        /// </summary>
        public AuthenticationMethods AuthenticationMethod { get; set; }
        public string EmailAddress { get; set; }
        /// <summary>
        /// Target of the subdomain entry's text binding. Validation and fetching read the entry
        /// controls' Text directly rather than this property.
        /// </summary>
        public string CaldanexOneURLOrSubdomain { get; set; }
        public string CompanyCode { get; set; }

        /// <summary>
        /// The page that opened this one. It is handed to every page pushed from here, and in the
        /// subdomain path a fresh instance of its runtime type becomes the new root page.
        /// </summary>
        private readonly talrarelBaseContentPage3 parentPage;
        private talrarelEntry entryCaldanexOneURLOrSubdomain;
        private talrarelEntry entryCompanyCode;
        /// <summary>
        /// Handle to the "processing" popup shown during the Cafe fetch. It is kept so that an
        /// existing popup can be closed before a new one opens and again once the fetch finishes.
        /// </summary>
        View popupView;

        /// <summary>
        /// One profile data-access object is shared by OnAppearing, the tenant cleanup and the Cafe
        /// profile lookups and saves.
        /// </summary>
        readonly talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
        talrarelIcon iconProceedCaldanexOne;
        talrarelIcon iconProceedCafe;
        talrarelIcon iconProceedQRCode;
        talrarelIcon iconProceedManual;

        /// <summary>
        /// Theme file and variation names passed from the constructor. They are forwarded unchanged
        /// to each page pushed from here.
        /// </summary>
        readonly string sThemeFileName = string.Empty;
        readonly string sVariationThemeName = string.Empty;

        public talrarelAddUserProfile(talrarelBaseContentPage3 sender, string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            parentPage = sender;
            sThemeFileName = themeFileName;
            sVariationThemeName = variationThemeName;
            // Clears the import flag on every construction. Only a successful subdomain submission
            // in FetchCaldanexOneProfiles sets it back to true.
            talrarelConfigurations.DoImportCaldanexOneProfiles = false;

            RenderLayout();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var profiles = dalConnectionProfile.GetAllProfiles();

            // The page icon is shown only when at least one connection profile is already stored.
            // It is refreshed on every appearance, so returning after adding a profile updates it.
            PageIcon.IsVisible = profiles.Count > 0;
        }

        talrarelStackLayout layoutContent;
        private void RenderLayout()
        {
            Title = FXResources.Settings_AuthenticationMode_Title;

            // If none of the three automatic setup options is enabled, manual setup is forced on
            // so that at least one section is visible. This writes to the shared configuration,
            // not just this page.
            if (!talrarelConfigurations.IsCaldanexOneSetupEnabled && !talrarelConfigurations.IsCafeSetupEnabled && !talrarelConfigurations.IsQRCodeSetupEnabled)
            {
                talrarelConfigurations.IsManualSetupEnabled = true;
            }

            layoutContent = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 30)
            };
            // The root stack is installed as page content first, and every section is then added
            // to it in order: subdomain, company code, QR code, manual.
            SetContent(layoutContent);

            talrarelStackLayout layoutType1 = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = StackTypes.Cell,
                Padding = 10,
                IsVisible = talrarelConfigurations.IsCaldanexOneSetupEnabled
            };
            // Each section's visibility comes from its configuration flag at build time. Changing
            // a flag later does not show or hide a section already built.
            layoutContent.Children.Add(layoutType1);

            talrarelStackLayout StackLaytHeading1 = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            layoutType1.Children.Add(StackLaytHeading1);

            talrarelLabel lblTitle = new talrarelLabel
            {
                LabelType = LabelTypes.PageSubTitle,
                Text = FXResources.CaldanexOne,
                Margin = new Thickness(5, 0, 0, 0),
                AccessibilityID = "acc_id_lbl_yardione",
            };
            StackLaytHeading1.Children.Add(lblTitle);

            talrarelLabel lblDescription = new talrarelLabel
            {
                Text = FXResources.Settings_AddUserProfile_CaldanexOne,
                LabelType = LabelTypes.SmallText,
                Margin = new Thickness(5, 0, 0, 0),
            };
            StackLaytHeading1.Children.Add(lblDescription);

            talrarelIconTile QRCode_ConnectionType = new talrarelIconTile
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TileIcon = IconSet.fa_Qrcode,
                IconSize = PageIcon.IconSize * 1.5,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Primary),
                Text = "Scan QR Code",
                TextPosition = talrarelIconTile.TextPositions.OutsideRightOfIcon,
                Margin = 0,
                Padding = 0
            };
            // The scan tile records the subdomain method and opens the subdomain-via-QR page only
            // after CheckCameraPermission reports a grant. On refusal, that method has already
            // shown its own toast and nothing is pushed.
            QRCode_ConnectionType.TileClicked += async (a, c) =>
            {
                AuthenticationMethod = AuthenticationMethods.CaldanexOne;

                bool bIsPermitted = await CheckCameraPermission();

                if (bIsPermitted)
                {
                    await Navigation.PushAsync(new talrarelAddCaldanexOneSubdomainViaQRCode(parentPage, sThemeFileName, sVariationThemeName));
                }
            };
            StackLaytHeading1.Children.Add(QRCode_ConnectionType);

            talrarelLabel lblOR = new talrarelLabel
            {
                Text = "OR",
                LabelType = LabelTypes.SmallText,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 0, 0 , 0),
            };
            StackLaytHeading1.Children.Add(lblOR);

            entryCaldanexOneURLOrSubdomain = new talrarelEntry
            {
                Placeholder = "Enter Subdomain",
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AccessibilityID = "acc_id_txt_yardioneurlorsubdomain",
            };
            // Binds the entry's text to the property named CompanyCode's sibling,
            // CaldanexOneURLOrSubdomain, by name. The binding resolves against whatever
            // BindingContext the page has.
            entryCaldanexOneURLOrSubdomain.SetBinding(talrarelEntry.TextProperty, nameof(CaldanexOneURLOrSubdomain));

            StackLaytHeading1.Children.Add(entryCaldanexOneURLOrSubdomain);

            // Pressing the keyboard's completion key on the subdomain entry behaves the same as
            // tapping the section's arrow icon.
            entryCaldanexOneURLOrSubdomain.Completed += (object sender, EventArgs args) =>
            {
                AuthenticationMethod = AuthenticationMethods.CaldanexOne;
                NextButtonClicked();
            };

            iconProceedCaldanexOne = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Icon = IconSet.md_Keyboard_Arrow_Right,
                IconSize = PageIcon.IconSize * 1.5,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Primary),
            };
            // The arrow icon sets the subdomain method and then submits. Without the assignment, a
            // previously chosen method would be validated instead.
            iconProceedCaldanexOne.IconClicked += (a, c) =>
            {
                AuthenticationMethod = AuthenticationMethods.CaldanexOne;
                NextButtonClicked();
            };
            layoutType1.Children.Add(iconProceedCaldanexOne);

            talrarelStackLayout layoutType2 = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = StackTypes.Cell,
                Padding = 10,
                IsVisible = talrarelConfigurations.IsCafeSetupEnabled
            };
            layoutContent.Children.Add(layoutType2);

            talrarelStackLayout StackLaytHeading2 = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            layoutType2.Children.Add(StackLaytHeading2);

            talrarelLabel lblTitle2 = new talrarelLabel
            {
                LabelType = LabelTypes.PageSubTitle,
                Text = FXResources.Cafe,
                Margin = new Thickness(5, 0, 0, 0),
                AccessibilityID = "acc_id_lbl_cafe",
            };
            StackLaytHeading2.Children.Add(lblTitle2);

            talrarelLabel lblDescription2 = new talrarelLabel
            {
                Text = FXResources.Settings_AddUserProfile_Cafe,
                LabelType = LabelTypes.SmallText,
                Margin = new Thickness(5, 0, 0, 0),
            };
            StackLaytHeading2.Children.Add(lblDescription2);

            // Declared with MaxLength 12. Validate separately requires at least 12 characters for
            // the Cafe path.
            entryCompanyCode = new talrarelEntry
            {
                Placeholder = "Enter a Company Code",
                InputType = talrarelEntry.talrarelInputType.Text,
                MaxLength = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AccessibilityID = "acc_id_txt_company_code",
            };
            entryCompanyCode.SetBinding(talrarelEntry.TextProperty, nameof(CompanyCode));
            StackLaytHeading2.Children.Add(entryCompanyCode);

            // Pressing the completion key on the company-code entry submits with the Cafe method,
            // just like the section's arrow.
            entryCompanyCode.Completed += (object sender, EventArgs args) =>
            {
                AuthenticationMethod = AuthenticationMethods.Café;
                NextButtonClicked();
            };

            iconProceedCafe = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Icon = IconSet.md_Keyboard_Arrow_Right,
                IconSize = PageIcon.IconSize * 1.5,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Primary),
            };
            iconProceedCafe.IconClicked += (a, c) =>
            {
                AuthenticationMethod = AuthenticationMethods.Café;
                NextButtonClicked();
            };
            layoutType2.Children.Add(iconProceedCafe);


            talrarelStackLayout layoutType3 = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = StackTypes.Cell,
                Padding = 10,
                IsVisible = talrarelConfigurations.IsQRCodeSetupEnabled
            };
            // The QR-code section has no input field. Its arrow always passes Validate and then
            // goes through FetchProfiles' camera-permission branch.
            layoutContent.Children.Add(layoutType3);

            talrarelStackLayout StackLaytHeading3 = new talrarelStackLayout
            {
            };
            layoutType3.Children.Add(StackLaytHeading3);

            talrarelLabel lblTitle3 = new talrarelLabel
            {
                LabelType = LabelTypes.PageSubTitle,
                Text = FXResources.QRCode,
                Margin = new Thickness(5, 0, 0, 0),
                AccessibilityID = "acc_id_lbl_QRcode",
            };
            StackLaytHeading3.Children.Add(lblTitle3);

            talrarelLabel lblDescription3 = new talrarelLabel
            {
                Text = FXResources.Settings_AddUserProfile_QRCode,
                LabelType = LabelTypes.SmallText,
                Margin = new Thickness(5, 0, 0, 0),
            };
            StackLaytHeading3.Children.Add(lblDescription3);

            iconProceedQRCode = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Icon = IconSet.md_Keyboard_Arrow_Right,
                IconSize = PageIcon.IconSize * 1.5,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Primary),
            };
            iconProceedQRCode.IconClicked += (a, c) =>
            {
                AuthenticationMethod = AuthenticationMethods.QRCode;
                NextButtonClicked();
            };
            layoutType3.Children.Add(iconProceedQRCode);

            talrarelStackLayout layoutType4 = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = StackTypes.Cell,
                Padding = 10,
                IsVisible = talrarelConfigurations.IsManualSetupEnabled
            };
            // The manual section is visible when its flag is on, including the case where
            // RenderLayout forced it on above.
            layoutContent.Children.Add(layoutType4);

            talrarelStackLayout StackLaytHeading4 = new talrarelStackLayout
            {
            };
            layoutType4.Children.Add(StackLaytHeading4);

            talrarelLabel lblTitle4 = new talrarelLabel
            {
                LabelType = LabelTypes.PageSubTitle,
                Text = FXResources.ManualSetup,
                Margin = new Thickness(5, 0, 0, 0),
                AccessibilityID = "acc_id_lbl_manual",
            };
            StackLaytHeading4.Children.Add(lblTitle4);

            talrarelLabel lblDescription4 = new talrarelLabel
            {
                Text = FXResources.Settings_AddUserProfile_Manual,
                LabelType = LabelTypes.SmallText,
                Margin = new Thickness(5, 0, 0, 0),
            };
            StackLaytHeading4.Children.Add(lblDescription4);

            iconProceedManual = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Icon = IconSet.md_Keyboard_Arrow_Right,
                IconSize = PageIcon.IconSize * 1.5,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Primary),
            };
            // The manual arrow needs no input. Validate returns true for this method, and
            // FetchProfiles opens an empty add/edit profile page.
            iconProceedManual.IconClicked += (a, c) =>
            {
                AuthenticationMethod = AuthenticationMethods.Manual;
                NextButtonClicked();
            };
            layoutType4.Children.Add(iconProceedManual);
        }

        private void NextButtonClicked()
        {
            // All four arrows are disabled during submission so a second tap cannot start a
            // parallel submission.
            iconProceedCaldanexOne.IsEnabled = false;
            iconProceedCafe.IsEnabled = false;
            iconProceedQRCode.IsEnabled = false;
            iconProceedManual.IsEnabled = false;


            try
            {
                // Both entries are lowercased and trimmed in place, with null text left as null,
                // before validation. For example, "  Acme " becomes "acme", and the later URI
                // parsing and tenant extraction see only this normalised form.
                entryCaldanexOneURLOrSubdomain.Text = entryCaldanexOneURLOrSubdomain.Text?.ToLower().Trim();
                entryCompanyCode.Text = entryCompanyCode.Text?.ToLower().Trim();

                if (Validate())
                {
                    // FetchProfiles is async void and is not awaited here. Control returns, and
                    // the arrows are re-enabled, once it first yields, not when its navigation or
                    // network work finishes.
                    FetchProfiles();
                }
                else
                {
                    // Only the subdomain and Cafe methods can fail validation. The QR and manual
                    // methods always pass, so the switch has no cases for them.
                    switch (AuthenticationMethod)
                    {
                        case AuthenticationMethods.CaldanexOne:
                            DisplayToast("Please enter a valid Subdomain to proceed.", ToastType.Error);
                            break;
                        case AuthenticationMethods.Café:
                            DisplayToast("Please enter a valid Company Code to proceed.", ToastType.Error);
                            break;
                    }
                }
            }
            catch
            {

            }

            // The arrows are re-enabled on every path, including when an exception was swallowed
            // by the empty catch above.
            iconProceedCaldanexOne.IsEnabled = true;
            iconProceedCafe.IsEnabled = true;
            iconProceedQRCode.IsEnabled = true;
            iconProceedManual.IsEnabled = true;
        }


        /// <summary>
        /// Scratch results of Validate. uriCaldanexOne survives after Validate returns and is the
        /// input FetchCaldanexOneProfiles uses to derive tenant and domain.
        /// </summary>
        bool bIsValidCaldanexOneURL = false;
        bool bIsValidCaldanexOneSubdomain = false;
        Uri uriCaldanexOne;
        bool Validate()
        {
            // Both flags are reset on every call, so results from an earlier submission cannot
            // leak into this one.
            bIsValidCaldanexOneURL = false;
            bIsValidCaldanexOneSubdomain = false;

            if (this.AuthenticationMethod == AuthenticationMethods.CaldanexOne)
            {
                bool bReturnValue = false;

                if (!string.IsNullOrWhiteSpace(entryCaldanexOneURLOrSubdomain.Text))
                {
                    // First tries the text as a URI of either kind. With RelativeOrAbsolute, even
                    // a bare word such as "acme" parses as a relative URI, so this step alone
                    // accepts almost any text.
                    bIsValidCaldanexOneURL = Uri.TryCreate(entryCaldanexOneURLOrSubdomain.Text.ToLower(), UriKind.RelativeOrAbsolute, out uriCaldanexOne);

                    if (bIsValidCaldanexOneURL)
                    {
                        string[] s = entryCaldanexOneURLOrSubdomain.Text.Split(".", StringSplitOptions.None);

                        // The parsed text is kept as a full address only if it contains "yardione"
                        // and has at least one dot. For example, "acme.yardione.example" splits
                        // into 3 parts and is kept, while "acme" has 1 part and is rejected here.
                        if (entryCaldanexOneURLOrSubdomain.Text.Contains("yardione") && s.Count() >= 2)
                        {
                            bIsValidCaldanexOneURL = true;
                        }
                        else
                        {
                            bIsValidCaldanexOneURL = false;
                        }
                    }

                    if (!bIsValidCaldanexOneURL)
                    {
                        bIsValidCaldanexOneSubdomain = Uri.TryCreate(("https://" + entryCaldanexOneURLOrSubdomain.Text.Trim() + ".yardione.example").ToLower(), UriKind.RelativeOrAbsolute, out uriCaldanexOne);
                    }

                    if (bIsValidCaldanexOneURL || bIsValidCaldanexOneSubdomain)
                    {
                        // Success also requires that a URI object was produced. TryCreate sets the
                        // out value to null when it fails.
                        if (uriCaldanexOne != null)
                            bReturnValue = true;
                    }
                    else
                    {
                        bReturnValue = false;
                    }
                }

                // Blank or whitespace-only text falls through with bReturnValue still false.
                return bReturnValue;
            }
            else if (this.AuthenticationMethod == AuthenticationMethods.Café)
            {
                // A company code passes only when it is non-blank and at least 12 characters long
                // after trimming. For example, "abc" fails and shows the company-code toast.
                if (!string.IsNullOrWhiteSpace(entryCompanyCode.Text) && entryCompanyCode.Text.Length >= 12)
                    return true;
            }
            else
            {
                // The QR and manual methods have nothing to validate and always pass.
                return true;
            }

            return false;
        }

        private async void FetchProfiles()
        {
            talrarelLoginInfoDAL dalLogin = new talrarelLoginInfoDAL();
            // All stored login information is deleted, and the session domain and tenant are
            // cleared, before any method proceeds. Every submission that passes validation
            // therefore starts from an empty login state.
            dalLogin.DeleteAll();

            talrarelSession.DomainName = string.Empty;
            talrarelSession.TenantName = string.Empty;

            if (this.AuthenticationMethod == AuthenticationMethods.CaldanexOne)
            {
                FetchCaldanexOneProfiles();
            }
            else if (this.AuthenticationMethod == AuthenticationMethods.Café)
            {
                FetchCafeProfiles();
            }
            else if (this.AuthenticationMethod == AuthenticationMethods.QRCode)
            {
                // The QR path checks camera permission first. The full-profile QR page is pushed
                // only when permission is granted.
                bool bIsPermitted = await CheckCameraPermission();

                if (bIsPermitted)
                {
                    await Navigation.PushAsync(new talrarelAddProfileViaQRCode(parentPage, sThemeFileName, sVariationThemeName));
                }
                else
                {
                    // On a refusal on iOS, a second permission toast is shown after the one
                    // CheckCameraPermission already displayed.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        DisplayToast("The App requires camera permission to scan the QRCode. Please grant the permission and try again", ToastType.Information);
                    }
                }
            }
            else if (this.AuthenticationMethod == AuthenticationMethods.Manual)
            {
                // Manual setup opens the add/edit profile page with null for its second argument.
                await Navigation.PushAsync(new talrarelAddEditProfile(parentPage, null, sThemeFileName, sVariationThemeName));
            }
        }

        private void FetchCaldanexOneProfiles()
        {
            if (!string.IsNullOrWhiteSpace(entryCaldanexOneURLOrSubdomain.Text))
            {
                if (uriCaldanexOne != null)
                {
                    string sTenant;
                    string sdomain;
                    string URLOnly = uriCaldanexOne.IsAbsoluteUri ? uriCaldanexOne.Host : uriCaldanexOne.OriginalString;
                    if (URLOnly.Contains("."))
                    {
                        // The tenant is everything before the first dot, and the domain is the
                        // remainder. For example, "acme.yardione.example" gives tenant "acme" and
                        // domain "yardione.example". A value with no dot gives empty strings for
                        // both.
                        sTenant = URLOnly.Substring(0, URLOnly.IndexOf("."));
                        sdomain = URLOnly.Replace(sTenant + ".", "");
                    }
                    else
                    {
                        sTenant = string.Empty;
                        sdomain = string.Empty;
                    }

                    // Stored tenants of this kind are deleted before the new tenant and domain are
                    // written to the session. The import flag then tells later code to import
                    // profiles for them.
                    dalConnectionProfile.DeleteCaldanexOneTenants();

                    talrarelSession.IsCaldanexOneLogin = true;
                    talrarelSession.TenantName = sTenant;
                    talrarelSession.DomainName = sdomain;

                    talrarelConfigurations.DoImportCaldanexOneProfiles = true;
                }

                try
                {
                    // Creates a new instance of the opener page's runtime type through its
                    // parameterless constructor. That instance becomes the root of a new
                    // navigation page, which replaces the whole navigation stack.
                    var _page = Activator.CreateInstance(Type.GetType((parentPage).GetType().AssemblyQualifiedName, true));

                    // If creation or the cast fails, the empty catch leaves the current page in
                    // place. The session values and the import flag set above stay as they are.
                    // This step runs whenever the entry is non-blank, even if no URI was stored.
                    Application.Current.MainPage = new talrarelNavigationPage(null, (talrarelBaseContentPage)_page);
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Result list filled by CreateCafeConnectionProfiles and read by FetchCafeProfiles. It is
        /// replaced only when company profiles exist, and in that case the method returns true.
        /// </summary>
        List<ConnectionProfile> listConnectionProfile;
        private async void FetchCafeProfiles()
        {
            // Closes any popup left open from an earlier fetch before showing the new processing
            // popup.
            if (popupView != null)
                ClosePopup(popupView, true);

            popupView = ShowPopup(Util.GetProcessingLayout("Getting Cafe Profiles..."), true, true, 90);

            // Loads the profiles for the entered code. A false result means no matching profile of
            // the configured type was found, or the load threw an exception.
            bool bIsCompaniesFetched = await CreateCafeConnectionProfiles();

            if (bIsCompaniesFetched)
            {
                if (listConnectionProfile != null)
                {
                    // With more than one profile, counts how many already exist in local storage
                    // by ID. If every one exists, only a toast is shown; otherwise the
                    // import-selection page is pushed with the whole list.
                    if (listConnectionProfile.Count > 1)
                    {
                        int i = 0;
                        foreach (var item in listConnectionProfile)
                        {
                            dalConnectionProfile.GetProfileByID(item.ID);

                            if (dalConnectionProfile.GetProfileByID(item.ID) != null)
                            {
                                i++;
                            }
                        }

                        if (i == listConnectionProfile.Count)
                        {
                            DisplayToast("All profiles for this company already exists.", ToastType.Information);
                        }
                        else
                        {
                            await Navigation.PushAsync(new talrarelViewImportedProfiles(parentPage, listConnectionProfile, sThemeFileName, sVariationThemeName));
                        }
                    }
                    else
                    {
                        // With exactly one profile, it is saved as the new default. An empty list
                        // after a true result cannot occur, because true requires at least one
                        // profile to have been added.
                        if (listConnectionProfile.Count == 1)
                        {
                            var connectionProfile = listConnectionProfile[0];

                            // A profile flagged for advanced security needs a credential name.
                            // Without one, it is rejected and nothing is saved.
                            if (connectionProfile.IsAdvancedSecurity && string.IsNullOrEmpty(connectionProfile.CredentialName))
                            {
                                DisplayToast("Invalid profile, Please select profile having valid Credential Name.", ToastType.Error);
                            }
                            else
                            {
                                // The current default profile is cleared and saved first, so that
                                // only the new profile is left marked as default. The opener page
                                // is then made the root of a new navigation page.
                                var defaultProfile = dalConnectionProfile.GetDefaultProfile();
                                if (defaultProfile != null)
                                {
                                    defaultProfile.IsDefault = false;
                                    dalConnectionProfile.Save(defaultProfile);
                                }
                                connectionProfile.IsDefault = true;
                                dalConnectionProfile.Save(connectionProfile);

                                Application.Current.MainPage = new talrarelNavigationPage(null, parentPage);
                            }
                        }
                    }
                }
                // Called with false whenever profiles were fetched, whether they were imported,
                // saved or all already present.
                TALRAREL.Mobile.Views.talrarelLoginPage.ClearSession(false);
            }
            else
            {
                // The "not found" message matches the configured profile type: Voyager, Voyager
                // Plus, or any other value.
                if (talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.Voyager)
                {
                    DisplayToast("No Voyager profiles found.", ToastType.Information);
                }
                else if (talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.VoyagerPlus)
                {
                    DisplayToast("No Voyager Plus profiles found.", ToastType.Information);
                }
                else
                {
                    DisplayToast("No Voyager or Voyager Plus profiles found.", ToastType.Information);
                }
            }

            // The processing popup is closed on every path once the outcome has been handled.
            if (popupView != null)
                ClosePopup(popupView, true);
        }



        private async Task<bool> CreateCafeConnectionProfiles()
        {
            try
            {
                talrarelCompanyProfileDAL dalCompanyProfile = new talrarelCompanyProfileDAL();

                // Syncs company data for the entered code. Then every locally stored company
                // profile is read, not only the ones matching this code.
                await dalCompanyProfile.SyncCompanyProfile(entryCompanyCode.Text);

                List<CompanyProfile> listCompanyProfiles = dalCompanyProfile.GetCompanyProfiles();

                long VoyagerProfileCountInThisCompany = 0;

                // The output list is created only when company profiles exist. An empty result
                // keeps the previous list, but the method then returns false.
                if (listCompanyProfiles != null && listCompanyProfiles.Count > 0)
                {
                    listConnectionProfile = new List<ConnectionProfile>();

                    foreach (var company in listCompanyProfiles)
                    {
                        ConnectionProfile connectionProfile;

                        // For each company, a Voyager profile is produced when the configured type
                        // is Voyager or Both and the company has a Voyager URL. The Voyager Plus
                        // block below does the same for VoyagerPlus or Both, so one company can
                        // yield two profiles.
                        if (talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.Voyager || talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.Both)
                        {
                            if (!string.IsNullOrWhiteSpace(company.VoyURL))
                            {
                                // An already stored matching profile is reused as is. A new one is
                                // built from the company record only when none is found.
                                connectionProfile = dalConnectionProfile.GetVoyagerProfile(company);

                                if (connectionProfile == null)
                                {
                                    connectionProfile = new ConnectionProfile
                                    {
                                        AuthenticationMethod = AuthenticationMethods.Café
                                    };
                                    if (string.IsNullOrWhiteSpace(company.Description))
                                    {
                                        connectionProfile.Alias = company.VoyURL.Substring(company.VoyURL.LastIndexOf("/") + 1,
                                        (company.VoyURL.Length - (company.VoyURL.LastIndexOf("/") + 1))) + company.DBName;
                                    }
                                    else
                                    {
                                        connectionProfile.Alias = company.Description;
                                    }
                                    connectionProfile.WebShare = company.VoyURL;
                                    connectionProfile.WebShareType = WebshareTypes.Voyager;
                                    connectionProfile.IsDefault = false;
                                    // The advanced-security string is compared to "true" without
                                    // regard to case. This requires HasAdvancedSecurity to be
                                    // non-null, and otherwise the catch below handles the
                                    // exception.
                                    connectionProfile.IsAdvancedSecurity = ((company.HasAdvancedSecurity.ToLower() == "true") ? true : false);
                                    connectionProfile.DatabaseServer = company.DBServer;
                                    connectionProfile.DatabaseName = company.DBName;
                                    connectionProfile.CredentialName = company.CredentialName;
                                    connectionProfile.WebShareType = WebshareTypes.Voyager;
                                    connectionProfile.CompanyCode = company.CompanyCode;
                                }

                                // Reused and newly built profiles are both added, and the counter
                                // grows by one for each added profile.
                                listConnectionProfile.Add(connectionProfile);

                                VoyagerProfileCountInThisCompany++;
                            }
                        }

                        if (talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.VoyagerPlus || talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.Both)
                        {
                            if (!string.IsNullOrWhiteSpace(company.VoyPlusURL))
                            {
                                connectionProfile = dalConnectionProfile.GetVoyagerPlusProfile(company);

                                if (connectionProfile == null)
                                {
                                    connectionProfile = new ConnectionProfile
                                    {
                                        AuthenticationMethod = AuthenticationMethods.Café
                                    };

                                    if (string.IsNullOrWhiteSpace(company.Description))
                                    {
                                        connectionProfile.Alias = company.VoyPlusURL.Substring(company.VoyPlusURL.LastIndexOf("/") + 1,
                                            (company.VoyPlusURL.Length - (company.VoyPlusURL.LastIndexOf("/") + 1))) + company.DBName;
                                    }
                                    else
                                    {
                                        connectionProfile.Alias = company.Description;
                                    }
                                    connectionProfile.WebShare = company.VoyPlusURL;
                                    connectionProfile.WebShareType = WebshareTypes.VoyagerPlus;
                                    connectionProfile.IsDefault = false;
                                    connectionProfile.IsAdvancedSecurity = ((company.HasAdvancedSecurity.ToLower() == "true") ? true : false);
                                    connectionProfile.DatabaseServer = company.DBServer;
                                    connectionProfile.DatabaseName = company.DBName;
                                    connectionProfile.CredentialName = company.CredentialName;
                                    connectionProfile.WebShareType = WebshareTypes.VoyagerPlus;
                                    connectionProfile.CompanyCode = company.CompanyCode;
                                }

                                listConnectionProfile.Add(connectionProfile);

                                VoyagerProfileCountInThisCompany++;
                            }
                        }
                    }
                }
                
                // Returns false when there are no company profiles or when no profile of the
                // configured type was added, so FetchCafeProfiles shows the "not found" toast.
                if (listCompanyProfiles == null || VoyagerProfileCountInThisCompany == 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged as an error and reported as "nothing fetched" rather
                // than rethrown.
                Utils.talrarelDatabaseLogging.LogMessage(e.Message + ". Source: talrarelAddEditCafeProperty.CreateConnectionProfiles.",
                                    talrarelDatabaseLogging.talrarelLogType.ERROR);

                return false;
            }
        }

        private async Task<bool> CheckCameraPermission()
        {
            bool bIsPermitted;

            try
            {
                // Checks the current camera permission status first. A request is made only when
                // permission is not already granted.
                bIsPermitted = (await Permissions.CheckStatusAsync<Permissions.Camera>() == PermissionStatus.Granted);

                if (!bIsPermitted)
                {
                    // After the request, the status is read again, and that second check alone
                    // decides the result. If it is still not granted, a toast explains why the
                    // camera is needed.
                    await Permissions.RequestAsync<Permissions.Camera>();

                    bIsPermitted = (await Permissions.CheckStatusAsync<Permissions.Camera>() == PermissionStatus.Granted);

                    if (!bIsPermitted)
                    {
                        DisplayToast("The App requires camera permission to scan the QRCode. Please grant the permission and try again.", ToastType.Information);
                    }
                }
            }
            catch
            {
                // Any exception from the permission API counts as not permitted, so callers skip
                // the QR pages.
                bIsPermitted = false;
            }

            return bIsPermitted;
        }

        #endregion
    }
}
