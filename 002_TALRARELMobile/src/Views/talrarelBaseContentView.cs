/*
 * A ContentView base that applies the app theme while the global configuration flag is on, and
 * lets subclasses show a toast through the shared base helper, passing themselves as the source
 * view.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    public class talrarelBaseContentView : ContentView
    {
        #region public mehtods

        public talrarelBaseContentView()
        {
            // Runs in every constructor, so each derived view instance reapplies the theme while
            // the flag is set.
            if (TALRAREL.Mobile.BaseApp.talrarelConfigurations.ApplyTheme)
            {
                TALRAREL.Mobile.Utils.Theme.SetTheme(0, "", "");
            }
        }

        public bool ValidateControls()
        {
            try
            {
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public void DisplayToast(string ToastMessage, TALRAREL.Mobile.Controls.ToastType type, string ToastHeading = "")
        {
            talrarelBase.DisplayToast(this, ToastMessage, type, ToastHeading);
        }

        #endregion public methods
    }
}
