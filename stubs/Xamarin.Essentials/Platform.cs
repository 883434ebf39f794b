// Stand-in for Xamarin.Essentials: Platform — the Android start hooks. Init keeps the activity the app runs in (its
// assembly is the app whose AppInfo.Version is shown). Permission requests are answered at once from
// Permissions.DeviceAnswers, so no request of Essentials ever waits for OnRequestPermissionsResult.
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        static Activity activity;

        internal static Assembly AppAssembly => activity?.GetType().Assembly;

        public static void Init(Activity activity, Bundle bundle) => Platform.activity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}
