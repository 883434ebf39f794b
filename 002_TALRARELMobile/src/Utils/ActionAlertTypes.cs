namespace TALRAREL.Mobile.Utils;

/// <summary>
/// The first four names match ToastType in the same order, and Question is value 4.
/// </summary>
public enum ActionAlertTypes
{
    Information, // Used to display Info
    Success, // Used to display successful operation.
    Warning, // Used to display Warning
    Error, // Used to appear error
    Question // Used to ask question(Yes/No)
}
