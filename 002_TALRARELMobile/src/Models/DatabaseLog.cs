/*
 * A log entry model recording the type, time, description, location, exception and inner exception
 * text, stack trace, memory usage and session ID of an event.
 */
using System;

namespace TALRAREL.Mobile.Models
{
    public class DatabaseLog : talrarelBaseModel
    {
        public DatabaseLog() : base()
        {
        }

        public string LogType { get; set; }
        public DateTime LogTime { get; set; }
        public string LogDescription { get; set; }
        public string Location { get; set; }
        public string StackTrace { get; set; }
        public string Exception { get; set; }
        public long MemoryUsage { get; set; }
        public string InnerException { get; set; }
        public string SessionID { get; set; }
    }
}
