using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.Droid.Utils
{
    /// <summary>
    /// Android helpers.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Passed to RequestPermissions. The activity's permission-result callback receives this
        /// value back to identify the request.
        /// </summary>
        internal const int PushNotificationRequestCode = 1001;

        /// <summary>
        /// Asks the user for the notification permission when push notifications are enabled and it is not granted yet (Android 13+).
        /// </summary>
        /// <param name="context">Context.</param>
        public static void TogglePushNotificationRequest(Context context)
        {
            // Any failure is swallowed, so the caller never sees an error and the permission state
            // stays as it was.
            try
            {
                // The request is made only for an Activity context, on Android 13 (Tiramisu) or
                // later, and only while push is enabled and the permission is not yet granted. On
                // older versions the whole check is skipped.
                if (context is Activity activity && Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu && talrarelConfigurations.IsPushNotificationEnabled
                    && activity.CheckSelfPermission(Manifest.Permission.PostNotifications) != Permission.Granted)
                {
                    activity.RequestPermissions(new[] { Manifest.Permission.PostNotifications }, PushNotificationRequestCode);
                }
            }
            catch
            {
            }
        }
    }
}
