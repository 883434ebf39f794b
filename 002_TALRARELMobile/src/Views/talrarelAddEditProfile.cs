/*
 * Lets the user create or edit a connection profile and save it through
 * talrarelConnectionProfileDAL. The profile holds an alias, a webshare URL, a database name and
 * server, or a credential name when advanced security is on. The constructor stores the calling
 * page and the profile (null means a new one), then RenderLayout builds the form, fills it from an
 * existing profile and calls ToggleAdvanceSecuritySettings to show either the database fields or
 * the credential field. Both save handlers validate the controls, check the URL and copy trimmed,
 * lowercased field text into the profile. Before this profile becomes the default, the previous
 * default profile is cleared and saved if its ID differs.
 */
using System;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Resources;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Add/edit page for one connection profile, pushed from a parent page that is rebuilt or
    /// returned to after saving.
    /// </summary>
    class talrarelAddEditProfile : talrarelBaseContentPage3
    {
        #region Declare Variables

        talrarelEntry entryProfileName;
        talrarelEditor editorWebshare, editorDatabaseName, editorDatabaseServer, editorFriendlyAliasName;
        talrarelCheckBox checkBoxIsDefault, checkBoxIsVoyagerAdvanced;
        talrarelStackLayout layoutContent, layoutMain;
        Grid gridBottomButtons;
        talrarelButton buttonSave, buttonSaveAndLogin;

        /// <summary>
        /// The page that opened this one; after Save &amp; Login, a fresh instance of its type
        /// becomes the app's root page, and it is also passed to talrarelProfilesPage after Save.
        /// </summary>
        private readonly talrarelBaseContentPage3 parentPage;
        /// <summary>
        /// Null while adding; it is created on the first successful save, so a later save on the
        /// same page updates that profile instead of adding another.
        /// </summary>
        ConnectionProfile connectionProfile;
        /// <summary>
        /// Kept only so the theme can be handed on to the talrarelProfilesPage created after Save.
        /// </summary>
        private readonly string sThemeFileName = string.Empty, sVariationThemeName = string.Empty;
        #endregion

        #region Bindable Properties

        public string ProfileName { get; set; }
        public string Webshare { get; set; }
        public string DatabaseName { get; set; }
        public string DatabaseServer { get; set; }
        private bool isAdvancedSecurity;
        /// <summary>
        /// The setter calls ToggleAdvanceSecuritySettings on every set, so it must not be set
        /// before RenderLayout has created the editors.
        /// </summary>
        public bool IsAdvancedSecurity
        {
            get
            {
                return isAdvancedSecurity;
            }
            set
            {
                this.isAdvancedSecurity = value;
                this.ToggleAdvanceSecuritySettings();
            }
        }
        public string FriendlyAliasName { get; set; }
        public bool IsDefault { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The base call passes 0 with the theme names; all controls are built at once by
        /// RenderLayout.
        /// </summary>
        public talrarelAddEditProfile(talrarelBaseContentPage3 sender, ConnectionProfile profile, string themeFileName = "", string variationThemeName = "")
            : base(0, themeFileName, variationThemeName)
        {
            parentPage = sender;
            sThemeFileName = themeFileName;
            sVariationThemeName = variationThemeName;

            connectionProfile = profile;

            RenderLayout();
        }
        #endregion

        #region Private Methods
        private void RenderLayout()
        {
            // The null check on the profile is what separates edit mode from add mode throughout
            // the page.
            this.Title = connectionProfile != null ? FXResources.Settings_AddEditProfile_Title_Edit : FXResources.Settings_AddEditProfile_Title_Add;

            layoutContent = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 30)
            };

            this.SetContent(layoutContent);

            layoutMain = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                StackType = StackTypes.Cell,
                Spacing = 10,
                Padding = new Thickness(15, 0)
            };

            layoutContent.Children.Add(layoutMain);

            entryProfileName = new talrarelEntry
            {
                Caption = FXResources.ProfileName,
                IsRequired = true,
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                Placeholder = "Profile Name",
                Margin = new Thickness(0, 5, 0, 5),
                AccessibilityID = "acc_id_txt_profilename"
            };

            entryProfileName.SetBinding(talrarelEntry.TextProperty, "ProfileName");

            // Pressing Completed on each field moves focus to the next visible field, ending on
            // the Save & Login button.
            entryProfileName.Completed += (sender, args) => 
            {
                editorWebshare.Focus();
            }; 

            layoutMain.Children.Add(entryProfileName);

            editorWebshare = new talrarelEditor
            {
                Caption = FXResources.URL,
                IsRequired = true,
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                Placeholder = "Webshare",
                Margin = new Thickness(0, 5, 0, 5),
                AccessibilityID = "acc_id_txt_webshare",
                AutoSize = true
            };

            editorWebshare.SetBinding(talrarelEntry.TextProperty, "Webshare");

            // With advanced security on, the database fields are hidden, so focus skips straight
            // to the credential name field.
            editorWebshare.Completed += (sender, args) => 
            {
                if (isAdvancedSecurity)
                {
                    editorFriendlyAliasName.Focus();
                }
                else
                {
                    editorDatabaseName.Focus();
                }
            };

            layoutMain.Children.Add(editorWebshare);

            editorDatabaseName = new talrarelEditor
            {
                Caption = FXResources.Database,
                IsRequired = true,
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                Placeholder = "Database Name",
                Margin = new Thickness(0, 5, 0, 5),
                AccessibilityID = "acc_id_txt_databasename",
                AutoSize = true
            };

            editorDatabaseName.SetBinding(talrarelEntry.TextProperty, "DatabaseName");

            editorDatabaseName.Completed += (sender, args) => 
            {
                editorDatabaseServer.Focus();
            };

            layoutMain.Children.Add(editorDatabaseName);

            // The server is optional only for an existing profile flagged IsCaldanexOne;
            // ToggleAdvanceSecuritySettings applies the same rule again and also drops it when
            // advanced security is on.
            editorDatabaseServer = new talrarelEditor
            {
                Caption = FXResources.Server,
                IsRequired = connectionProfile == null || !connectionProfile.IsCaldanexOne,
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                Placeholder = "Database Server",
                Margin = new Thickness(0, 5, 0, 5),
                AccessibilityID = "acc_id_txt_databaseserver",
                AutoSize = true
            };

            editorDatabaseServer.SetBinding(talrarelEntry.TextProperty, "DatabaseServer");

            editorDatabaseServer.Completed += (sender, args) => 
            {
                buttonSaveAndLogin.Focus();
            };

            layoutMain.Children.Add(editorDatabaseServer);

            // Starts hidden; ToggleAdvanceSecuritySettings shows it only in advanced security
            // mode.
            editorFriendlyAliasName = new talrarelEditor
            {
                Caption = FXResources.FriendlyAliasName,
                IsRequired = false,
                IsVisible = false,
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                Margin = new Thickness(0, 5, 0, 5),
                AccessibilityID = "acc_id_txt_friendlyaliasname",
                Placeholder = "Friendly Alias Name (Credential Name)",
                AutoSize = true
            };

            editorFriendlyAliasName.SetBinding(talrarelEntry.TextProperty, "FriendlyAliasName");

            editorFriendlyAliasName.Completed += (sender, args) => 
            {
                buttonSaveAndLogin.Focus();
            };

            layoutMain.Children.Add(editorFriendlyAliasName);

            checkBoxIsVoyagerAdvanced = new talrarelCheckBox
            {
                Caption = FXResources.IsVoyagerAdvanced,
                CaptionPosition = talrarelBaseInput.CaptionPositions.Right,
                CaptionWidth = 250,
                AccessibilityID = "acc_id_chk_advancedsecurity",
                Padding = 0, 
                Margin = 0
            };

            // Copies the checkbox state into IsAdvancedSecurity, whose setter already switches the
            // visible fields; the explicit call then runs the same switch once more.
            checkBoxIsVoyagerAdvanced.Toggled += (a, c) => 
            {
                this.IsAdvancedSecurity = checkBoxIsVoyagerAdvanced.IsChecked;
                this.ToggleAdvanceSecuritySettings();
            };

            checkBoxIsVoyagerAdvanced.SetBinding(talrarelCheckBox.IsCheckedProperty, "IsAdvancedSecurity");

            layoutMain.Children.Add(checkBoxIsVoyagerAdvanced);

            checkBoxIsDefault = new talrarelCheckBox
            {
                Caption = FXResources.IsDefault,
                CaptionPosition = talrarelBaseInput.CaptionPositions.Right,
                CaptionWidth = 250,
                AccessibilityID = "acc_id_chk_isdefault",
                Padding = 0, 
                Margin = 0
            };

            checkBoxIsDefault.SetBinding(talrarelCheckBox.IsCheckedProperty, "IsDefault");

            layoutMain.Children.Add(checkBoxIsDefault);

            gridBottomButtons = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0, 
                VerticalOptions = LayoutOptions.End, 
                BackgroundColor = Theme.GetColor("25%" + Theme.talrarelStyle.Button.Primary.BackgroundColor)
            };
            gridBottomButtons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            this.AddLayer(gridBottomButtons, LayerType.ContentLayer);

            buttonSaveAndLogin = new talrarelButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Text = "Save & Login",
                IsPrimary = true
            };

            buttonSaveAndLogin.Clicked += (a, c) =>
            {
                SaveAndLoginButtonClicked();
            };

            // The profiles stored when the page opens decide the button bar: with none stored,
            // only Save & Login is offered, so a first profile is always saved as default and
            // logged into.
            var profiles = new talrarelConnectionProfileDAL().GetAllProfiles();

            if (profiles.Count > 0)
            {
                // Two equal half-width columns: Save on the left, Save & Login on the right.
                gridBottomButtons.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
                };

                buttonSave = new talrarelButton
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Text = "Save",
                    IsPrimary = false,
                    Margin = new Thickness(0, 1, 0, 0)
                };

                buttonSave.Clicked += (a, c) => 
                {
                    SaveButtonClicked();
                };

                gridBottomButtons.Children.Add(buttonSave, 0, 0);

                gridBottomButtons.Children.Add(buttonSaveAndLogin, 1, 0);
            }
            else
            {
                gridBottomButtons.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                };

                gridBottomButtons.Children.Add(buttonSaveAndLogin, 0, 0);
            }

            // Fill the editors only after every control exists, because
            // FillConnectionProfileDetails and the toggle touch all of them.
            if (connectionProfile != null)
            {
                this.FillConnectionProfileDetails();
            }

            this.ToggleAdvanceSecuritySettings();
        }

        /// <summary>
        /// Saves the form as the default profile and restarts navigation at a new instance of the
        /// parent page. It does nothing if validation fails and stops with an error toast if the
        /// URL is invalid.
        /// </summary>
        private void SaveAndLoginButtonClicked()
        {
            if (this.ValidateControls())
            {
                // Multi-line editor text is flattened first so URL validation sees a single line.
                editorWebshare.Text = editorWebshare.Text.Replace(Environment.NewLine, "");

                if (!Util.IsURLValid(editorWebshare.Text))
                {
                    this.DisplayToast("Please enter a valid URL.", ToastType.Error, "Error");
                    return;
                }

                var connectionProfileMgr = new talrarelConnectionProfileDAL();
                if (connectionProfile == null)
                {
                    connectionProfile = new ConnectionProfile();
                }
                connectionProfile.AuthenticationMethod = AuthenticationMethods.Manual;
                connectionProfile.Alias = string.IsNullOrWhiteSpace(entryProfileName.Text) ? "" : entryProfileName.Text.Trim();
                connectionProfile.WebShare = string.IsNullOrWhiteSpace(editorWebshare.Text) ? "" : editorWebshare.Text.Replace(Environment.NewLine, "").Trim().ToLower();
                connectionProfile.DatabaseName = string.IsNullOrWhiteSpace(editorDatabaseName.Text) ? "" : editorDatabaseName.Text.Replace(Environment.NewLine, "").Trim().ToLower();
                connectionProfile.DatabaseServer = string.IsNullOrWhiteSpace(editorDatabaseServer.Text) ? "" : editorDatabaseServer.Text.Replace(Environment.NewLine, "").Trim().ToLower();
                connectionProfile.CredentialName = string.IsNullOrWhiteSpace(editorFriendlyAliasName.Text) ? "" : editorFriendlyAliasName.Text.Replace(Environment.NewLine, "").Trim().ToLower();
                connectionProfile.IsAdvancedSecurity = checkBoxIsVoyagerAdvanced.IsChecked;
                // Save & Login ignores the default checkbox and always makes this profile the
                // default.
                connectionProfile.IsDefault = true;
                var defaultProfile = connectionProfileMgr.GetDefaultProfile();
                // With no default profile stored, the IsCaldanexOneLogin session flag is turned
                // off.
                if (defaultProfile == null && talrarelSession.IsCaldanexOneLogin)
                {
                    talrarelSession.IsCaldanexOneLogin = false;
                }
                // A different profile that was the default is demoted and saved first; if it was a
                // Caldanex One profile, the session flag is turned off as well.
                if (defaultProfile != null && connectionProfile.ID != defaultProfile.ID)
                {
                    defaultProfile.IsDefault = false;
                    if (defaultProfile.IsCaldanexOne)
                    {
                        talrarelSession.IsCaldanexOneLogin = false;
                    }
                    connectionProfileMgr.Save(defaultProfile, true);
                }

                connectionProfileMgr.Save(connectionProfile, true);

                try
                {
                    // Creates a new page of the parent's runtime type through its parameterless
                    // constructor. If creating it throws, the exception is caught and the current
                    // main page stays as it is.
                    var newparentPage = (talrarelBaseContentPage3)Activator.CreateInstance(Type.GetType(parentPage.GetType().AssemblyQualifiedName, true));
    
                    Application.Current.MainPage = new talrarelNavigationPage(newparentPage, false);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Saves the form, making it the default only when the checkbox is ticked, then navigates
        /// according to whether the profile was new.
        /// </summary>
        private async void SaveButtonClicked()
        {
            if (ValidateControls())
            {
                // Recorded before connectionProfile is replaced below, because the navigation at
                // the end depends on whether this save added a new profile.
                var isConnectionProfileNull = false;

                editorWebshare.Text = editorWebshare.Text.Replace(Environment.NewLine, "");

                if (!Util.IsURLValid(editorWebshare.Text))
                {
                    // Unlike Save & Login, an invalid URL does not return here; it just skips the
                    // else branch, with the same effect.
                    this.DisplayToast("Please enter a valid URL", ToastType.Error, "Error");
                }
                else
                {
                    if (connectionProfile == null)
                    {
                        isConnectionProfileNull = true;
                    }

                    var connectionProfileMgr = new talrarelConnectionProfileDAL();

                    if (connectionProfile == null)
                    {
                        connectionProfile = new ConnectionProfile();
                    }
                    connectionProfile.AuthenticationMethod = AuthenticationMethods.Manual;
                    connectionProfile.Alias = string.IsNullOrWhiteSpace(entryProfileName.Text) ? "" : entryProfileName.Text.Trim();
                    connectionProfile.WebShare = string.IsNullOrWhiteSpace(editorWebshare.Text) ? "" : editorWebshare.Text.Replace(Environment.NewLine, "").Trim().ToLower();
                    connectionProfile.DatabaseName = string.IsNullOrWhiteSpace(editorDatabaseName.Text) ? "" : editorDatabaseName.Text.Replace(Environment.NewLine, "").Trim().ToLower();
                    connectionProfile.DatabaseServer = string.IsNullOrWhiteSpace(editorDatabaseServer.Text) ? "" : editorDatabaseServer.Text.Replace(Environment.NewLine, "").Trim().ToLower();
                    connectionProfile.CredentialName = string.IsNullOrWhiteSpace(editorFriendlyAliasName.Text) ? "" : editorFriendlyAliasName.Text.Replace(Environment.NewLine, "").Trim().ToLower();
                    connectionProfile.IsAdvancedSecurity = checkBoxIsVoyagerAdvanced.IsChecked;
                    // The previous default is looked up and demoted only when this profile is
                    // being made the default.
                    connectionProfile.IsDefault = checkBoxIsDefault.IsChecked;
                    if (connectionProfile.IsDefault)
                    {
                        var defaultProfile = connectionProfileMgr.GetDefaultProfile();
                        if (defaultProfile != null && connectionProfile.ID != defaultProfile.ID)
                        {
                            defaultProfile.IsDefault = false;
                            if (defaultProfile.IsCaldanexOne)
                            {
                                talrarelSession.IsCaldanexOneLogin = false;
                            }
                            connectionProfileMgr.Save(defaultProfile, true);
                        }
                    }

                    connectionProfileMgr.Save(connectionProfile, true);

                    if (isConnectionProfileNull)
                    {
                        // Example: adding a second profile gives a count of 2, so the page returns
                        // to the profiles list; when the new profile is the only one stored, the
                        // else branch runs.
                        if(connectionProfileMgr.GetAllProfiles().Count > 1)
                        {
                            await this.PopToPage(new talrarelProfilesPage(this.parentPage, sThemeFileName, sVariationThemeName));
                        }
                        else
                        {
                            // The only stored profile is forced to be the default and saved a
                            // second time, even if the checkbox was clear.
                            connectionProfile.IsDefault = true;
                            connectionProfileMgr.Save(connectionProfile, true);

                            // Replaces the navigation stack with the parent page itself, not with
                            // a new instance as Save & Login does.
                            Application.Current.MainPage = new talrarelNavigationPage((talrarelMasterDetail)null, this.parentPage, false, false);
                        }
                    }
                    else
                    {
                        await this.PopToPage(new talrarelProfilesPage(this.parentPage, sThemeFileName, sVariationThemeName));
                    }
                }
            }
        }

        /// <summary>
        /// Copies the stored profile into the controls. It is called only when a profile was passed
        /// in.
        /// </summary>
        private void FillConnectionProfileDetails()
        {
            this.entryProfileName.Text = connectionProfile.Alias;
            this.editorWebshare.Text = connectionProfile.WebShare;
            this.checkBoxIsDefault.IsChecked = connectionProfile.IsDefault;
            this.checkBoxIsVoyagerAdvanced.IsChecked = connectionProfile.IsAdvancedSecurity;
            // This setter reruns ToggleAdvanceSecuritySettings. The assignments after it refill
            // all three text editors from the profile, so the hidden fields still hold the stored
            // values.
            this.IsAdvancedSecurity = connectionProfile.IsAdvancedSecurity;
            this.editorDatabaseName.Text = connectionProfile.DatabaseName;
            this.editorDatabaseServer.Text = connectionProfile.DatabaseServer;
            this.editorFriendlyAliasName.Text = connectionProfile.CredentialName;
        }

        /// <summary>
        /// Switches the form between normal mode (database name and server shown) and advanced
        /// security mode (only the credential name shown). It updates required flags, visibility
        /// and text together so hidden fields do not block validation.
        /// </summary>
        private void ToggleAdvanceSecuritySettings()
        {
            this.editorDatabaseName.IsRequired = !this.IsAdvancedSecurity;
            this.editorDatabaseName.IsVisible = !this.IsAdvancedSecurity;

            // Example: for an existing IsCaldanexOne profile with advanced security off, the
            // server field is visible but not required.
            this.editorDatabaseServer.IsRequired = !this.IsAdvancedSecurity && (this.connectionProfile == null || !this.connectionProfile.IsCaldanexOne);
            this.editorDatabaseServer.IsVisible = !this.IsAdvancedSecurity;

            this.editorFriendlyAliasName.IsRequired = this.IsAdvancedSecurity;
            this.editorFriendlyAliasName.IsVisible = this.IsAdvancedSecurity;
            // When a profile is being edited, turning advanced security off restores the stored
            // database name and server, which replaces any text typed since the page opened; in
            // add mode the typed text is kept.
            this.editorDatabaseName.Text = this.IsAdvancedSecurity ? "" : this.connectionProfile != null ? this.connectionProfile.DatabaseName : this.editorDatabaseName.Text;
            this.editorDatabaseServer.Text = this.IsAdvancedSecurity ? "" : this.connectionProfile != null ? this.connectionProfile.DatabaseServer : this.editorDatabaseServer.Text;
            // The hidden fields are cleared in each mode, so only the fields that are shown keep
            // text when the form is saved.
            this.editorFriendlyAliasName.Text = this.IsAdvancedSecurity ? this.connectionProfile != null ? this.connectionProfile.CredentialName : this.editorFriendlyAliasName.Text : "";
        }

        #endregion
    }
}
