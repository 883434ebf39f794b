/*
 * SQLite open helper for a single-table local database. The table holds an autoincrement integer
 * id and a text name. Android calls OnCreate when the database file is first made and OnUpgrade
 * when Database_Version rises.
 */
using Android.Content;
using Android.Database.Sqlite;
using Android.Widget;

namespace TALRAREL.Mobile.Droid.Utils.ContentProvider
{
    public class talrarelSQLiteDBHelper : SQLiteOpenHelper
    {
        public static readonly int Database_Version = 1;
        /// <summary>
        /// The file name is "commondb" plus the configured extension, so changing that setting
        /// points the helper at a different database file.
        /// </summary>
        public static readonly string Database_Name = "commondb" + TALRAREL.Mobile.BaseApp.talrarelConfigurations.sDatabaseExtension;
        public static readonly string Table_Name = "commondata";

        public talrarelSQLiteDBHelper(Context context) : base(context, Database_Name, null, Database_Version)
        {
        }

        public override void OnCreate(SQLiteDatabase db)
        {
            if (db != null)
            {
                string sqlcmd = " CREATE TABLE IF NOT EXISTS " + Table_Name + " (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT) ";
                db.ExecSQL(sqlcmd);
            }
        }

        public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion)
        {
            if (db != null)
            {
                // An upgrade drops the table with all its rows and rebuilds it empty, so no data
                // survives a version bump.
                db.ExecSQL(" DROP TABLE IF EXISTS " + Table_Name + " ");
                OnCreate(db);
            }
        }
    }
}
