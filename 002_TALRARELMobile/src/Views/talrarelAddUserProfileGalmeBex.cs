/*
 * Lets the user choose between two sign-in modes for a connection profile: a mode keyed by a
 * tenant subdomain, which is typed, given as a URL or scanned from a QR code, and a manual mode.
 * The constructor builds two tappable rows. Each proceed action records AuthenticationMethod and
 * calls NextButtonClicked. That method wipes stored login records, makes sure a default connection
 * profile exists, and derives tenant and domain names from the entry text when the subdomain mode
 * is chosen. It then writes those names to both the session and the profile, saves, and pops this
 * page. The QR tile first checks camera permission and then pushes the scanner page, passing it
 * the parent page and theme names.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// The view used for choosing the authentication mode of the Galmebex platform.
    /// </summary>
    internal class talrarelAddUserProfileGalmeBex : talrarelBaseContentPage3, System.ComponentModel.INotifyPropertyChanged
    {
        #pragma warning disable 0618

        /// <summary>
        /// Data access for connection profiles; NextButtonClicked reads the default profile through
        /// it and saves it, once or twice.
        /// </summary>
        private readonly BaseData.talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();

        /// <summary>
        /// Holds the raw text that NextButtonClicked parses; a blank value is overwritten there
        /// with a fixed default subdomain.
        /// </summary>
        private talrarelEntry entryCaldanexOneURLOrSubdomain;
        private talrarelStackLayout layoutContent;
        /// <summary>
        /// Kept as a field so NextButtonClicked can disable it while it works and re-enable it if
        /// that work throws.
        /// </summary>
        private talrarelIcon iconProceedCaldanexOne;
        /// <summary>
        /// Kept as a field for the same disable and re-enable handling in NextButtonClicked.
        /// </summary>
        private talrarelIcon iconProceedManual;

        /// <summary>
        /// The caller's page. It is forwarded to the QR scanner page, which creates a fresh
        /// instance of its type after a successful scan.
        /// </summary>
        private readonly talrarelBaseContentPage3 parentPage;

        /// <summary>
        /// Result of the last URL or subdomain parse; its Host supplies the tenant and domain
        /// names.
        /// </summary>
        private Uri uriCaldanexOne;
        /// <summary>
        /// Outcome of treating the entry text as a full URL.
        /// </summary>
        private bool bIsValidCaldanexOneURL;
        /// <summary>
        /// Outcome of treating the entry text as a bare subdomain; it is assigned only when the URL
        /// attempt fails.
        /// </summary>
        private bool bIsValidCaldanexOneSubdomain;

        /// <summary>
        /// Theme names are kept so the pushed QR scanner page uses the same theme as this page.
        /// </summary>
        private readonly string sThemeFileName = string.Empty;
        private readonly string sVariationThemeName = string.Empty;

        /// <summary>
        /// Set by each proceed action just before NextButtonClicked, which branches on it.
        /// </summary>
        public Utils.AuthenticationMethods AuthenticationMethod { get; set; }

        /// <summary>
        /// Used by name as the binding path for the entry's Text in RenderLayout.
        /// </summary>
        public string CaldanexOneURLOrSubdomain { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public talrarelAddUserProfileGalmeBex(talrarelBaseContentPage3 sender, string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            parentPage = sender;

            sThemeFileName = themeFileName;
            sVariationThemeName = variationThemeName;

            // The layout is built once, here. The handlers it attaches are what drive the page
            // later.
            RenderLayout();
        }

        /// <summary>
        /// Renders the layout.
        /// </summary>
        private void RenderLayout()
        {
            // Set title widget.
            Title = TALRAREL.Mobile.Resources.FXResources.Settings_AuthenticationMode_Title;

            // Layout for the page contents.
            layoutContent = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 30)
            };

            // Set the content section of the page.
            SetContent(layoutContent, false);

            // First row: a vertical stack of labels, the QR tile, "OR" and the subdomain entry,
            // with the proceed arrow beside it on the right.
            talrarelStackLayout layoutCaldanexOne = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = StackTypes.Cell,
                Padding = 10,
            };

            layoutContent.Children.Add(layoutCaldanexOne);

            talrarelStackLayout layoutLabelsCaldanexOne = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            layoutCaldanexOne.Children.Add(layoutLabelsCaldanexOne);

            // Title label
            talrarelLabel lblTitleCaldanexOne = new talrarelLabel
            {
                LabelType = LabelTypes.PageSubTitle,
                Text = TALRAREL.Mobile.Resources.FXResources.CaldanexOne,
                Margin = new Thickness(5, 0, 0, 0),
                AccessibilityID = "acc_id_lbl_yardione"
            };
            layoutLabelsCaldanexOne.Children.Add(lblTitleCaldanexOne);

            // Set subtitle.
            talrarelLabel lblSubTitleCaldanexOne = new talrarelLabel
            {
                Text = TALRAREL.Mobile.Resources.FXResources.Settings_AddUserProfile_CaldanexOne,
                LabelType = LabelTypes.SmallText,
                Margin = new Thickness(5, 0, 0, 0)
            };
            layoutLabelsCaldanexOne.Children.Add(lblSubTitleCaldanexOne);

            // Tapping this tile selects the subdomain mode and opens the scanner instead of
            // parsing the entry.
            talrarelIconTile qrCodeIconTile = new talrarelIconTile
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TileIcon = Utils.IconSet.fa_Qrcode,
                IconSize = PageIcon.IconSize * 1.5,
                IconColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Variables.Colors.Primary),
                Text = "Scan QR Code",
                TextPosition = talrarelIconTile.TextPositions.OutsideRightOfIcon,
                Margin = 0,
                Padding = 0
            };

            // AuthenticationMethod is set before the permission prompt, so it stays on the
            // subdomain mode even when permission is refused.
            qrCodeIconTile.TileClicked += async (sender, e) =>
            {
                AuthenticationMethod = Utils.AuthenticationMethods.CaldanexOne;

                if (await CheckCameraPermission())
                {
                    // The scanner gets the parent page, not this one, so a successful scan can
                    // rebuild the parent and make it the new navigation root.
                    await Navigation.PushAsync(new talrarelAddCaldanexOneSubdomainViaQRCode(parentPage, sThemeFileName, sVariationThemeName));
                }
            };

            layoutLabelsCaldanexOne.Children.Add(qrCodeIconTile);

            // Title label
            talrarelLabel lblORTitleCaldanexOne = new talrarelLabel
            {
                Text = "OR",
                LabelType = LabelTypes.SmallText,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 0, 0, 0)
            };
            layoutLabelsCaldanexOne.Children.Add(lblORTitleCaldanexOne);

            entryCaldanexOneURLOrSubdomain = new talrarelEntry
            {
                Placeholder = "Enter Subdomain",
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AccessibilityID = "acc_id_txt_yardioneurlorsubdomain"
            };

            entryCaldanexOneURLOrSubdomain.SetBinding(talrarelEntry.TextProperty, "CaldanexOneURLOrSubdomain");
            layoutLabelsCaldanexOne.Children.Add(entryCaldanexOneURLOrSubdomain);

            // Pressing the keyboard's return key does the same as tapping this row's arrow.
            entryCaldanexOneURLOrSubdomain.Completed += (object sender, EventArgs args) =>
            {
                AuthenticationMethod = Utils.AuthenticationMethods.CaldanexOne;
                NextButtonClicked();
            };

            iconProceedCaldanexOne = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Icon = Utils.IconSet.md_Keyboard_Arrow_Right,
                IconSize = PageIcon.IconSize * 1.5,
                IconColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Variables.Colors.Primary)
            };

            iconProceedCaldanexOne.IconClicked += (sender, e) =>
            {
                AuthenticationMethod = Utils.AuthenticationMethods.CaldanexOne;
                NextButtonClicked();
            };

            layoutCaldanexOne.Children.Add(iconProceedCaldanexOne);

            // Second row for manual mode: labels and a proceed arrow, with no input.
            talrarelStackLayout layoutManual = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = StackTypes.Cell,
                Padding = 10,
            };

            layoutContent.Children.Add(layoutManual);

            talrarelStackLayout layoutLabelsManual = new talrarelStackLayout();
            layoutManual.Children.Add(layoutLabelsManual);

            // Title label
            talrarelLabel lblTitleManual = new talrarelLabel
            {
                LabelType = LabelTypes.PageSubTitle,
                Text = TALRAREL.Mobile.Resources.FXResources.SiteManager,
                Margin = new Thickness(5, 0, 0, 0),
                AccessibilityID = "acc_id_lbl_manual"
            };
            layoutLabelsManual.Children.Add(lblTitleManual);

            // Set subtitle.
            talrarelLabel lblSubTitleManual = new talrarelLabel
            {
                Text = TALRAREL.Mobile.Resources.FXResources.Settings_AddUserProfileGalmeBex_Manual,
                LabelType = LabelTypes.SmallText,
                Margin = new Thickness(5, 0, 0, 0)
            };
            layoutLabelsManual.Children.Add(lblSubTitleManual);

            iconProceedManual = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Icon = Utils.IconSet.md_Keyboard_Arrow_Right,
                IconSize = PageIcon.IconSize * 1.5,
                IconColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Variables.Colors.Primary)
            };

            iconProceedManual.IconClicked += (sender, e) =>
            {
                // Manual mode ignores the entry text. NextButtonClicked leaves tenant and domain
                // empty in both the session and the profile.
                AuthenticationMethod = Utils.AuthenticationMethods.Manual;
                NextButtonClicked();
            };

            layoutManual.Children.Add(iconProceedManual);

        }

        /// <summary>
        /// Runs from event handlers, hence async void; every exception is caught inside. Flow:
        /// disable the arrows, reset login state, ensure a profile exists, derive the names, save,
        /// then pop.
        /// </summary>
        private async void NextButtonClicked()
        {
            // Both arrows are disabled first so a tap cannot start a second run while this one
            // awaits. Success leaves the page, so they are re-enabled only on failure.
            iconProceedCaldanexOne.IsEnabled = false;
            iconProceedManual.IsEnabled = false;

            try
            {
                // Clear all the Login Info table records.
                new talrarelLoginInfoDAL().DeleteAll();

                // Session names are cleared up front. The manual branch therefore ends with both
                // empty, and the subdomain branch overwrites them only with what it parses.
                talrarelSession.DomainName = string.Empty;
                talrarelSession.TenantName = string.Empty;

                // With no default profile, one is built in manual mode whose alias and endpoint
                // depend on the debug configuration flag. Code below then changes its mode and
                // names and saves it again.
                var connectionProfile = dalConnectionProfile.GetDefaultProfile();

                if (connectionProfile == null)
                {
                    ConnectionProfile connProfile = new ConnectionProfile
                    {
                        Alias = talrarelConfigurations.IsDebugModeON ? "GalmeBex QA" : "GalmeBex Live",
                        AuthenticationMethod = Utils.AuthenticationMethods.Manual,
                        CompanyCode = string.Empty,
                        DatabaseServer = string.Empty,
                        DatabaseName = string.Empty,
                        IsAdvancedSecurity = false,
                        CredentialName = string.Empty,
                        WebShare = talrarelConfigurations.IsDebugModeON ? "https://api-qa.galmebex.example/GalmeBexAPI.aspx" : "https://api.galmebex.example/GalmeBexAPI.aspx",
                        WebShareType = Utils.WebshareTypes.RentCafé,
                        IsDefault = true,
                        IsCaldanexOne = false,
                        DomainName = string.Empty,
                        TenantName = string.Empty,
                        LoginType = string.Empty
                    };

                    // Saved right away and reused as connectionProfile, so the code below treats
                    // new and existing profiles the same way.
                    dalConnectionProfile.Save(connProfile, true);
                    connectionProfile = connProfile;
                }

                if (AuthenticationMethod == Utils.AuthenticationMethods.CaldanexOne)
                {
                    string sTenantName = string.Empty;
                    string sDomainName = string.Empty;

                    // Blank input falls back to a fixed default subdomain, written into the
                    // visible entry so both the parse below and the user see it.
                    if (string.IsNullOrWhiteSpace(entryCaldanexOneURLOrSubdomain.Text))
                    {
                        entryCaldanexOneURLOrSubdomain.Text = "yardisystems";
                    }

                    // check if it is a full URL
                    bIsValidCaldanexOneURL = Uri.TryCreate(entryCaldanexOneURLOrSubdomain.Text.ToLower(), UriKind.RelativeOrAbsolute, out uriCaldanexOne);

                    // The RelativeOrAbsolute parse also accepts plain words as relative URIs, so
                    // this first test seldom fails; the real URL test is the next one.
                    if (bIsValidCaldanexOneURL)
                    {
                        // Splitting on dots: two or more parts means the text contains at least
                        // one dot.
                        string[] sUrlStrArr = entryCaldanexOneURLOrSubdomain.Text.Split(".");

                        if (entryCaldanexOneURLOrSubdomain.Text.ToLower().Contains("yardione") && sUrlStrArr.Count() >= 2)
                        {
                            bIsValidCaldanexOneURL = uriCaldanexOne.IsAbsoluteUri || Uri.TryCreate(("https://" + entryCaldanexOneURLOrSubdomain.Text.Trim()).ToLower(), UriKind.Absolute, out uriCaldanexOne);
                        }
                        else
                        {
                            // Text without a dot or without the marker is not treated as a URL, so
                            // it falls through to the subdomain parse.
                            bIsValidCaldanexOneURL = false;
                        }
                    }

                    // check if it is a subdomain
                    if (!bIsValidCaldanexOneURL)
                    {
                        bIsValidCaldanexOneSubdomain = Uri.TryCreate(("https://" + entryCaldanexOneURLOrSubdomain.Text.Trim() + ".yardione.example").ToLower(), UriKind.RelativeOrAbsolute, out uriCaldanexOne);
                    }

                    // if either is valid
                    if (bIsValidCaldanexOneURL || bIsValidCaldanexOneSubdomain)
                    {
                        // Guards against a failed parse, which leaves the out parameter null.
                        if (uriCaldanexOne != null)
                        {
                            // The tenant is the host up to its first dot and the domain is the
                            // rest. For example, host "acme.one.example" has IndexOf 4, giving
                            // tenant "acme" and domain "one.example". A host without a dot leaves
                            // both names empty.
                            string sDomain = uriCaldanexOne.Host;

                            if (sDomain.Contains("."))
                            {
                                sTenantName = sDomain.Substring(0, sDomain.IndexOf("."));
                                sDomainName = sDomain.Replace(sTenantName + ".", "");
                            }
                            else
                            {
                                sTenantName = string.Empty;
                                sDomainName = string.Empty;
                            }
                        }
                    }

                    // The session is marked for this mode even when no names were derived; tenant
                    // and domain then stay empty.
                    talrarelSession.IsCaldanexOneLogin = true;
                    talrarelSession.TenantName = sTenantName;
                    talrarelSession.DomainName = sDomainName;

                    connectionProfile.AuthenticationMethod = Utils.AuthenticationMethods.CaldanexOne;
                }
                else
                {
                    talrarelSession.IsCaldanexOneLogin = false;
                    connectionProfile.AuthenticationMethod = Utils.AuthenticationMethods.Manual;
                }

                // The profile copies the mode flag and names from the session, so both hold the
                // same values once saved.
                connectionProfile.IsCaldanexOne = talrarelSession.IsCaldanexOneLogin;
                connectionProfile.DomainName = talrarelSession.DomainName;
                connectionProfile.TenantName = talrarelSession.TenantName;
                dalConnectionProfile.Save(connectionProfile, true);

                // On success this page is left, so the disabled arrows are never seen again.
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
                // Any failure above, in data access, parsing or navigation, is swallowed. Only the
                // arrows are re-enabled so the user can try again.
                iconProceedCaldanexOne.IsEnabled = true;
                iconProceedManual.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns true only when camera permission is granted, either already or after one
        /// request. A refusal shows a toast and returns false, and any exception also returns
        /// false.
        /// </summary>
        private async Task<bool> CheckCameraPermission()
        {
            bool bIsPermissionGranted = false; ;

            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                if (status != PermissionStatus.Granted)
                {
                    // The request's own result is not used; the status is read again afterwards to
                    // decide.
                    await Permissions.RequestAsync<Permissions.Camera>();

                    status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                    if (status != PermissionStatus.Granted)
                    {
                        DisplayToast("The App requires camera permission to scan the QRCode. Please grant the permission and try again.", ToastType.Information);
                    }
                    else
                    {
                        bIsPermissionGranted = true;
                    }

                }
                else
                {
                    bIsPermissionGranted = true;
                }
            }
            catch (Exception)
            {
                bIsPermissionGranted = false;
            }

            return bIsPermissionGranted;
        }
    }
}
