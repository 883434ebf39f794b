/*
 * Keeps one encrypted login string in the table that talrarelSQLiteDBHelper defines, reading and
 * writing it through sqlite-net connections opened on that helper's database file. Writing first
 * deletes every row and then inserts the new one, so a read returns the value written last. ORDER
 * BY id DESC LIMIT 1 takes the newest row if several are present.
 */
using System.Threading.Tasks;
using TALRAREL.Mobile.Droid.Utils.ContentProvider;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TALRAREL.Mobile.Droid.Services.talrarelSharedLogin))]
namespace TALRAREL.Mobile.Droid.Services
{
    /// <summary>
    /// The login shared between the apps of the device, kept as the one row of the common database
    /// (talrarelSQLiteDBHelper, the store behind talrarelConfigurations.AndroidContentProviderName).
    /// </summary>
    public class talrarelSharedLogin : ISharedLogin
    {
        public Task<string> ReadSharedElevateLogin()
        {
            using (var db = Open())
                return Task.FromResult(db.ExecuteScalar<string>("SELECT name FROM " + talrarelSQLiteDBHelper.Table_Name + " ORDER BY id DESC LIMIT 1"));
        }

        public void WriteSharedLoginInfo(string sEncryptedData)
        {
            using (var db = Open())
            {
                db.Execute("DELETE FROM " + talrarelSQLiteDBHelper.Table_Name);
                db.Execute("INSERT INTO " + talrarelSQLiteDBHelper.Table_Name + " (name) VALUES (?)", sEncryptedData);
            }
        }

        /// <summary>
        /// Asking for WritableDatabase creates the database when it is missing and gives its path;
        /// the helper is closed again, and the caller must dispose the returned connection.
        /// </summary>
        static SQLite.SQLiteConnection Open()
        {
            using (var helper = new talrarelSQLiteDBHelper(Android.App.Application.Context))
            {
                string path = helper.WritableDatabase.Path;
                helper.Close();
                return new SQLite.SQLiteConnection(path);
            }
        }
    }
}
