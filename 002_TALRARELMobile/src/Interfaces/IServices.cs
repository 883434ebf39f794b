namespace TALRAREL.Mobile.Interfaces;

/// <summary>
/// Every call is synchronous and returns nothing, so callers cannot tell whether a dial, SMS or
/// email actually started.
/// </summary>
public interface IServices
{
    /// <summary>
    /// Makes the phone call.
    /// </summary>
    /// <param name="phoneNumber">The phone number.</param>
    void MakePhoneCall(string phoneNumber);

    /// <summary>
    /// Sends the SMS.
    /// </summary>
    /// <param name="phoneNumber">The phone number.</param>
    void SendSMS(string phoneNumber);

    /// <summary>
    /// Sends the email.
    /// </summary>
    /// <param name="emailId">The email identifier.</param>
    void SendEmail(string emailId);

    /// <summary>
    /// Closes the application.
    /// </summary>
    void CloseApplication();

    /// <summary>
    /// Gets the IMEI.
    /// </summary>
    string GetIMEI();
    /// <summary>
    /// Only a bool is returned, and how rooting is detected is left to each platform.
    /// </summary>
    bool IsDeviceRooted();
}
