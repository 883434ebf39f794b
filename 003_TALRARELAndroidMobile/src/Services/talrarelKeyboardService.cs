/*
 * Hides or shows the soft keyboard on the activity held by talrarelCurrentActivity, and does
 * nothing when no activity is recorded.
 */
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TALRAREL.Mobile.Droid.Services.talrarelKeyboardService))]
namespace TALRAREL.Mobile.Droid.Services
{
    /// <summary>
    /// Hides and shows the soft keyboard of the current activity's window.
    /// </summary>
    public class talrarelKeyboardService : IForceKeyboardDismissalService
    {
        public void DismissKeyboard()
        {
            var activity = talrarelCurrentActivity.Current.Activity;
            if (activity == null)
                return;
            activity.Window.SetSoftInputMode(SoftInput.StateHidden);
            var inputMethodManager = activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // Uses the focused view's window token, or the decor view's when nothing has focus,
            // then clears focus from that view.
            inputMethodManager?.HideSoftInputFromWindow(activity.CurrentFocus?.WindowToken ?? activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);
            activity.CurrentFocus?.ClearFocus();
        }

        public void ShowKeyboard()
        {
            // Only changes the window's soft input mode; no view is given focus.
            talrarelCurrentActivity.Current.Activity?.Window.SetSoftInputMode(SoftInput.StateVisible);
        }
    }
}
