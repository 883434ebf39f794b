namespace TALRAREL.Mobile.Interfaces;

using System.Threading.Tasks;

/// <summary>
/// Versions are passed as strings, and how installed and store numbers are compared is left to each
/// implementation.
/// </summary>
public interface IAppVersion
{
    // Error message from checking the version
    string ErrorMessage { get; }

    // Package Name
    string PackageName { get; }

    // Country code, default to US
    string CountryCode { get; set; }

    // Installed App version number
    string InstalledVersionNumber { get; }

    // Check if the installed version is the latest
    Task<bool> IsUsingLatestVersion();

    // Get the latest version from Store
    Task<string> GetLatestVersionNumber();

    // Open App in Store
    Task OpenAppInStore();
}
