/*
 * Writes log entries to a local database, either directly through talrarelDatabaseLogDAL in
 * SaveLog or through a platform IDBLogging service fetched from DependencyService in LogMessage.
 * After a direct save, SaveLog raises the static MessageLogEvent; LogMessage raises nothing
 * itself. Setting DaysToKeepLogs deletes old entries at once.
 */
namespace TALRAREL.Mobile.Utils
{
    using System;

    using Xamarin.Forms;

    using TALRAREL.Mobile.BaseData;
    using TALRAREL.Mobile.Models;
    using TALRAREL.Mobile.Interfaces;

    public static class talrarelDatabaseLogging
    {
        public static event EventHandler<MessageEventArgs> MessageLogEvent;

        /// <summary>
        /// Write-only: setting a positive value runs DeleteLogs immediately with the ERROR type,
        /// and zero or a negative value does nothing.
        /// </summary>
        public static int DaysToKeepLogs
        {
            set
            {
                int iDaysToKeepLogs = value;

                if (iDaysToKeepLogs > 0)
                {
                    talrarelDatabaseLogDAL dalDatabaseLog = new talrarelDatabaseLogDAL();
                    dalDatabaseLog.DeleteLogs(iDaysToKeepLogs, talrarelLogType.ERROR);
                }
            }
        }
            
        public static void LogMessage(string sMessage, talrarelLogType sMessageType, string sStackTrace = "", string sException = "", string sInnerException = "", string sSessionID = "")
        {
            // DependencyService.Get returns null when no implementation is registered, and the
            // next line then throws NullReferenceException.
            IDBLogging dbLogger = DependencyService.Get<IDBLogging>();

            dbLogger.LogMessage(sMessage, sMessageType, sStackTrace, sException, sInnerException, sSessionID);
        }

        public static void SaveLog(string sMessage, talrarelLogType sMessageType, long lMemoryUsage = 0, string sLocation = "", string sStackTrace = "", string sException = "", string sInnerException = "", string sSessionID = "")
        {
            DatabaseLog objDatabaseLog;
            MessageEventArgs arg;

            objDatabaseLog = new DatabaseLog();

            // The time is stored in UTC, and the type is stored as its enum name, such as ERROR.
            objDatabaseLog.LogTime = DateTime.Now.ToUniversalTime();
            objDatabaseLog.LogType = sMessageType.ToString();
            objDatabaseLog.LogDescription = sMessage;
            objDatabaseLog.MemoryUsage = lMemoryUsage;
            objDatabaseLog.Location = sLocation;
            objDatabaseLog.StackTrace = sStackTrace;
            objDatabaseLog.Exception = sException;
            objDatabaseLog.InnerException = sInnerException;
            objDatabaseLog.SessionID = sSessionID;

            talrarelDatabaseLogDAL dalDatabaseLog = new talrarelDatabaseLogDAL();
            // Saved before the event fires, so handlers see an entry that is already written.
            dalDatabaseLog.Save(objDatabaseLog, true);

            arg = new MessageEventArgs();
            arg.sMessage = sMessage;
            arg.sMessageType = sMessageType;

            // The sender is null because the class is static; the null-conditional call skips
            // raising when nobody has subscribed.
            MessageLogEvent?.Invoke(null, arg);
        }

        /// <summary>
        /// The numbers are explicit, so stored or compared values stay fixed if members are
        /// reordered.
        /// </summary>
        public enum talrarelLogType
        {
            ALL = 0,
            ERROR = 1,
            WARNING = 2,
            INFO = 3,
            TIME = 4,
            OTHER = 5,
            REQUEST = 6,
            RESPONSE = 7,
            LogLocal = 8
        }

        public class MessageEventArgs : EventArgs
        {
            public string sMessage { get; set; }
            public talrarelLogType sMessageType { get; set; }
        }
    }
}
