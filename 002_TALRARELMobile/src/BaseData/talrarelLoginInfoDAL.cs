/*
 * Keeps stored login records in the system database and finds them by user name.
 */
using SQLite;
using System.Linq;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseData
{
    internal class talrarelLoginInfoDAL : talrarelSystemDAL
    {
        protected override void CreateTables()
        {
            CreateTable<LoginInfo>(CreateFlags.AllImplicit);
        }

        public LoginInfo GetLoginInfo()
        {
            // Returns whichever row the table yields first, or null when the table is empty.
            return Table<LoginInfo>().FirstOrDefault();
        }

        public LoginInfo GetLoginInfoByUser(string userName)
        {
            // The user name is compared ignoring case; returns null when no row matches.
            return Table<LoginInfo>().Where(o =>
                o.UserName.ToLower() == userName.ToLower()
            ).FirstOrDefault();
        }

        public void DeleteAll()
        {
            base.DeleteAll<LoginInfo>();
        }
    }
}
