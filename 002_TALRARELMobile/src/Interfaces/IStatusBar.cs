namespace TALRAREL.Mobile.Interfaces;

using Xamarin.Forms;

// Platform interface for Android and iOS, need to use platform specific style for hide/show status bar
// Implement IStatusBar interface for each platform
public interface IStatusBar
{
    void HideStatusBar();
    void ShowStatusBar();
    /// <summary>
    /// Color is the Xamarin.Forms type, so shared code needs no platform color types.
    /// </summary>
    void SetStatusBarColor(Color color);
}
