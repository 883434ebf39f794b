namespace TALRAREL.Mobile.Interfaces;
using System;

public interface ILocalNotifications
{
    /// <summary>
    /// Shows the specified title.
    /// </summary>
    /// <param name="title">The title.</param>
    /// <param name="body">The body.</param>
    /// <param name="id">The identifier.</param>
    void Show(string title, string body, int id = 0);

    /// <summary>
    /// This is the scheduled overload; id has no default here and is the value Cancel takes.
    /// </summary>
    void Show(string title, string body, int id, DateTime notifyTime);

    void Cancel(int id);
}
