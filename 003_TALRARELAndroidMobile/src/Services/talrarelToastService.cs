/*
 * Implements IToast with plain Android toasts: type, context, clickable, cancellation and modal
 * are ignored, and only the text and a short or long length reach the toast. lastToast keeps just
 * the most recent toast, which is the one HideAll can cancel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Widget;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TALRAREL.Mobile.Droid.Services.talrarelToastService))]
namespace TALRAREL.Mobile.Droid.Services
{
    /// <summary>
    /// Shows notifications as Android toasts.
    /// </summary>
    public class talrarelToastService : IToast
    {
        Toast lastToast;

        public bool Notify(ToastType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
        {
            // Android has only two toast lengths, so 3 seconds gives Long and 2 seconds or less
            // gives Short.
            Show(title, description, duration.TotalSeconds > 2 ? ToastLength.Long : ToastLength.Short);
            return true;
        }

        public Task NotifySticky(ToastType type, string title, string description, object context = null, bool clickable = true, CancellationToken cancellationToken = default, bool modal = false)
        {
            // Returns at once; the task does not wait for the toast to go away.
            Show(title, description, ToastLength.Long);
            return Task.CompletedTask;
        }

        public void HideAll()
        {
            // Toasts shown before the last one are not cancelled.
            lastToast?.Cancel();
            lastToast = null;
        }

        void Show(string title, string description, ToastLength length)
        {
            // Title and description go on two lines; when either one is blank, the other is shown
            // alone.
            string text = string.IsNullOrWhiteSpace(title) ? description : string.IsNullOrWhiteSpace(description) ? title : title + "\n" + description;
            lastToast = Toast.MakeText(Android.App.Application.Context, text, length);
            lastToast.Show();
        }
    }
}
