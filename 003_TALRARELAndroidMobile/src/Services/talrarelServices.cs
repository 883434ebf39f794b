/*
 * Implements IServices by starting intents on the current activity, which do nothing when no
 * activity is recorded, and also reads the device id and checks for root.
 */
using System.IO;
using System.Linq;
using Android.Content;
using Android.Provider;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TALRAREL.Mobile.Droid.Services.talrarelServices))]
namespace TALRAREL.Mobile.Droid.Services
{
    /// <summary>
    /// Phone services: dialer, messages, e-mail, closing the app and the device id.
    /// </summary>
    public class talrarelServices : IServices
    {
        /// <summary>
        /// Locations of su binaries and the Superuser package; if any one of them exists, the
        /// device counts as rooted.
        /// </summary>
        static readonly string[] SuPaths = { "/system/app/Superuser.apk", "/sbin/su", "/system/bin/su", "/system/xbin/su", "/data/local/xbin/su", "/data/local/bin/su", "/system/sd/xbin/su", "/su/bin/su" };

        public void MakePhoneCall(string phoneNumber)
        {
            // ACTION_DIAL opens the dialer with the number filled in; the person still places the
            // call.
            Start(Intent.ActionDial, "tel:" + phoneNumber);
        }

        public void SendSMS(string phoneNumber)
        {
            Start(Intent.ActionSendto, "smsto:" + phoneNumber);
        }

        public void SendEmail(string emailId)
        {
            Start(Intent.ActionSendto, "mailto:" + emailId);
        }

        public void CloseApplication()
        {
            // FinishAffinity closes this activity and the ones below it in the same task.
            talrarelCurrentActivity.Current.Activity?.FinishAffinity();
        }

        /// <summary>
        /// The device id (Settings.Secure.ANDROID_ID; apps may no longer read the IMEI).
        /// </summary>
        public string GetIMEI()
        {
            return Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        public bool IsDeviceRooted()
        {
            // Stops at the first path that exists.
            return SuPaths.Any(File.Exists);
        }

        static void Start(string action, string uri)
        {
            talrarelCurrentActivity.Current.Activity?.StartActivity(new Intent(action, Android.Net.Uri.Parse(uri)));
        }
    }
}
