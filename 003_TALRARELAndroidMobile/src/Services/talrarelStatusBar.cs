/*
 * Implements IStatusBar on the current activity's window, and every call does nothing when no
 * activity is recorded. Hiding adds the Fullscreen window flag and showing clears it, while the
 * Forms colour is turned into an Android colour by ToAndroid.
 */
using Android.Views;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(TALRAREL.Mobile.Droid.Services.talrarelStatusBar))]
namespace TALRAREL.Mobile.Droid.Services
{
    /// <summary>
    /// Shows, hides and colours the status bar of the current activity's window.
    /// </summary>
    public class talrarelStatusBar : IStatusBar
    {
        public void HideStatusBar()
        {
            talrarelCurrentActivity.Current.Activity?.Window.AddFlags(WindowManagerFlags.Fullscreen);
        }

        public void ShowStatusBar()
        {
            talrarelCurrentActivity.Current.Activity?.Window.ClearFlags(WindowManagerFlags.Fullscreen);
        }

        public void SetStatusBarColor(Color color)
        {
            talrarelCurrentActivity.Current.Activity?.Window.SetStatusBarColor(color.ToAndroid());
        }
    }
}
