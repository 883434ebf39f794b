/*
 * Shows connection profiles received from an ID token that are not yet stored locally, and lets
 * the user pick one or, when the configuration allows it, several to save. Each time the page
 * appears, RenderLayout rebuilds one tappable grid per new profile. Taps go through SelectProfile,
 * which keeps listSelectedProfiles and the checkbox icons in step. The Done button hands that list
 * to DoneButtonClicked: a single selection is checked, saved as the default and the login state
 * persisted before the parent page type is recreated as root. Several selections open a popup
 * where the user picks the default, which SelectDefaultProfile then saves together with the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using global::TALRAREL.Mobile.BaseApp;
using global::TALRAREL.Mobile.BaseData;
using global::TALRAREL.Mobile.Controls;
using global::TALRAREL.Mobile.Models;
using global::TALRAREL.Mobile.Resources;
using global::TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALRAREL.Mobile.Views
{
    /// <summary>Displays the imported connection profiles for selection</summary>
    internal class talrarelViewImportedProfiles : talrarelBaseContentPage3
    {
        #region Controls

        /// <summary>Layout containing fields</summary>
        private talrarelStackLayout layoutMain;

        /// <summary>Layout contains the imported profile content</summary>
        private talrarelStackLayout layoutContent;
        
        /// <summary>The buttonDone</summary>
        private talrarelButton buttonDone;
        #endregion

        #region Private Variables
        
        /// <summary>Getting the importd page</summary>
        private readonly talrarelBaseContentPage3 parentPage;

        /// <summary>Getting the connectionProfile data accesss layer</summary>
        private readonly talrarelConnectionProfileDAL dalConnectionProfile = new();
        
        /// <summary>Used to hold list of profile imported from ID token</summary>
        private readonly List<ConnectionProfile> listImportedProfile = new();

        /// <summary>Used to hold list of profile selected by the user</summary>
        private readonly List<ConnectionProfile> listSelectedProfiles = new();
        
        /// <summary>The view being displayed, if any</summary>
        private View popupView;
        
        /// <summary>Used to hold list of removable profile</summary>
        private readonly List<ConnectionProfile> listRemoveProfile = new();

        #endregion

        #region Constructor

        /// <summary>Initialize Screen Controls and Events handler</summary>
        public talrarelViewImportedProfiles(talrarelBaseContentPage3 sender, List<ConnectionProfile> listConnectionProfile, string themeFileName = "", string variationThemeName = "")
            : base(0, themeFileName, variationThemeName)
        {
            // The caller page is kept so Done can either build a new instance of its type as the
            // root page or, after the popup, reuse this same instance.
            parentPage = sender;            
            // Replaces the empty list from the field initializer with the caller's own list
            // object, so later changes to these profiles (IsDefault, blanked fields) are seen
            // through the caller's list too.
            listImportedProfile = listConnectionProfile;
            Title = FXResources.Settings_ImportedProfiles_Title;

            // Sets this page's back button title on iOS only; the same title is set again on
            // appearing and on disappearing.
            if (Device.RuntimePlatform == Device.iOS)
                NavigationPage.SetBackButtonTitle(this, "Login");
        }
        #endregion

        #region PageEvents
        /// <summary>
        /// Every appearance rebuilds the whole layout from scratch, so coming back to this page
        /// redraws the list against the profiles stored at that moment.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
                NavigationPage.SetBackButtonTitle(this, "Login");

            RenderLayout();
        }
        #endregion

        #region private Methods

        /// <summary>
        /// Renders the layout.
        /// </summary>
        private void RenderLayout()
        {
            // A new layoutMain replaces any earlier content through SetContent, with 35 units of
            // bottom padding and no spacing between children.
            layoutMain = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 35),
            };

            SetContent(layoutMain);

            // In single-selection mode an info row with an icon and hint text sits above the list;
            // in multi-selection mode nothing is added here.
            if (!talrarelConfigurations.ImportMultipleProfiles)
            {
                var singleSelectionInfoLayout = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                };
                layoutMain.Children.Add(singleSelectionInfoLayout);

                var iconInfo = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Icon = IconSet.fa_InfoCircle,
                    IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info),
                };
                singleSelectionInfoLayout.Children.Add(iconInfo);

                //Setup modal info text
                var lblInfo = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "Only single profile selection is allowed.",
                    LabelType = LabelTypes.ItemSubTitle,
                    TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info),
                };
                singleSelectionInfoLayout.Children.Add(lblInfo);
            }

            // layoutContent holds only row grids, one per offered profile; SelectProfile casts
            // each child to Grid when it clears checkboxes.
            layoutContent = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 5,
                Margin = 0,
            };
            layoutMain.Children.Add(layoutContent);

            // Only profiles the data access layer cannot find by ID get a row, so a profile
            // already stored is never offered again. If every imported profile is stored, the list
            // is empty and Done reports that nothing is selected.
            foreach (var item in listImportedProfile)
            {
                if (dalConnectionProfile.GetProfileByID(item.ID) == null)
                {
                    layoutContent.Children.Add(GetProfileLayout(item));
                }
            }

            // The Done button is created on each render and routes to DoneButtonClicked, which
            // decides between direct save, the popup and an error from the selection count.
            buttonDone = new talrarelButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Text = "Done",
                IsPrimary = true,
                Margin = 0,
            };
            buttonDone.Clicked += (a, c) => DoneButtonClicked();
            // The button goes in as a separate content layer instead of into layoutMain.
            AddLayer(buttonDone, LayerType.ContentLayer);

        }


        /// <summary>
        /// Gets the profile layout.
        /// </summary>
        /// <param name="connectionProfile">The connection profile.</param>
        /// <returns>Forms.Grid.</returns>
        private Grid GetProfileLayout(ConnectionProfile connectionProfile)
        {
            // Builds one row for a profile: checkbox in column 0, alias on row 0, and web share,
            // database or credential, and server or security note on rows 1 to 3.
            var gridConnectionProfile = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 5,
                ColumnSpacing = 0,
                Padding = 5,
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.CellStack.DefaultValues.BackgroundColor),
            };

            //Renders the layout based on the Device size
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Tablet weights 0.05, 0.1, 0.75, 0.05 and 0.05 add up to 1. The alias, spanning
                // columns 1 and 2, gets 0.85 of the row width, and the detail rows, spanning
                // columns 1 to 4, get 0.95.
                gridConnectionProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });
                gridConnectionProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                gridConnectionProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });
                gridConnectionProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });
                gridConnectionProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });
            }
            else
            {
                // Phone weights 0.1, 0.2, 0.5, 0.1 and 0.1 give the checkbox a tenth of the width.
                // The alias gets 0.7 and the detail rows 0.9.
                gridConnectionProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                gridConnectionProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
                gridConnectionProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                gridConnectionProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                gridConnectionProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            }            

            // The box starts from the profile's IsDefault flag, not from listSelectedProfiles.
            // Being input-transparent, it lets taps reach the grid's recognizer. It is the only
            // icon placed directly in the grid, which SelectProfile depends on when it blanks the
            // other boxes.
            var iconDefaultCheckbox = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Icon = connectionProfile.IsDefault ? IconSet.md_Check_Box : IconSet.md_Check_Box_Outline_Blank,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                InputTransparent = true,
            };
            gridConnectionProfile.Children.Add(iconDefaultCheckbox, 0, 0);


            var labelAlias = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Text = connectionProfile.Alias,
                LabelType = LabelTypes.ItemTitle,
            };
            // No row definitions are declared; the row index passed to Children.Add creates rows 0
            // to 3 implicitly.
            gridConnectionProfile.Children.Add(labelAlias, 1, 0);
            Grid.SetColumnSpan(labelAlias, 2);

            var layoutWebShare = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 10,
            };
            gridConnectionProfile.Children.Add(layoutWebShare, 1, 1);
            Grid.SetColumnSpan(layoutWebShare, 4);

            var iconWebShare = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Icon = IconSet.fa_Globe,
                Padding = 0,
                Margin = 0,
                IconPadding = 0,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Text.ItemSubTitle.TextColor),
            };
            layoutWebShare.Children.Add(iconWebShare);

            // The web share is lower-cased for display only, and a null web share leaves the label
            // text null.
            var labelWebShare = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = connectionProfile.WebShare?.ToLower(),
                VerticalTextAlignment = TextAlignment.Center,
                LabelType = LabelTypes.ItemSubTitle,
                LineBreakMode = LineBreakMode.TailTruncation,
                Padding = new Thickness(5, 0, 5, 0),
                Margin = 0,
                TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
            };
            layoutWebShare.Children.Add(labelWebShare);


            var stacklayoutDB = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 10,
            };
            gridConnectionProfile.Children.Add(stacklayoutDB, 1, 2);
            Grid.SetColumnSpan(stacklayoutDB, 4);

            // Advanced security profiles show a lock icon, the others a database icon.
            var iconDatabase = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Icon = connectionProfile.IsAdvancedSecurity ? IconSet.md_Lock : IconSet.fa_Database,
                Padding = 0,
                Margin = 0,
                IconPadding = 0,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Text.ItemSubTitle.TextColor),
            };
            stacklayoutDB.Children.Add(iconDatabase);

            // For advanced security profiles the credential name is shown in place of the database
            // name; both are lower-cased and null-safe.
            var labelDB = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = connectionProfile.IsAdvancedSecurity ? connectionProfile.CredentialName?.ToLower() : connectionProfile.DatabaseName?.ToLower(),
                VerticalTextAlignment = TextAlignment.Center,
                LabelType = LabelTypes.ItemSubTitle,
                LineBreakMode = LineBreakMode.TailTruncation,
                Padding = new Thickness(5, 0, 5, 0),
                Margin = 0,
                TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
            };
            stacklayoutDB.Children.Add(labelDB);

            // Row 3 shows either a fixed advanced security note or the lower-cased database
            // server, chosen by the same IsAdvancedSecurity flag.
            if (connectionProfile.IsAdvancedSecurity)
            {
                var advancedSecurityInfoLayout = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 10,
                };
                gridConnectionProfile.Children.Add(advancedSecurityInfoLayout, 1, 3);
                Grid.SetColumnSpan(advancedSecurityInfoLayout, 4);

                var iconAdvancedSecurity = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Icon = IconSet.md_Check_Box,
                    Padding = 0,
                    Margin = 0,
                    IconPadding = 0,
                    IconColor = Theme.GetColor(Theme.talrarelStyle.Text.ItemSubTitle.TextColor),
                };
                advancedSecurityInfoLayout.Children.Add(iconAdvancedSecurity);

                var lblAdvancedSecurityInfo = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = "Advanced Voyager Security",
                    VerticalTextAlignment = TextAlignment.Center,
                    LabelType = LabelTypes.ItemSubTitle,
                    Padding = new Thickness(5, 0, 5, 0),
                    Margin = 0,
                    TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                };
                advancedSecurityInfoLayout.Children.Add(lblAdvancedSecurityInfo);
            }
            else
            {
                var databaseServerInfoLayout = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 10,
                };
                gridConnectionProfile.Children.Add(databaseServerInfoLayout, 1, 3);
                Grid.SetColumnSpan(databaseServerInfoLayout, 4);

                var iconDatabaseServerSecurity = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Icon = IconSet.fa_Server,
                    Padding = 0,
                    Margin = 0,
                    IconPadding = 0,
                    IconColor = Theme.GetColor(Theme.talrarelStyle.Text.ItemSubTitle.TextColor),
                };
                databaseServerInfoLayout.Children.Add(iconDatabaseServerSecurity);

                var lblDatabaseServerInfo = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = connectionProfile.DatabaseServer?.ToLower(),
                    VerticalTextAlignment = TextAlignment.Center,
                    LabelType = LabelTypes.ItemSubTitle,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Padding = new Thickness(5, 0, 5, 0),
                    Margin = 0,
                    TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                };
                databaseServerInfoLayout.Children.Add(lblDatabaseServerInfo);
            }

            // The whole grid is the tap target, and the closure passes this row's checkbox so
            // SelectProfile can change its icon.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (o, e) =>
            {
                SelectProfile(connectionProfile, iconDefaultCheckbox);
            };
            gridConnectionProfile.GestureRecognizers.Add(tapGestureRecognizer);

            return gridConnectionProfile;
        }


        /// <summary>
        /// Selects the profile.
        /// </summary>
        /// <param name="connectionProfile">The connection profile.</param>
        /// <param name="iconDefault">The icon default.</param>
        private void SelectProfile(ConnectionProfile connectionProfile, talrarelIcon iconDefault = null)
        {
            // Multi-selection mode toggles membership. Tapping a selected profile moves it from
            // listSelectedProfiles to listRemoveProfile and blanks its box. Tapping it again moves
            // it back and checks the box.
            if (talrarelConfigurations.ImportMultipleProfiles)
            {
                if (listSelectedProfiles != null && listImportedProfile.Count > 0)
                {
                    // Membership is decided by the list's equality test for ConnectionProfile.
                    if (listSelectedProfiles.Contains(connectionProfile))
                    {
                        _ = listSelectedProfiles.Remove(connectionProfile);
                        iconDefault.Icon = IconSet.md_Check_Box_Outline_Blank;
                        listRemoveProfile.Add(connectionProfile);
                    }
                    else
                    {
                        iconDefault.Icon = IconSet.md_Check_Box;
                        listSelectedProfiles.Add(connectionProfile);

                        // Dropping it from listRemoveProfile here keeps a profile from sitting in
                        // both lists at once.
                        if (listRemoveProfile.Contains(connectionProfile))
                        {
                            _ = listRemoveProfile.Remove(connectionProfile);
                        }

                    }
                }

            }
            else if (listSelectedProfiles != null)
            {
                // Single-selection mode keeps at most one entry. Example: tapping A gives [A] with
                // A checked. Tapping B clears the list to [B], checks B and blanks every other
                // box. Tapping B again empties the list and blanks B.
                if (listSelectedProfiles.Count == 0)
                {
                    listSelectedProfiles.Add(connectionProfile);
                    iconDefault.Icon = IconSet.md_Check_Box;
                }
                else if (listSelectedProfiles.Count == 1)
                {
                    // Tapping the profile that is already selected deselects it and records it in
                    // listRemoveProfile.
                    if (listSelectedProfiles.First() == connectionProfile)
                    {
                        _ = listSelectedProfiles.Remove(connectionProfile);
                        iconDefault.Icon = IconSet.md_Check_Box_Outline_Blank;
                        listRemoveProfile.Add(connectionProfile);
                    }
                    else
                    {
                        listSelectedProfiles.Clear();
                        listSelectedProfiles.Add(connectionProfile);
                        iconDefault.Icon = IconSet.md_Check_Box;
                        // Walks every row grid in layoutContent and blanks each child whose exact
                        // type is talrarelIcon, except the box just checked. Only checkbox icons
                        // are direct grid children; the other icons sit inside nested stack
                        // layouts and are left alone.
                        foreach (var layout in layoutContent.Children)
                        {
                            foreach (var target in ((Grid)layout).Children)
                            {
                                if (target.GetType() == typeof(talrarelIcon))
                                {
                                    var icon = (talrarelIcon)target;
                                    if (icon != iconDefault)
                                    {
                                        icon.Icon = IconSet.md_Check_Box_Outline_Blank;
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Dones the button clicked.
        /// </summary>
        private void DoneButtonClicked()
        {
            // The current default is read before any checks, but it is changed only after the
            // single selection passes both checks below.
            var savedDefaultProfile = dalConnectionProfile.GetDefaultProfile();   

            // For one profile only
            if (listSelectedProfiles != null && listSelectedProfiles.Count == 1)
            {
                // With exactly one selection, that profile becomes the default at once, without
                // the popup.
                var importedProfile = listSelectedProfiles[0];
                // A web share failing IsURLValid, or an advanced security profile with an empty
                // credential name, ends here with a toast, and nothing is saved.
                if (!importedProfile.WebShare.IsURLValid())
                {
                    DisplayToast("Invalid profile, Please select profile having valid Webshare.", ToastType.Error, "Error");
                    return;
                }
                if (importedProfile.IsAdvancedSecurity && string.IsNullOrEmpty(importedProfile.CredentialName))
                {
                    DisplayToast("Invalid profile, Please select profile having valid Credential Name.", ToastType.Error);
                    return;
                }

                // The old default is cleared and saved first, so it no longer carries the flag
                // once the imported profile is saved as default.
                if (savedDefaultProfile != null)
                {
                    savedDefaultProfile.IsDefault = false;
                    dalConnectionProfile.Save(savedDefaultProfile, true);
                }

                importedProfile.IsDefault = true;
                // Null or whitespace text fields are stored as empty strings. For example, an
                // alias of "   " becomes "", while a non-blank value is kept untrimmed.
                importedProfile.Alias = string.IsNullOrWhiteSpace(importedProfile.Alias) ? "" : importedProfile.Alias;
                importedProfile.WebShare = string.IsNullOrWhiteSpace(importedProfile.WebShare) ? "" : importedProfile.WebShare;
                importedProfile.DatabaseName = string.IsNullOrWhiteSpace(importedProfile.DatabaseName) ? "" : importedProfile.DatabaseName;
                importedProfile.DatabaseServer = string.IsNullOrWhiteSpace(importedProfile.DatabaseServer) ? "" : importedProfile.DatabaseServer;
                importedProfile.CredentialName = string.IsNullOrWhiteSpace(importedProfile.CredentialName) ? "" : importedProfile.CredentialName;
                // The session's current profile is the same object that is saved on the next line.
                talrarelSession.CurrentProfile = importedProfile;
                dalConnectionProfile.Save(importedProfile, true);

                // Turns off the profile import flag in the configuration once a profile has been
                // saved.
                talrarelConfigurations.DoImportCaldanexOneProfiles = false;
                var logInfoDAL = new talrarelLoginInfoDAL();
                // All stored login records are deleted before the new one is saved, so this record
                // replaces any earlier ones.
                logInfoDAL.DeleteAll();
                // The record copies the session's user, tenant, token and address values with
                // RememberMe on; cookies are stored as one string from ToCookieString.
                var loginInfo = new LoginInfo()
                {
                    UserName = talrarelSession.UserName,
                    UserEmail = talrarelSession.UserEmail,
                    Password = talrarelSession.UserPassword,
                    RememberMe = true,
                    IsCaldanexOneLogin = talrarelSession.IsCaldanexOneLogin,
                    IsElevateLogin = talrarelSession.IsElevateLogin,
                    CompanyCode = talrarelSession.CompanyCode,
                    DomainName = talrarelSession.DomainName,
                    TenantName = talrarelSession.TenantName,
                    ID_Token = talrarelSession.ID_Token,
                    Access_Token = talrarelSession.Access_Token,
                    Access_Token_Start_Time = talrarelSession.Access_Token_Start_Time,
                    Access_Token_End_Time = talrarelSession.Access_Token_End_Time,
                    Refresh_Token = talrarelSession.Refresh_Token,
                    CaldanexOneURL = talrarelSession.CaldanexOneURL,
                    CaldanexOneCookies = talrarelSession.CaldanexOneCookies.ToCookieString(),
                    ModifiedOn = DateTime.Now,

                };
                // ServerTimeStamp reuses the DateTime.Now value already in ModifiedOn rather than
                // taking a second clock reading.
                loginInfo.ServerTimeStamp = loginInfo.ModifiedOn;
                logInfoDAL.Save(loginInfo, true);

                if (parentPage != null)
                {
                    // A new instance of the parent page's own type is built by reflection and made
                    // the root of a new navigation page. Type.GetType with true throws if the type
                    // is not found, Activator.CreateInstance needs a public parameterless
                    // constructor, and the cast needs a type deriving from
                    // talrarelBaseContentPage. Without a parent page the user stays here after
                    // saving.
                    object loginViewObject = Activator.CreateInstance(System.Type.GetType(parentPage.GetType().AssemblyQualifiedName, true));
                    Application.Current.MainPage = new talrarelNavigationPage(null, (talrarelBaseContentPage)loginViewObject, false, false);
                }
            }

            // show multiple profiles select a deafult user
            else if (listSelectedProfiles != null && listSelectedProfiles.Count > 1)
            {
                // Two or more selections open the popup, where one must be chosen as default;
                // nothing is saved until that choice is confirmed.
                DisplayPopupList(listSelectedProfiles);
            }
            else if (listSelectedProfiles == null || listSelectedProfiles.Count == 0)
            {
                // Reached when nothing is selected, including when every imported profile was
                // already stored and no rows were shown.
                DisplayToast("No Profiles Selected. Please select at least one profile.", ToastType.Error);
            }
        }

        /// <summary>
        /// Displays the popup.
        /// </summary>
        /// <param name="listConnectionProfile">The list connection profile.</param>
        private void DisplayPopupList(List<ConnectionProfile> listConnectionProfile)
        {
            // Any popup still open is closed first, so popupView only ever tracks the latest one.
            if (popupView != null)
            {
                ClosePopup(popupView);
            }
            // The shown view is kept so the popup's close icon and Done button can close it later.
            popupView = ShowPopup(GetProfilesPopup(listConnectionProfile), true, false, 90);
        }


        /// <summary>
        /// Gets the profiles popup.
        /// </summary>
        /// <param name="listConnectionProfile">The list connection profile.</param>
        /// <returns>Forms.View.</returns>
        private View GetProfilesPopup(List<ConnectionProfile> listConnectionProfile)
        {
            // Captured by the switch and Done closures below: it holds the profile whose switch
            // was last turned on, or null after that switch is turned off.
            ConnectionProfile defaultSelectedProfile = null;
            // The popup stacks a header with title and close icon, then the profile rows with
            // switches, then its own Done button.
            var popupContainer = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
            };

            var layoutHeader = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor),
                Padding = 10,
                Spacing = 10,
                Margin = 0,
            };
            popupContainer.Children.Add(layoutHeader);

            var lblTitle = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "Select Default Profile",
                Margin = 0,
            };
            lblTitle.TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor);
            layoutHeader.Children.Add(lblTitle);

            var iconClose = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Icon = IconSet.md_Close,
                IconColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor),
                Padding = 0,
                IconPadding = 0,
                Margin = 0,
            };
            layoutHeader.Children.Add(iconClose);
            // Closing the popup this way saves nothing, and the selection on the page stays as it
            // was.
            iconClose.IconClicked += (a, c) =>
            {
                if (popupView != null)
                {
                    ClosePopup(popupView);
                }
            };

            var layoutProfiles = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                StackType = StackTypes.Cell,
                Padding = new Thickness(10, 10, 10, 20),
                Spacing = 10,
                Margin = 0,
            };
            popupContainer.Children.Add(layoutProfiles);

            var buttonDone = new talrarelButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsPrimary = true,
                Text = "Done",
                Margin = 0,
            };
            // With no choice made, an error is shown and the popup stays open. An advanced
            // security profile without a credential name also returns with the popup open. An
            // invalid web share shows an error but falls through to closing the popup. A valid
            // choice is saved by SelectDefaultProfile before the popup closes.
            buttonDone.Clicked += (a, c) =>
            {
                if (defaultSelectedProfile == null)
                {
                    DisplayToast("Please select a default profile", ToastType.Error, "Error");
                    return;
                }
                if (!defaultSelectedProfile.WebShare.IsURLValid())
                {
                    DisplayToast("Invalid profile, Please select profile having valid Webshare.", ToastType.Error, "Error");
                }
                else
                {
                    if (defaultSelectedProfile.IsAdvancedSecurity && string.IsNullOrEmpty(defaultSelectedProfile.CredentialName))
                    {
                        DisplayToast("Invalid profile, Please select profile having valid Credential Name.", ToastType.Error);
                        return;
                    }

                    SelectDefaultProfile(defaultSelectedProfile);
                }

                if (popupView != null)
                {
                    ClosePopup(popupView);
                }
            };
            popupContainer.Children.Add(buttonDone);

            // Each selected profile gets a horizontal row holding a switch and its alias.
            foreach (var connectionProfile in listConnectionProfile)
            {
                var layoutInfoData = new talrarelStackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal,
                };
                layoutProfiles.Children.Add(layoutInfoData);

                // A divider follows every row except the one for the last profile in the list.
                if (connectionProfile != listConnectionProfile.LastOrDefault())
                {
                    Util.AddDivider(layoutProfiles);
                }

                // The switch Tag holds the alias, which is how the change handler tells this
                // switch apart from the others.
                var switchSelectDefault = new talrarelSwitch
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0),
                    Padding = 0,
                    Tag = connectionProfile.Alias,
                };
                layoutInfoData.Children.Add(switchSelectDefault);
                // Turning a switch on walks every stack layout in layoutProfiles and turns off
                // each switch whose Tag differs from this one, so the switches act as one choice.
                // Profiles sharing an alias stay on together. Turning a switch off clears the
                // chosen default.
                switchSelectDefault.ValueChanged += (sender, e) =>
                {
                    var localswitch = (talrarelSwitch)sender;

                    // NewValue is compared as lower-cased text, so the string "true" in any casing
                    // counts as on.
                    if (e.NewValue.ToLower() == "true")
                    {
                        foreach (var layout in layoutProfiles.Children)
                        {
                            if (layout.GetType() == typeof(talrarelStackLayout))
                            {
                                foreach (var target in ((talrarelStackLayout)layout).Children)
                                {
                                    if (target.GetType() == typeof(talrarelSwitch))
                                    {
                                        var @switch = (talrarelSwitch)target;
                                        if (@switch.Tag != localswitch.Tag)
                                        {
                                            @switch.IsToggled = false;
                                        }
                                        else
                                        {
                                            @switch.IsToggled = true;
                                        }
                                    }
                                }
                            }
                        }
                        defaultSelectedProfile = connectionProfile;
                    }
                    else
                    {
                        defaultSelectedProfile = null;
                    }
                };

                // Tapping anywhere on the row flips its switch, which then runs the change handler
                // above.
                var tapGestureRecognizer = new TapGestureRecognizer();
                layoutInfoData.GestureRecognizers.Add(tapGestureRecognizer);
                tapGestureRecognizer.Tapped += (a, b) =>
                {
                    switchSelectDefault.IsToggled = !switchSelectDefault.IsToggled;
                };

                var lblAlias = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Text = connectionProfile.Alias,
                    LabelType = LabelTypes.ItemTitle,
                };
                layoutInfoData.Children.Add(lblAlias);

            }
            return popupContainer;
        }


        /// <summary>
        /// Selects the default profile.
        /// </summary>
        /// <param name="profile">The profile.</param>
        private void SelectDefaultProfile(ConnectionProfile profile)
        {
            // Same demotion as the single-profile path: the stored default, if any, is cleared and
            // saved before the new one is flagged.
            var savedDefaultProfile = dalConnectionProfile.GetDefaultProfile();

            if (savedDefaultProfile != null)
            {
                savedDefaultProfile.IsDefault = false;
                dalConnectionProfile.Save(savedDefaultProfile, true);
            }

            // The chosen profile is saved with IsDefault set; every other selected profile is
            // saved with whatever IsDefault value it already carries.
            profile.IsDefault = true;
            dalConnectionProfile.Save(profile, true);
            foreach (var item in listSelectedProfiles)
            {
                if (item != profile)
                {
                    dalConnectionProfile.Save(item, true);
                }
            }

            // The default is read back from storage; if none is found, the user gets a toast and
            // stays on this page.
            if (dalConnectionProfile.GetDefaultProfile() == null)
            {
                DisplayToast("Please select default profile", ToastType.Error);
                return;
            }
            HideMenu();
            // Unlike the single-selection path, this reuses the existing parent page instance as
            // the new root instead of building a new one of its type.
            Application.Current.MainPage = new talrarelNavigationPage(null, parentPage, false, false);
        }

        /// <summary>
        /// Called when the page disappears; restores the default profile to the session.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Whenever the page is left, the stored default profile, if any, becomes the session's
            // current profile; with no stored default, the session keeps its earlier value.
            var connectionProfile = dalConnectionProfile.GetDefaultProfile();
            if (connectionProfile != null)
            {
                talrarelSession.CurrentProfile = connectionProfile;
            }

            if (Device.RuntimePlatform == Device.iOS)
                NavigationPage.SetBackButtonTitle(this, @"Login");
        }
        #endregion
    }
}
