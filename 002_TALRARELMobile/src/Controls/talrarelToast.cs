/*
 * Shows a toast by getting the platform IToast implementation from DependencyService and passing
 * it the type, title, description and duration, with null and true for the remaining two
 * arguments.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{

    public static class talrarelToast
    {
        public static void ShowToast(ToastType type, string title, string description, TimeSpan duration)
        {
            DependencyService.Get<IToast>().Notify(type, title, description, duration, null, true);
        }
    }
}
