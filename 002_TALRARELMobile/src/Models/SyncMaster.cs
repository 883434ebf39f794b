/*
 * Holds a database name, a method name and the date and time of the last sync.
 */
using System;

namespace TALRAREL.Mobile.Models
{
    public class SyncMaster : talrarelBaseModel
    {
        public string DatabaseName { get; set; }
        public string MethodName { get; set; }
        public DateTime LastSyncDateTime { get; set; }
    }
}
