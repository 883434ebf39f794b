/*
 * Hosts the Xamarin.Forms application on Android and routes platform callbacks into shared code.
 * OnCreate initialises the libraries, records the status bar height and face-sensor support, loads
 * the app and forwards any launch deep link. Later intents reach OnNewIntent because the activity
 * is single-instance; there they are checked in turn for a profile file, a deep link and
 * push-notification extras. Activity and permission results are republished as events, and a
 * pending WebView file-chooser callback is answered from them. Helpers report installer, signature
 * hash, emulator and debuggable state.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using Java.Security;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Droid
{
    /// <summary>
    /// Carries the three OnActivityResult arguments unchanged to subscribers of
    /// talrarelMainActivity.ActivityResult.
    /// </summary>
    public class ActivityResultEventArgs : EventArgs
    {
        public int RequestCode { get; set; }
        public Result ResultCode { get; set; }
        public Intent Data { get; set; }
    }
    /// <summary>
    /// Carries the OnRequestPermissionsResult arguments to PermissionResult subscribers; it is
    /// raised only when GrantResults has at least one entry.
    /// </summary>
    public class PermissionResultEventArgs : EventArgs
    {
        public int RequestCode { get; set; }
        public string[] Permissions { get; set; }
        public Android.Content.PM.Permission[] GrantResults { get; set; }
    }

    /// <summary>
    /// Main activity.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
                Theme = "@style/MainTheme",
                LaunchMode = Android.Content.PM.LaunchMode.SingleInstance,
                ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    [IntentFilter(
        actions: new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
        DataScheme = "content", DataSchemes = new[] { "file" }, DataMimeType = "*/*")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = TALRAREL.Mobile.BaseApp.talrarelConfigurations.DeepURL)]
    public class talrarelMainActivity : FormsAppCompatActivity
    {
        // Fallback URI for the WebView file chooser: OnActivityResult returns it when the chooser
        // finishes with Ok but no result Intent. While it is null, chooser results are ignored.
        internal static Android.Net.Uri WEBVIEWIMAGEPATH;

        // Request code that marks a result as coming from the WebView file chooser; every other
        // request code makes OnActivityResult answer a pending callback with null.
        internal static int WEBVIEWFILECHOOSER_RESULTCODE = 1;

        /// <summary>
        /// SHA Certificate Signature
        /// </summary>
        internal const string SHACertificateSignature = "";

        // Pending WebView file-chooser callback. OnActivityResult answers it once and then sets it
        // to null, so a later result cannot deliver to it again.
        internal IValueCallback iValueCallBack;

        // Both events start with an empty handler, so Invoke can be called without a null check
        // even when nobody has subscribed.
        public event EventHandler<ActivityResultEventArgs> ActivityResult = (sender, e) => { };
        public event EventHandler<PermissionResultEventArgs> PermissionResult = (sender, e) => { };
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // A VM policy built with no detections replaces whatever policy was active, so
            // StrictMode VM checks are off for the whole process from here on.
            StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());
            base.OnCreate(savedInstanceState);

            // Essentials must be initialised before the Forms app loads, and before
            // OnRequestPermissionsResult forwards to it.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            TALRAREL.Mobile.Droid.Utils.talrarelCurrentActivity.Current.Init(this, savedInstanceState);
            // The resolver is a lambda, so the fingerprint plugin fetches the current activity at
            // each use instead of holding this instance.
            CrossFingerprint.SetCurrentActivityResolver(() => TALRAREL.Mobile.Droid.Utils.talrarelCurrentActivity.Current.Activity);
            // Forms.Init has to run before LoadApplication below; otherwise the Forms platform is
            // not ready when the app is constructed.
            Forms.Init(this, savedInstanceState);

            CheckFacialRecognition();

            int resourceId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
            // Converts pixels to density-independent units: a 72 px status bar at density 3.0 is
            // stored as 24. The cast drops any fraction.
            BaseApp.talrarelConfigurations.StatusBarHeight = (int)(Resources.GetDimensionPixelSize(resourceId) / Resources.DisplayMetrics.Density);
            // The optional "login" extra of the launch intent goes to the app constructor and is
            // null when absent.
            LoadApplication(new talrarelApp(Intent?.GetStringExtra("login")));

            CheckDeepLink(Intent);
        }

        // Stores whether the device reports a face-recognition hardware feature; any exception
        // from the lookup is recorded as not available.
        private void CheckFacialRecognition()
        {
            try
            {
                talrarelConfigurations.bIsAndroidFacialRecognitionAvailable = PackageManager.HasSystemFeature(PackageManager.FeatureFace);
            }
            catch
            {
                talrarelConfigurations.bIsAndroidFacialRecognitionAvailable = false;
            }
        }

        // Subscribers get the raw result first; the WebView chooser handling below runs
        // afterwards, whatever the request code.
        protected override  void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            ActivityResult.Invoke(this, new ActivityResultEventArgs
            {
                RequestCode = requestCode,
                ResultCode = resultCode,
                Data = data
            });


            if (requestCode == WEBVIEWFILECHOOSER_RESULTCODE)
            {
                // Both the fallback path and a waiting callback are required. Without either, the
                // method returns and leaves the callback as it is.
                if (null == WEBVIEWIMAGEPATH)
                    return;
                if (null == iValueCallBack)
                    return;

                Android.Net.Uri[] results = null;
                try
                {
                    // A non-Ok result, such as a cancel, sends null to the callback, which the
                    // WebView treats as no file chosen.
                    if (resultCode != Result.Ok)
                    {
                        results = null;
                    }
                    else
                    {
                        // Ok with no result Intent means the file went to the prepared
                        // WEBVIEWIMAGEPATH; otherwise the URI the picker returned is used.
                        if (data == null)
                            results = new Android.Net.Uri[] { WEBVIEWIMAGEPATH };
                        else
                        {
                            results = new Android.Net.Uri[] { data.Data };
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On an exception, results keeps the value it had and is still delivered
                    // below.
                    TALRAREL.Mobile.Utils.talrarelDatabaseLogging.LogMessage(ex.Message, TALRAREL.Mobile.Utils.talrarelDatabaseLogging.talrarelLogType.LogLocal);
                }
                iValueCallBack.OnReceiveValue(results);
                iValueCallBack = null;
            }
            // end of loading a file
            else
            {
                // Any other request code still answers a pending chooser callback, so the WebView
                // is not left waiting.
                if (null == iValueCallBack)
                    return;

                //just clean our uploader variable
                iValueCallBack.OnReceiveValue(null);
                iValueCallBack = null;
            }
        }

        // Essentials gets the result first so its awaited permission requests finish. The event is
        // then raised only when the result array is not empty.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (grantResults.Length > 0)
            {
                PermissionResult.Invoke(this, new PermissionResultEventArgs
                {
                    RequestCode = requestCode,
                    Permissions = permissions,
                    GrantResults = grantResults
                });
            }
        }

        // Exceptions thrown by the base teardown are ignored.
        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
            }
            catch
            {
            }
        }

        // The launch mode is SingleInstance, so later VIEW intents and notification taps arrive
        // here instead of OnCreate. Each intent goes through profile import, deep-link forwarding
        // and notification handling, in that order.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            ImportProfilesFromContent(intent);
            CheckDeepLink(intent);
#pragma warning disable XA0001 // Find issues with Android API usage
            Dictionary<string, string> dicNotificationExtras = new Dictionary<string, string>();
            if (intent != null)
            {
                Bundle extras = intent?.Extras;
                if (extras != null)
                {
                    // Copies every non-null extra as text through string.Format, so the values
                    // passed on are strings, not their original types.
                    foreach (string key in extras.KeySet())
                    {
                        if (!dicNotificationExtras.ContainsKey(key) && extras.Get(key) != null)
                            dicNotificationExtras.Add(key, string.Format("{0}", extras.Get(key)));
                    }
                }
                try
                {
                    talrarelApp.NotificationOpened += (s, e) =>
                    {
                    };
                    // IsPushNotification only marks the intent as a notification tap; it is
                    // removed before the remaining extras go to OnNotificationOpened. Exceptions
                    // from this block are ignored.
                    if (dicNotificationExtras.ContainsKey("IsPushNotification"))
                    {
                        dicNotificationExtras.Remove("IsPushNotification");
                        talrarelApp.OnNotificationOpened(dicNotificationExtras, "");
                    }
                }
                catch 
                { 
                }
            }
#pragma warning restore XA0001 // Find issues with Android API usage

        }

        /// <summary>
        /// Imports the profiles from content.
        /// </summary>
        /// <param name="intent">Intent.</param>
        public void ImportProfilesFromContent(Intent intent)
        {
            // Runs only for ACTION_VIEW intents with a content: URI. The whole stream is read as
            // text, and only a non-empty result is handed to Util.ImportProfiles. Read and import
            // errors are logged locally.
            if (intent != null && intent.Data != null)
            {
                if (intent.Action.Equals(Intent.ActionView) && intent.Scheme.Equals(ContentResolver.SchemeContent))
                {
                    try
                    {
                        var uri = Android.Net.Uri.FromParts(intent.Data.Scheme,
                                                intent.Data.SchemeSpecificPart,
                                                string.IsNullOrEmpty(intent.Data.Fragment) ? "" : intent.Data.Fragment);

                        var inputStream = ContentResolver.OpenInputStream(intent.Data);
                        using (var reader = new StreamReader(inputStream))
                        {
                            string profile = reader.ReadToEnd();
                            if (!string.IsNullOrEmpty(profile))
                            {
                                TALRAREL.Mobile.Utils.Util.ImportProfiles(profile);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        TALRAREL.Mobile.Utils.talrarelDatabaseLogging.LogMessage(ex.Message, TALRAREL.Mobile.Utils.talrarelDatabaseLogging.talrarelLogType.LogLocal);
                    }
                }
            }
        }

        /// <summary>
        /// Check for deep link usage from Oauth redirect
        /// </summary>
        /// <param name="intent">Intent.</param>
        private static void CheckDeepLink(Intent intent)
        {
            // Any intent with a non-blank data string is forwarded, so a content: file opened
            // through OnNewIntent is also sent as an auth-code message, carrying the full URI
            // string.
            if (intent != null
                && !string.IsNullOrWhiteSpace(intent.DataString))
            {
                string data = intent.DataString;
                TALRAREL.Mobile.Utils.talrarelAppMessaging.Send("", "CaldanexOneAuthCodeReceived", data);
            }
        }

        /// <summary>
        /// Prevent installations from unknown sources
        /// Vérifier si l'installation a été effectuée à partir du Play Store
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool VerifyInstaller(Context context)
        {
            // Contains here is a string substring test, so the installer name must appear inside
            // this single string. A null installer name, as for side-loaded installs, returns
            // false.
            string validInstallers = "com.android.vending";

            PackageManager packageManager = context.PackageManager;
            string installer = packageManager.GetInstallerPackageName(context.PackageName);

            return installer != null && validInstallers.Contains(installer);
        }

        /// <summary>
        /// Enhanced Security Measures
        /// Vérification de la signature de l'application
        /// Vérifier si l'APK est modifié ou non
        /// </summary>
        /// <param name="context"></param>
        /// <param name="certificateInstance"></param>
        /// <returns></returns>
        public string GetPackageSign(Context context, string certificateInstance)
        {
            // Returns "-1" when context is null, no signer is found or an exception is thrown. It
            // returns "" when the digest fails, and otherwise the upper-case hex digest of the
            // first signer only.
            string signatures = "-1";
            if (context != null)
            {
                PackageManager manager = context.PackageManager;

                try
                {
                    // SDK values above 28 take the SigningInfo API; older versions read the
                    // Signatures array.
                    if ((int)Build.VERSION.SdkInt > 28)
                    {
                        var infoNew = manager.GetPackageInfo(context.PackageName, PackageInfoFlags.SigningCertificates);
                        var signs = infoNew.SigningInfo;
                        if (signs != null)
                        {
                            var infoNew1 = signs.GetApkContentsSigners();
                            if (infoNew1 != null && infoNew1.Length > 0)
                            {
                                Android.Content.PM.Signature sign = infoNew1[0];
                                signatures = EncryptionSHA(sign.ToByteArray(), certificateInstance).ToUpper();
                            }

                        }
                    }
                    else
                    {
                        var infoOld = manager.GetPackageInfo(context.PackageName, PackageInfoFlags.Signatures);
                        IList<Android.Content.PM.Signature> listOfSigns = infoOld.Signatures;

                        if (listOfSigns != null && listOfSigns.Count > 0)
                        {
                            Android.Content.PM.Signature sign = listOfSigns[0];
                            signatures = EncryptionSHA(sign.ToByteArray(), certificateInstance).ToUpper();
                        }
                    }
                }
                catch
                {
                    //Do nothing
                }
            }

            return signatures;
        }

        // certificateInstance names the MessageDigest algorithm. An unknown name, or any other
        // failure, makes the method return an empty string.
        private static string EncryptionSHA(byte[] byteStr, string certificateInstance)
        {
            MessageDigest messageDigest;
            string encrypted = "";
            try
            {
                messageDigest = MessageDigest.GetInstance(certificateInstance);
                messageDigest.Update(byteStr);
                byte[] encryptionOld = messageDigest.Digest();
                encrypted = bytesToHex(encryptionOld);
            }
            catch
            {
                //Do nothing
            }

            return encrypted.ToString();
        }

        // Each byte becomes two upper-case hex digits, high nibble first. For example 0xAB gives
        // value 171, 171 >> 4 = 10 gives 'A', and 171 & 0x0F = 11 gives 'B'. An empty array gives
        // an empty string.
        public static string bytesToHex(byte[] bytes)
        {
            char[] chars = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
            char[] newChar = new char[bytes.Length * 2];
            for (int j = 0; j < bytes.Length; j++)
            {
                int value = bytes[j] & 0xFF;
                newChar[j * 2] = chars[value >> 4];
                newChar[j * 2 + 1] = chars[value & 0x0F];
            }
            return new string(newChar);
        }

        /// <summary>
        /// Checks if is emulator.
        /// </summary>
        /// <returns><c>true</c>, if if emulator was checklistd, <c>false</c> otherwise.</returns>
        public bool CheckIfEmulator()
        {
            // Reports true only when Essentials classifies the device as virtual; any exception is
            // reported as false.
            try
            {
                return DeviceInfo.DeviceType == DeviceType.Virtual;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Checks the debuggable.
        /// </summary>
        /// <returns><c>true</c>, if debuggable was checklistd, <c>false</c> otherwise.</returns>
        /// <param name="context">Context.</param>
        public bool CheckDebuggable(Context context)
        {
            // True when the Debuggable bit is set in the application flags of the given context.
            return (context.ApplicationInfo.Flags & Android.Content.PM.ApplicationInfoFlags.Debuggable) != 0;  
        }
    }
}
