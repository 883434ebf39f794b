/*
 * Sends log text by email and returns a success flag.
 */
namespace TALRAREL.Mobile.Interfaces;

public interface IEmail
{
    bool SendLogs(string logs);
}
