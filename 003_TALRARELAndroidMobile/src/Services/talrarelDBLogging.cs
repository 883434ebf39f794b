using System;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;

[assembly: Dependency(typeof(TALRAREL.Mobile.Droid.Services.talrarelDBLogging))]
namespace TALRAREL.Mobile.Droid.Services
{
    /// <summary>
    /// Writes log messages into the log table of the system database (read back by the logs page).
    /// </summary>
    public class talrarelDBLogging : IDBLogging
    {
        public void LogMessage(string sMessage, talrarelDatabaseLogging.talrarelLogType sMessageType, string sStackTrace = "", string sException = "", string sInnerException = "", string sSessionID = "")
        {
            // Logs the current managed heap size without forcing a collection (false).
            talrarelDatabaseLogging.SaveLog(sMessage, sMessageType, GC.GetTotalMemory(false), "", sStackTrace, sException, sInnerException, sSessionID);
        }
    }
}
