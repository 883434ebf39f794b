namespace TALRAREL.Mobile.Controls;
/// <summary>
/// Values are 0 to 3 in declaration order, so reordering changes any stored or cast number.
/// </summary>
public enum ToastType
{
    /// <summary>
    /// Displays a Information message.
    /// </summary>
    Information,
    /// <summary>
    /// Displays a Success message.
    /// </summary>
    Success,
    /// <summary>
    /// Displays a <see cref="Warning"/> message.
    /// </summary>
    Warning,
    /// <summary>
    /// Displays a Error message.
    /// </summary>
    Error
}
