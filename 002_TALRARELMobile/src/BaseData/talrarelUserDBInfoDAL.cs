/*
 * Reads UserDBInfo rows from the system database by database identifier, by database name or by
 * connection profile.
 */
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseData
{
    class talrarelUserDBInfoDAL : talrarelSystemDAL
    {
        #region Database Creation
        protected override void CreateTables()
        {
            // sqlite-net's AllImplicit flags let the table take its primary key and indexes from
            // property naming conventions.
            CreateTable<UserDBInfo>(SQLite.CreateFlags.AllImplicit);
        }
        #endregion

        #region UserDBInfo
        public UserDBInfo GetUserDBInfoByIdentifier(string databaseIdentifier)
        {

            // Returns null when no row matches, and the first row when several share the
            // identifier.
            return Table<UserDBInfo>().Where(o=>o.DatabaseIdentifier== databaseIdentifier).FirstOrDefault();
        }
        public UserDBInfo GetUserDBInfoByName(string databaseName)
        {

            return Table<UserDBInfo>().Where(o => o.DatabaseName == databaseName).FirstOrDefault();
        }
        public List<UserDBInfo> GetUserDBInfoByConnectionProfile(long connectionProfileID)
        {

            // Returns an empty list when the profile has no databases.
            return Table<UserDBInfo>().Where(o => o.ConnectionProfileID == connectionProfileID).ToList();
        }
        #endregion
    }
}
