/*
 * Shows each stored connection profile as a tappable card and lets the user choose the default
 * profile, edit one, delete one or add a new one. Each time the page appears, OnAppearing resets
 * per-visit state and calls RenderLayout, which rebuilds the content from the profile store and
 * asks GetProfileLayout for one grid per profile. A tap on a card goes to SetDefaultProfile, a tap
 * on its edit icon to EditIconClicked, and a tap on its delete icon to a confirmation dialog; all
 * of them read or write through the same talrarelConnectionProfileDAL instance. SetDefaultProfile
 * re-runs OnAppearing so the cards redraw with the new default. Deleting the last remaining
 * profile replaces the app's main page with a setup page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Resources;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Views.talrarelBaseContentPage3;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Needs the page that opened it, which is passed on to every add, edit and setup page created
    /// from here and may also be stored as the login page.
    /// </summary>
    class talrarelProfilesPage : talrarelBaseContentPage3
    {
        /// <summary>
        /// Gets the stored default profile appended to it each time OnAppearing runs.
        /// </summary>
        readonly List<ConnectionProfile> listConnectionProfile = new List<ConnectionProfile>();
        /// <summary>
        /// One data-access object serves rendering, default selection, editing and deletion, so
        /// every action here works against the same profile store.
        /// </summary>
        readonly talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();

        /// <summary>
        /// Both stacks are created anew on every RenderLayout call; layoutContent holds one grid
        /// per profile and is the stack a deleted card is removed from.
        /// </summary>
        talrarelStackLayout layoutMain;
        talrarelStackLayout layoutContent;

        talrarelButton buttonSave;

        /// <summary>
        /// Kept so the add, edit and setup pages opened from here receive the same opener.
        /// </summary>
        readonly talrarelBaseContentPage3 parentPage;
        
        /// <summary>
        /// Set when a delete icon is tapped and read by the confirmation callback, so deletion acts
        /// on the last profile whose delete icon was tapped; OnAppearing resets it to null.
        /// </summary>
        ConnectionProfile deleteConnectionProfile;

        /// <summary>
        /// The theme file and variation names are kept only to pass them on to the add, edit and
        /// setup pages.
        /// </summary>
        readonly string sThemeFileName = "";
        readonly string sVariationThemeName = "";

        /// <summary>
        /// Stores the opener and theme names, hides the menu and sets the title; the profile cards
        /// are not built here but in OnAppearing.
        /// </summary>
        public talrarelProfilesPage(talrarelBaseContentPage3 sender, string themeFileName = "", string variationThemeName = "")
            : base(0, themeFileName, variationThemeName)
        {
            this.parentPage = sender;
            this.sThemeFileName = themeFileName;
            this.sVariationThemeName = variationThemeName;

            HideMenu();

            this.Title = FXResources.Settings_Profiles_Title;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The parent page becomes the login page only when none is set yet, so an existing
            // value is kept.
            if (talrarelConfigurations.LoginPage == null)
            {
                talrarelConfigurations.LoginPage = this.parentPage;
            }

            deleteConnectionProfile = null;

            // Cleared on every appearance of this page.
            talrarelConfigurations.DoImportCaldanexOneProfiles = false;

            var profile = this.dalConnectionProfile.GetDefaultProfile();
            // The session fields are blanked only when a default profile exists and its
            // IsCaldanexOne flag is false; with no default profile, or a default with the flag
            // set, they are left as they are.
            if (profile != null)
            {
                if (!profile.IsCaldanexOne)
                {
                    talrarelSession.IsCaldanexOneLogin = false;
                    talrarelSession.UserEmail = string.Empty;
                    talrarelSession.DomainName = string.Empty;
                    talrarelSession.TenantName = string.Empty;
                }
            }

            // Runs on every appearance, so cards always reflect the store as it is now, including
            // changes made on pages pushed from here.
            this.RenderLayout();

            //Get Default Profile
            var defaultProfile = dalConnectionProfile.GetDefaultProfile();
            // When no default profile is stored, nothing is appended.
            if (defaultProfile != null)
            {
                listConnectionProfile.Add(defaultProfile);
            }
        }

        /// <summary>
        /// Builds the page from scratch: a new main stack set as the page content, a content stack
        /// filled with one card per profile in the order GetAllProfiles returns them, and the Add
        /// Profile button added as a separate content layer. Because both OnAppearing and
        /// SetDefaultProfile reach this method, each call replaces the previous cards.
        /// </summary>
        private void RenderLayout()
        {
            layoutMain = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 35)
            };

            this.SetContent(layoutMain);

            layoutContent = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 5,
                Margin = 0
            };

            layoutMain.Children.Add(layoutContent);

            // With no stored profiles the loop adds nothing and the page shows only the Add
            // Profile button.
            var allProfiles = dalConnectionProfile.GetAllProfiles();
            foreach (ConnectionProfile profile in allProfiles)
            {
                layoutContent.Children.Add(GetProfileLayout(profile));
            }

            buttonSave = new talrarelButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Text = "Add Profile",
                IsPrimary = true,
                Margin = 0
            };
            // The lambda discards the sender and event arguments; AddProfileClicked picks the page
            // to open from the setup configuration flags.
            buttonSave.Clicked += (a, e) => { AddProfileClicked(); };

            this.AddLayer(buttonSave, LayerType.ContentLayer);
        }

        /// <summary>
        /// Lays a profile out as a grid: row 0 holds the default marker, the alias, the edit icon
        /// and the delete icon; row 1 the web share; row 2 the database or credential name; row 3
        /// either an advanced-security marker or the server; and row 4 a subdomain line only when
        /// the profile has both IsAdvancedSecurity and IsCaldanexOne. Every handler created here
        /// captures this connectionProfile, so each card acts on its own profile.
        /// </summary>
        private Grid GetProfileLayout(ConnectionProfile connectionProfile)
        {
            Grid gridProfile = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 5,
                ColumnSpacing = 0,
                Padding = 5,
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.CellStack.DefaultValues.BackgroundColor)
            };

            // The five star widths add up to 1 in both branches and give each column that share of
            // the row. On a phone the alias, spanning columns 1 and 2, gets 0.2 + 0.5 = 0.7 of the
            // width; on a tablet it gets 0.1 + 0.75 = 0.85.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                gridProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });
                gridProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                gridProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });
                gridProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });
                gridProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });
            }
            else
            {
                gridProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.10, GridUnitType.Star) });
                gridProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.20, GridUnitType.Star) });
                gridProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                gridProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                gridProfile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            }


            // The icon is chosen by IsDefault; InputTransparent lets a tap on it pass through to
            // the grid's own tap recognizer, which makes the profile the default.
            talrarelIcon isDefaultImage = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Icon = connectionProfile.IsDefault ? IconSet.talrarel_Radiooff : IconSet.talrarel_Radio,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                InputTransparent = true
            };
            gridProfile.Children.Add(isDefaultImage, 0, 0);

            talrarelLabel labelName = new talrarelLabel()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Text = connectionProfile.Alias,
                LabelType = LabelTypes.ItemTitle,
            };

            // The default profile shows its alias and a "Default" badge side by side in one
            // horizontal stack; other profiles show the bare label. Either way the name takes
            // columns 1 and 2.
            if (connectionProfile.IsDefault)
            {
                talrarelStackLayout layoutProfileAndDefault = new talrarelStackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.Transparent
                };

                // Add the name label from ItemTitle style
                layoutProfileAndDefault.Children.Add(labelName);

                talrarelBadge badgeDefault = new talrarelBadge(true)
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BadgeTextPadding = new Thickness(5, 2, 5, 2),
                    CornerRadius = 5,
                    Text = "Default",
                    TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Primary),
                    BoxBorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Primary),
                    BoxColor = Color.Transparent
                };
                layoutProfileAndDefault.Children.Add(badgeDefault);

                gridProfile.Children.Add(layoutProfileAndDefault, 1, 0);
                Grid.SetColumnSpan(layoutProfileAndDefault, 2);
            }
            else
            {
                // Add the name label
                gridProfile.Children.Add(labelName, 1, 0);
                Grid.SetColumnSpan(labelName, 2);
            }

            // Add the edit icon
            talrarelIcon editIconView = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = connectionProfile.AuthenticationMethod == AuthenticationMethods.Manual,
                Icon = IconSet.md_Edit
            };

            // Passes the captured profile object itself, so EditIconClicked works on the instance
            // this card was built from.
            editIconView.IconClicked += (a, e) => { EditIconClicked(connectionProfile); };
            gridProfile.Children.Add(editIconView, 3, 0);

            // Add the delete icon
            talrarelIcon deleteIconView = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Icon = IconSet.talrarel_Delete
            };
            gridProfile.Children.Add(deleteIconView, 4, 0);
            // The tapped profile is copied to the shared field before the dialog opens, and the
            // Yes callback reads that field.
            deleteIconView.IconClicked += (a, e) =>
            {
                deleteConnectionProfile = connectionProfile;
                // On Yes the local database files are removed first, then the profile record is
                // deleted and settings are cleaned, then the card is taken off the page; on No
                // only the menu is hidden again.
                DisplayActionAlert("Are you sure you want to delete this profile? ", ActionAlertTypes.Warning, "Yes", () =>
                {
                    // Delete the local database file
                    DeleteDatabaseFile(deleteConnectionProfile);

                    dalConnectionProfile.Delete(deleteConnectionProfile);
                    dalConnectionProfile.CleanSettings();

                    // The card is removed only if it is still in layoutContent; if the layout has
                    // been rebuilt since this grid was created, the check is false and nothing is
                    // removed.
                    if (layoutContent.Children.Contains(gridProfile))
                    {
                        layoutContent.Children.Remove(gridProfile);
                    }

                    // After the last profile is deleted, a setup page becomes the app's main page,
                    // so the user cannot stay on an empty profile list.
                    if (dalConnectionProfile.GetAllProfiles().Count <= 0)
                    {
                        // Same rule as AddProfileClicked: the add/edit form is chosen only when
                        // manual setup is the sole enabled setup method; any other combination of
                        // flags leads to the add-user page.
                        if (talrarelConfigurations.IsManualSetupEnabled
                            && !talrarelConfigurations.IsCaldanexOneSetupEnabled
                            && !talrarelConfigurations.IsCafeSetupEnabled
                            && !talrarelConfigurations.IsQRCodeSetupEnabled)
                        {
                            talrarelBaseContentPage addEditPage = new talrarelAddEditProfile(this.parentPage, null, sThemeFileName, sVariationThemeName);
                            // Assigning MainPage replaces the whole navigation stack, including
                            // this page, with a new navigation page rooted at the setup page.
                            Application.Current.MainPage = new talrarelNavigationPage(null, addEditPage, true, false);
                        }
                        else
                        {
                            talrarelBaseContentPage addUserPage = new talrarelAddUserProfile(this.parentPage, sThemeFileName, sVariationThemeName);
                            Application.Current.MainPage = new talrarelNavigationPage(null, addUserPage, true, false);
                        }
                    }
                }, "No", () =>
                {
                    //Hide the menu
                    this.HideMenu();
                });
            };

            // Row 1: the web share, starting at column 1 and spanning four columns to the right
            // edge, under the alias and icons.
            talrarelStackLayout layoutWebShare = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 10
            };

            gridProfile.Children.Add(layoutWebShare, 1, 1);
            Grid.SetColumnSpan(layoutWebShare, 4);

            talrarelIcon iconWebShare = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Icon = IconSet.fa_Globe,
                Padding = 0,
                Margin = 0,
                IconPadding = 0,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Text.ItemSubTitle.TextColor)
            };

            layoutWebShare.Children.Add(iconWebShare);

            talrarelLabel labelWebShare = new talrarelLabel()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = connectionProfile.WebShare.ToLower(),
                VerticalTextAlignment = TextAlignment.Center,
                LabelType = LabelTypes.ItemSubTitle,
                LineBreakMode = LineBreakMode.CharacterWrap,
                Padding = new Thickness(5, 0, 5, 0),
                Margin = 0,
                TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText)
            };

            layoutWebShare.Children.Add(labelWebShare);

            // Row 2 shows the credential name for advanced-security profiles and the database name
            // otherwise, with the icon chosen by the same flag.
            talrarelStackLayout layoutDatabaseOrCredential = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 10
            };

            gridProfile.Children.Add(layoutDatabaseOrCredential, 1, 2);
            Grid.SetColumnSpan(layoutDatabaseOrCredential, 4);

            talrarelIcon iconDatabaseOrCredential = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Icon = connectionProfile.IsAdvancedSecurity ? IconSet.talrarel_Shield : IconSet.fas_Database,
                Padding = 0,
                Margin = 0,
                IconPadding = 0,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Text.ItemSubTitle.TextColor)
            };

            layoutDatabaseOrCredential.Children.Add(iconDatabaseOrCredential);

            talrarelLabel labelDatabaseOrCredential = new talrarelLabel()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = connectionProfile.IsAdvancedSecurity ? connectionProfile.CredentialName.ToLower() : connectionProfile.DatabaseName.ToLower(),
                VerticalTextAlignment = TextAlignment.Center,
                LabelType = LabelTypes.ItemSubTitle,
                LineBreakMode = LineBreakMode.CharacterWrap,
                Padding = new Thickness(5, 0, 5, 0),
                Margin = 0,
                TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText)
            };

            layoutDatabaseOrCredential.Children.Add(labelDatabaseOrCredential);

            // Row 3 differs by security mode: advanced-security profiles get a fixed marker line,
            // and the rest show their database server.
            if (connectionProfile.IsAdvancedSecurity)
            {
                talrarelStackLayout layoutAdvancedSecurity = new talrarelStackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 10
                };

                gridProfile.Children.Add(layoutAdvancedSecurity, 1, 3);
                Grid.SetColumnSpan(layoutAdvancedSecurity, 4);

                talrarelIcon iconAdvancedSecurity = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Icon = IconSet.md_Check_Box,
                    Padding = 0,
                    Margin = 0,
                    IconPadding = 0,
                    IconColor = Theme.GetColor(Theme.talrarelStyle.Text.ItemSubTitle.TextColor)
                };

                layoutAdvancedSecurity.Children.Add(iconAdvancedSecurity);

                talrarelLabel labelAdvancedSecurity = new talrarelLabel()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = "Advanced Voyager Security",
                    VerticalTextAlignment = TextAlignment.Center,
                    LabelType = LabelTypes.ItemSubTitle,
                    Padding = new Thickness(5, 0, 5, 0),
                    Margin = 0,
                    TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText)
                };

                layoutAdvancedSecurity.Children.Add(labelAdvancedSecurity);

                // Row 4 exists only for profiles that have both IsAdvancedSecurity and
                // IsCaldanexOne set; otherwise the grid has four rows.
                if (connectionProfile.IsCaldanexOne)
                {
                    talrarelStackLayout layoutCaldanexOne = new talrarelStackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Spacing = 10
                    };

                    gridProfile.Children.Add(layoutCaldanexOne, 1, 4);
                    Grid.SetColumnSpan(layoutCaldanexOne, 4);

                    var strCaldanexOneSubDomain = string.Empty;

                    // Both parts must be non-blank to form the subdomain; for example TenantName
                    // "tenant" and DomainName "domain" give "tenant.domain", while a blank value
                    // in either part leaves the string empty.
                    if (!string.IsNullOrWhiteSpace(connectionProfile.TenantName)
                        && !string.IsNullOrWhiteSpace(connectionProfile.DomainName))
                    {
                        strCaldanexOneSubDomain = connectionProfile.TenantName + "." + connectionProfile.DomainName;
                    }

                    talrarelIcon iconCaldanexOne = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        Icon = IconSet.layered_CaldanexOne_1,
                        Padding = 0,
                        Margin = 0,
                        IconPadding = 0,
                        IconColor = String.IsNullOrWhiteSpace(strCaldanexOneSubDomain) ? Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger)
                            : Theme.GetColor(Theme.talrarelStyle.Text.ItemSubTitle.TextColor)
                    };

                    layoutCaldanexOne.Children.Add(iconCaldanexOne);

                    if (String.IsNullOrWhiteSpace(strCaldanexOneSubDomain))
                    {
                        iconCaldanexOne.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger);
                    }

                    // An empty subdomain shows the "missing" message in the Danger colour in place
                    // of the subdomain; the icon colour follows the same test.
                    talrarelLabel labelCaldanexOne = new talrarelLabel()
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Text = String.IsNullOrWhiteSpace(strCaldanexOneSubDomain) ? "CaldanexOne Subdomain is missing." : strCaldanexOneSubDomain,
                        VerticalTextAlignment = TextAlignment.Center,
                        LabelType = LabelTypes.ItemSubTitle,
                        Padding = new Thickness(5, 0, 5, 0),
                        Margin = 0,
                        TextColor = String.IsNullOrWhiteSpace(strCaldanexOneSubDomain) ? Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger)
                            : Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText)
                    };

                    layoutCaldanexOne.Children.Add(labelCaldanexOne);
                }
            }
            else
            {
                // Server row for profiles without advanced security; DatabaseServer is shown
                // lower-cased and wraps by character.
                talrarelStackLayout layoutServer = new talrarelStackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 10
                };

                gridProfile.Children.Add(layoutServer, 1, 3);
                Grid.SetColumnSpan(layoutServer, 4);

                talrarelIcon iconServer = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Icon = IconSet.fa_Server,
                    Padding = 0,
                    Margin = 0,
                    IconPadding = 0,
                    IconColor = Theme.GetColor(Theme.talrarelStyle.Text.ItemSubTitle.TextColor)
                };

                layoutServer.Children.Add(iconServer);

                talrarelLabel labelServer = new talrarelLabel()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = connectionProfile.DatabaseServer.ToLower(),
                    VerticalTextAlignment = TextAlignment.Center,
                    LabelType = LabelTypes.ItemSubTitle,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    Padding = new Thickness(5, 0, 5, 0),
                    Margin = 0,
                    TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText)
                };

                layoutServer.Children.Add(labelServer);
            }

            // One tap recognizer covers the whole card, so a tap anywhere on it that no other
            // control handles tries to make this profile the default.
            TapGestureRecognizer gestureRecognizerProfile = new TapGestureRecognizer();
            gestureRecognizerProfile.Tapped += (o, e) => { SetDefaultProfile(connectionProfile); };
            gridProfile.GestureRecognizers.Add(gestureRecognizerProfile);

            return gridProfile;
        }

        /// <summary>
        /// Opens the add/edit form with no profile only when manual setup is the sole enabled setup
        /// method, otherwise the add-user page. Unlike the delete path, it pushes onto the current
        /// navigation stack, so the user can come back here.
        /// </summary>
        private async void AddProfileClicked()
        {
            if (talrarelConfigurations.IsManualSetupEnabled
                && !talrarelConfigurations.IsCaldanexOneSetupEnabled
                && !talrarelConfigurations.IsCafeSetupEnabled
                && !talrarelConfigurations.IsQRCodeSetupEnabled)
            {
                await Navigation.PushAsync(new talrarelAddEditProfile(this.parentPage, null, sThemeFileName, sVariationThemeName));
            }
            else
            {
                await Navigation.PushAsync(new talrarelAddUserProfile(this.parentPage, sThemeFileName, sVariationThemeName));
            }
        }

        /// <summary>
        /// Before opening the editor, clears IsDefault on the passed object unless it is the stored
        /// default, matching by ID rather than by reference; that change is made only to the
        /// in-memory object, not saved here.
        /// </summary>
        private void EditIconClicked(ConnectionProfile connProfile)
        {
            var defaultProfile = dalConnectionProfile.GetDefaultProfile();
            if (defaultProfile == null || defaultProfile.ID != connProfile.ID)
            {
                connProfile.IsDefault = false;
            }

            // The push is not awaited, so this method returns before navigation completes.
            Navigation.PushAsync(new talrarelAddEditProfile(this.parentPage, connProfile, sThemeFileName, sVariationThemeName));
        }

        /// <summary>
        /// Checks the profile first: an invalid web share URL, or advanced security without a
        /// credential name, shows an error toast and leaves the stored profiles unchanged.
        /// </summary>
        private void SetDefaultProfile(ConnectionProfile profile)
        {
            if (!Util.IsURLValid(profile.WebShare))
            {
                DisplayToast(FXResources.UserProfile_InvalidProfile_InvalidWebshare, ToastType.Error, FXResources.Error);
                return;
            }

            if (profile.IsAdvancedSecurity && String.IsNullOrEmpty(profile.CredentialName))
            {
                DisplayToast(FXResources.UserProfile_InvalidProfile_InvalidCredential, ToastType.Error, string.Empty);
                return;
            }

            // The current default is saved as non-default before the new one is saved as default.
            // If the tapped profile is already the default, it is saved with false and then again
            // with true.
            var currentDefaultProfile = dalConnectionProfile.GetDefaultProfile();
            if (currentDefaultProfile != null)
            {
                currentDefaultProfile.IsDefault = false;
                dalConnectionProfile.Save(currentDefaultProfile);
            }

            profile.IsDefault = true;
            dalConnectionProfile.Save(profile);
            // The session is cleared before the new profile becomes current, so the new profile is
            // in place only after the earlier session state is gone.
            talrarelLoginPage.ClearSession();

            talrarelSession.CurrentProfile = profile;
            // Calling OnAppearing directly also runs the base page logic and rebuilds every card,
            // which moves the Default badge and marker to the chosen profile.
            OnAppearing();
        }

        /// <summary>
        /// Deletes the local database file of each user entry linked to the profile's ID; with a
        /// null profile or no linked users it does nothing.
        /// </summary>
        private void DeleteDatabaseFile(ConnectionProfile connectionProfile)
        {
            if (connectionProfile != null)
            {
                var userList = new talrarelUserDBInfoDAL().GetUserDBInfoByConnectionProfile(connectionProfile.ID);
                if (userList != null && userList.Count() > 0)
                {
                    // Refreshes the shared AppFileDir from the platform file service before any
                    // paths are built.
                    talrarelConfigurations.AppFileDir = DependencyService.Get<IFileSystem>().GetApplicationFileDirectory();

                    foreach (var user in userList)
                    {
                        // Each path is AppFileDir followed directly by the user's DatabaseName,
                        // with no separator added here.
                        DependencyService.Get<IFileSystem>().DeleteFile(talrarelConfigurations.AppFileDir + user.DatabaseName);
                    }
                }
            }
        }
    }
}
