namespace TALRAREL.Mobile.Interfaces;

using System;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

using TALRAREL.Mobile.Controls;

public interface IToast
{
    /// <summary>
    /// Shows a toast with the specified type, title and description.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <param name="title">The title.</param>
    /// <param name="description">The description.</param>
    /// <param name="duration">The duration.</param>
    bool Notify(ToastType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true);

    /// <summary>
    /// This method takes no duration, so the returned Task and the CancellationToken are the only
    /// handles on its lifetime. The token defaults to none, and modal defaults to false.
    /// </summary>
    Task NotifySticky(ToastType type,
                      string title,
                      string description,
                      object context = null,
                      bool clickable          = true,
                      CancellationToken cancellationToken = default,
                      bool modal                          = false);

    /// <summary>
    /// Hides all.
    /// </summary>
    void HideAll();
}
