/*
 * Reads and prunes the entries of the DatabaseLog table in the system database. Every read orders
 * by descending ID, so the newest entries come first. Save and the non-generic Delete rewrap
 * failures with a message naming the log, keeping the original exception as the inner one.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelDatabaseLogDAL : talrarelSystemDAL
    {
        #region Public Implementations

        public talrarelDatabaseLogDAL()
        {
        }

        /// <summary>
        /// The override only changes the exception message; saving itself is done by
        /// talrarelSystemDAL.Save.
        /// </summary>
        public override long Save(talrarelBaseModel logObj, bool isModified = true)
        {
            try
            {
                return base.Save(logObj, isModified);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while saving database log.", ex);
            }
        }

        public List<DatabaseLog> GetLogs()
        {
            return Table<DatabaseLog>().OrderByDescending(DL => DL.ID).ToList();
        }

        public List<DatabaseLog> GetLogs(talrarelDatabaseLogging.talrarelLogType type)
        {
            string sType = type.ToString();
            // ALL returns every entry. Any other type matches LogType text against the enum name,
            // ignoring case.
            if (type == talrarelDatabaseLogging.talrarelLogType.ALL)
                return Table<DatabaseLog>().OrderByDescending(DL => DL.ID).ToList();
            else
                return Table<DatabaseLog>().Where(DL => DL.LogType.ToLower() == sType.ToLower()).OrderByDescending(DL => DL.ID).ToList();
        }

        public void DeleteLogs()
        {
            DeleteAll<DatabaseLog>();
        }

        public void DeleteLogs(talrarelDatabaseLogging.talrarelLogType type)
        {
            // The explicit type argument calls the base generic Delete<T>, not the
            // Delete(DatabaseLog) below, and removes one row per statement with no transaction
            // around the loop. Passing ALL removes every entry.
            foreach (var item in GetLogs(type))
            {
                Delete<DatabaseLog>(item);
            }
        }

        public void DeleteLogs(int days, talrarelDatabaseLogging.talrarelLogType type)
        {
            // Example: days 7 removes entries of this type logged at or before this same time
            // seven days ago. Unlike DeleteLogs(type), ALL here only matches rows whose LogType
            // text is "ALL".
            DateTime date = DateTime.Now.AddDays(-days);
            string sType = type.ToString();
            foreach (var item in Table<DatabaseLog>().Where(DL => DL.LogType.ToLower() == sType.ToLower() && DL.LogTime <= date))
            {
                Delete<DatabaseLog>(item);
            }
        }

        /// <summary>
        /// Wraps the base generic delete so a failure names the database log; it returns the number
        /// of rows removed.
        /// </summary>
        public int Delete(DatabaseLog oDatabaseLogItem)
        {
            try
            {
                return base.Delete<DatabaseLog>(oDatabaseLogItem);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while deleting from database log.", ex);
            }
        }

        protected override void CreateTables()
        {
            CreateTable<DatabaseLog>(CreateFlags.AllImplicit);
        }

        #endregion Public Implementations
    }
}
