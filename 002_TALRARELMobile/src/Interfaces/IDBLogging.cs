/*
 * Logs one message with its type; the stack, exception and session texts are optional.
 */
namespace TALRAREL.Mobile.Interfaces;

using TALRAREL.Mobile.Utils;

public interface IDBLogging
{
    void LogMessage(string sMessage, talrarelDatabaseLogging.talrarelLogType sMessageType, string sStackTrace = "", string sException = "", string sInnerException = "", string sSessionID = "");
}
