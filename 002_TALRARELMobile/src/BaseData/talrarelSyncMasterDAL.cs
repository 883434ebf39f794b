/*
 * Records when a sync last ran, per database file and per method name. Rows are keyed on the path
 * of talrarelBaseDAL.Database, so several database files can share this table without mixing their
 * entries. A method with no record reports the earliest possible DateTime, which callers can read
 * as never synced. SetLastSyncDate creates the record on first use and updates it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelSyncMasterDAL : talrarelBaseDAL
    {
        protected override void CreateTables()
        {
            CreateTable<SyncMaster>();
        }

        public SyncMaster GetSyncMaster(string methodName)
        {
            // Path and method name are both compared ignoring case; the result is null when no row
            // matches.
            var syncMaster = Table<SyncMaster>().Where(x => x.DatabaseName.ToLower() == talrarelBaseDAL.Database.DatabasePath.ToLower() && x.MethodName.ToLower() == methodName.ToLower()).FirstOrDefault();
            if (syncMaster != null)
            {
                return syncMaster;
            }
            else
            {
                return null;
            }
        }

        public void Clear()
        {
            // Deletes only the entries for the database file that is currently open; other files'
            // entries stay.
            List<SyncMaster> masterList = Table<SyncMaster>().Where(x => x.DatabaseName.ToLower() == talrarelBaseDAL.Database.DatabasePath.ToLower()).ToList<SyncMaster>();

            if (masterList != null)
            {
                foreach (SyncMaster master in masterList)
                {
                    Delete(master);
                }
            }
        }

        public DateTime GetLastSyncDate(string methodName)
        {
            talrarelSyncMasterDAL syncMasterDAL = new talrarelSyncMasterDAL();

            // new DateTime(1, 1, 1) equals DateTime.MinValue and is returned when nothing has been
            // recorded.
            DateTime lastSyncDateTime = new DateTime(1, 1, 1);

            var syncMaster = syncMasterDAL.GetSyncMaster(methodName);
            if (syncMaster != null)
            {
                lastSyncDateTime = syncMaster.LastSyncDateTime;
            }
            return lastSyncDateTime;
        }

        public string GetLastSyncDateString(string methodName)
        {
            // The format keeps two fractional digits, so a time of 14:05:09.123 is written as
            // "14:05:09.12".
            return GetLastSyncDate(methodName).ToString("yyyy-MM-dd HH:mm:ss.ff");
        }

        public void SetLastSyncDate(string methodName, DateTime dateTime)
        {
            talrarelSyncMasterDAL syncMasterDAL = new talrarelSyncMasterDAL();
            var syncMaster = syncMasterDAL.GetSyncMaster(methodName);
            if (syncMaster == null)
            {
                // A new record takes the current database path, so GetSyncMaster finds it for this
                // file later.
                syncMaster = new SyncMaster()
                {
                    DatabaseName = talrarelBaseDAL.Database.DatabasePath,
                    MethodName = methodName
                };
            }

            syncMaster.LastSyncDateTime = dateTime;
            // Passes false for isModified, so the bookkeeping row is not flagged as a modified
            // record.
            this.Save(syncMaster, false);
        }
    }
}
