/*
 * Platform hook that hides or shows the on-screen keyboard on demand.
 */
namespace TALRAREL.Mobile.Interfaces;

public interface IForceKeyboardDismissalService
{
    void DismissKeyboard();

    void ShowKeyboard();
}
