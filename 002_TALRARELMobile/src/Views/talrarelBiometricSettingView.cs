/*
 * A stack layout that offers a switch for turning biometric sign-in on or off, shown only when the
 * device reports a usable fingerprint or face sensor. The constructor starts an asynchronous
 * render that reads the stored global setting, probes the sensor with a short-lived prompt, and
 * only then adds the switch and a warning label. Turning the switch on prompts for authentication,
 * stores "true" and saves the session's login details; turning it off stores "false" and deletes
 * all saved login records. SettingChanged is raised through the toggle handler. Exceptions in
 * rendering, enabling and saving are swallowed.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

using System;
using System.Threading;
using System.Linq;

using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace TALRAREL.Mobile.Views
{
    public class talrarelBiometricSettingView : talrarelStackLayout
    {
        private talrarelLabel labelBiometricWarning;
        private talrarelSwitch switchBiometric;
        private UserSettings userSetting;

        private readonly talrarelLoginInfoDAL dalLoginInfo = new talrarelLoginInfoDAL();
        private talrarelUserSettingsDAL dalUserSettings;

        /// <summary>
        /// Human-readable sensor name that goes into the captions, the prompt reason and the toast
        /// messages.
        /// </summary>
        private string sBiometricAuthType = string.Empty;
        private AuthenticationType authenticationType;
        private bool bIsBiometricEnabled, bIsBiometricAvailable, bInvokeSettingChanged;
        private string caption, infoOrWarning;

        #region properites

        /// <summary>
        /// Setting this before rendering finishes stores the text, and it becomes the label's text
        /// when the label is created; after that the value is forwarded to the label.
        /// </summary>
        public string InfoOrWarning
        {
            get
            {
                return labelBiometricWarning?.Text ?? infoOrWarning;
            }
            set
            {
                infoOrWarning = value;
                if (labelBiometricWarning != null) labelBiometricWarning.Text = value;
            }
        }

        /// <summary>
        /// Works like InfoOrWarning: a value stored before the switch exists replaces the default
        /// caption built from the sensor name.
        /// </summary>
        public string Caption
        {
            get
            {
                return switchBiometric?.Caption ?? caption;
            }
            set
            {
                caption = value;
                if (switchBiometric != null) switchBiometric.Caption = value;
            }
        }

        #endregion properites

        #region events

        public event EventHandler SettingChanged;
        #endregion events

        #region overide methods

        /// <summary>
        /// RenderSettings is async void, so the constructor returns before the switch exists; the
        /// controls are added after the awaited sensor calls complete.
        /// </summary>
        public talrarelBiometricSettingView()
        {
            RenderSettings();
        }

        #endregion overide methods

        private async void RenderSettings()
        {
            try
            {
                dalUserSettings = new talrarelUserSettingsDAL();
                userSetting = dalUserSettings.GetGlobalSetting(Utils.UserSettingType.Biometric);                

                if (BaseApp.talrarelConfigurations.IsBiometricEnabled)
                {
                    authenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
                    // Any value other than these three leaves bIsBiometricAvailable at false, so
                    // no switch is rendered.
                    switch (authenticationType)
                    {
                        case (AuthenticationType.Fingerprint):
                            bIsBiometricAvailable = true;
                            // On Android the fingerprint case already uses the combined text, so
                            // the configuration check below keeps the same string.
                            sBiometricAuthType = Device.RuntimePlatform == "iOS" ? "Touch ID" : "Fingerprint/Face recognition";
                            if (Device.RuntimePlatform == "Android" && BaseApp.talrarelConfigurations.bIsAndroidFacialRecognitionAvailable)
                            {
                                sBiometricAuthType = "Fingerprint/Face recognition";
                            }
                            break;

                        case (AuthenticationType.Face):
                            bIsBiometricAvailable = true;
                            sBiometricAuthType = Device.RuntimePlatform == "iOS" ? "Face ID" : "Face recognition";
                            break;

                        case (AuthenticationType.None):
                            bIsBiometricAvailable = false;
                            bIsBiometricEnabled = false;
                            sBiometricAuthType = "";
                            break;
                    }

                    // Try to validate even when the AuthenticationType is other than non-compatible devices.
                    if (bIsBiometricAvailable)
                    {
                        string sAuthenticationReason = "Use " + sBiometricAuthType + " for faster and easier access to your app." +
                            (string.IsNullOrWhiteSpace(BaseApp.talrarelConfigurations.BiometricSetupLocation) ? "" : " You can change this setting anytime from " + BaseApp.talrarelConfigurations.BiometricSetupLocation + ".");

                        var request = new AuthenticationRequestConfiguration("Authentication", sAuthenticationReason);
                        // The 500 ms token ends the probe prompt quickly; only a NotAvailable
                        // result is acted on, and any other outcome leaves the switch rendered.
                        var CancelationToken = new CancellationTokenSource(TimeSpan.FromMilliseconds(500)).Token;
                        var fingerprintAuthenticationResult = await CrossFingerprint.Current.AuthenticateAsync(request, CancelationToken);
                        if (fingerprintAuthenticationResult != null)
                        {
                            if (!fingerprintAuthenticationResult.Authenticated && fingerprintAuthenticationResult.Status == FingerprintAuthenticationResultStatus.NotAvailable)
                            {
                                // Declearing as false resulting not rendering the biometric authentication UI.
                                bIsBiometricAvailable = false;
                            }
                        }
                    }

                    if (bIsBiometricAvailable)
                    {
                        switchBiometric = new talrarelSwitch
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            AccessibilityID = "acc_id_switch_biometric",
                            Caption = caption ?? "Use " + sBiometricAuthType + " for authentication?",
                            CaptionPosition = talrarelBaseInput.CaptionPositions.Left
                        };
                        switchBiometric.Toggled += SwitchFingerprint_Toggled;
                        this.Children.Add(switchBiometric);

                        labelBiometricWarning = new talrarelLabel
                        {
                            LabelType = LabelTypes.SmallText,
                            Text = infoOrWarning ?? "Sharing this device with anyone who has saved a biometric gives them access to your account. We don't recommend using Biometric Sign-In if you share this device."
                        };
                        this.Children.Add(labelBiometricWarning);

                        if (userSetting != null)
                        {
                            // Any casing of "true" turns the switch on; every other stored value,
                            // or no stored setting, leaves it off.
                            switchBiometric.IsToggled = (userSetting.SettingValue.ToLower() == "true" ? true : false);
                        }
                        else
                        {
                            switchBiometric.IsToggled = false;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void SwitchFingerprint_Toggled(object sender, Controls.ValueChangedEventArgs e)
        {
            // Re-read on every toggle so the comparison below uses the value stored before this
            // handler writes.
            userSetting = dalUserSettings.GetGlobalSetting(Utils.UserSettingType.Biometric);

            if (switchBiometric.IsToggled)
            {
                if (userSetting != null)
                    bIsBiometricEnabled = (userSetting.SettingValue.ToLower() == "true" ? true : false);

                // Call validation only when not enabled already for user
                if (!bIsBiometricEnabled)
                {
                    // Async void and not awaited, so the handler continues, and may raise
                    // SettingChanged, before the user answers the prompt.
                    CheckAndInitBiometric();
                }
            }
            else
            {
                if (userSetting == null)
                    userSetting = new UserSettings();

                dalUserSettings.SetGlobalSetting(Utils.UserSettingType.Biometric, "false");
                TALRAREL.Mobile.BaseApp.talrarelConfigurations.CurrentPage?.DisplayToast(sBiometricAuthType + " authentication has now been disabled.", ToastType.Information, "");
                // Turning biometrics off also deletes every saved login record, not only the
                // current user's.
                dalLoginInfo.DeleteAll();
            }

            // Compares "true" or "false" against the stored value; bInvokeSettingChanged is never
            // cleared, so once set, every later toggle raises SettingChanged.
            if (switchBiometric.IsToggled.ToString().ToLower() != userSetting?.SettingValue?.ToLower())
            {
                bInvokeSettingChanged = true;
            }

            if (bInvokeSettingChanged)
            {
                SettingChanged?.Invoke(this, e);
            }
        }

        private async void CheckAndInitBiometric()
        {
            try
            {
                string sAuthenticationReason = "Use " + sBiometricAuthType + " for faster and easier access to your app.";

                var request = new AuthenticationRequestConfiguration("Authentication", sAuthenticationReason);
                // Without a cancellation token this prompt waits for the user's answer, unlike the
                // probe during rendering.
                var fingerprintAuthenticationResult = await CrossFingerprint.Current.AuthenticateAsync(request);
                if (fingerprintAuthenticationResult.Authenticated)
                {
                    dalUserSettings.SetGlobalSetting(Utils.UserSettingType.Biometric, "true");
                    SaveLoginInfo();
                    TALRAREL.Mobile.BaseApp.talrarelConfigurations.CurrentPage?.DisplayToast("You can now login to your account using " + sBiometricAuthType + ".", ToastType.Information, "");
                }
                else
                {
                    // A failed or cancelled prompt turns the switch back off and shows the status
                    // as the toast heading.
                    switchBiometric.IsToggled = false;
                    string sStatus = fingerprintAuthenticationResult.Status.ToString();
                    // Maps raw enum and message names to display text, for example NotAvailable
                    // becomes "Not Available"; other values are shown as their names.
                    if (fingerprintAuthenticationResult.Status.ToString().ToLower() == "notavailable")
                        sStatus = "Not Available";

                    string sErrorMessage = fingerprintAuthenticationResult.ErrorMessage.ToString();
                    if (fingerprintAuthenticationResult.ErrorMessage.ToString().ToLower() == "nofingerprint")
                        sErrorMessage = "No Fingerprint/Face recognition Available";

                    TALRAREL.Mobile.BaseApp.talrarelConfigurations.CurrentPage?.DisplayToast(sErrorMessage, ToastType.Warning, sStatus);
                }
            }
            catch
            {
            }
        }

        private void SaveLoginInfo()
        {
            // Try to save biometric authentication login details as well.
            try
            {
                // An existing record for the session's user name is updated in place; otherwise a
                // new record is created and every other record is removed first.
                LoginInfo loginInfo = dalLoginInfo.GetLoginInfoByUser(talrarelSession.UserName);
                if (loginInfo == null)
                {
                    loginInfo = new LoginInfo();

                    // We need our app to save only one login infor to keep code simple so lets clear the table first.
                    dalLoginInfo.DeleteAll();
                }

                loginInfo.UserName = talrarelSession.UserName;
                loginInfo.UserEmail = talrarelSession.UserEmail;
                loginInfo.Password = talrarelSession.UserPassword;
                loginInfo.RememberMe = true;

                loginInfo.IsCaldanexOneLogin = talrarelSession.IsCaldanexOneLogin;
                loginInfo.IsElevateLogin = talrarelSession.IsElevateLogin;
                loginInfo.CompanyCode = talrarelSession.CompanyCode;
                loginInfo.DomainName = talrarelSession.DomainName;
                loginInfo.TenantName = talrarelSession.TenantName;

                // Token, token-time, URL and cookie fields are copied only when this session flag
                // is set.
                if (talrarelSession.IsCaldanexOneLogin)
                {
                    loginInfo.ID_Token = talrarelSession.ID_Token;
                    loginInfo.Access_Token = talrarelSession.Access_Token;
                    loginInfo.Access_Token_Start_Time = talrarelSession.Access_Token_Start_Time;
                    loginInfo.Access_Token_End_Time = talrarelSession.Access_Token_End_Time;
                    loginInfo.Refresh_Token = talrarelSession.Refresh_Token;
                    loginInfo.CaldanexOneURL = talrarelSession.CaldanexOneURL;
                    loginInfo.CaldanexOneCookies = talrarelSession.CaldanexOneCookies.ToCookieString();
                }

                // Local time is used for both timestamps.
                loginInfo.ModifiedOn = DateTime.Now;
                loginInfo.ServerTimeStamp = loginInfo.ModifiedOn;

                dalLoginInfo.Save(loginInfo, true);
            }
            catch
            {
            }
        }
    }
}
