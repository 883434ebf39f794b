// Stand-in for Mono.Android: Android.Database.Sqlite (SQLiteOpenHelper and SQLiteDatabase) on a real SQLite file under
// DeviceHost.DataDirectory/databases, through sqlite-net's SQLiteConnection; the schema version is SQLite's user_version.
using System;

namespace Android.Database.Sqlite
{
    public class SQLiteDatabase : Java.Lang.Object
    {
        public interface ICursorFactory { }

        readonly SQLite.SQLiteConnection connection;
        internal SQLiteDatabase(string path)
        {
            Path = path;
            connection = new SQLite.SQLiteConnection(path);
        }

        public string Path { get; }
        public bool IsOpen { get; private set; } = true;
        public int Version
        {
            get => connection.ExecuteScalar<int>("PRAGMA user_version");
            set => connection.Execute("PRAGMA user_version = " + value);
        }

        public void ExecSQL(string sql) => connection.Execute(sql);
        public void BeginTransaction() => connection.BeginTransaction();
        /// <summary>
        /// Commits at once, unlike Android, where this only marks the transaction as successful and
        /// EndTransaction commits it; statements run between the two calls here fall outside the
        /// transaction.
        /// </summary>
        public void SetTransactionSuccessful() => connection.Commit();
        public void EndTransaction() { if (connection.IsInTransaction) connection.Rollback(); }
        public void Close() { if (!IsOpen) return; IsOpen = false; connection.Close(); }
        protected override void Dispose(bool disposing) { Close(); base.Dispose(disposing); }
    }

    /// <summary>Opens (creating or upgrading) a database of the app at the helper's version.</summary>
    public abstract class SQLiteOpenHelper : Java.Lang.Object
    {
        readonly Content.Context context;
        readonly int version;
        SQLiteDatabase database;

        protected SQLiteOpenHelper(Content.Context context, string name, SQLiteDatabase.ICursorFactory factory, int version)
        {
            if (version < 1) throw new ArgumentException("Version must be >= 1, was " + version);
            this.context = context;
            DatabaseName = name;
            this.version = version;
        }

        public string DatabaseName { get; }
        public SQLiteDatabase WritableDatabase => Open();

        SQLiteDatabase Open()
        {
            if (database != null && database.IsOpen) return database;
            var db = new SQLiteDatabase(DatabaseName == null ? ":memory:" : context.GetDatabasePath(DatabaseName).AbsolutePath);
            int current = db.Version;
            if (current != version)
            {
                // Android's default OnDowngrade throws SQLiteException here; this stub throws
                // InvalidOperationException and offers no OnDowngrade to override.
                if (current > version) throw new InvalidOperationException("Can't downgrade database from version " + current + " to " + version);
                db.BeginTransaction();
                try
                {
                    if (current == 0) OnCreate(db); else OnUpgrade(db, current, version);
                    db.Version = version;
                    db.SetTransactionSuccessful();
                }
                finally { db.EndTransaction(); }
            }
            return database = db;
        }

        public abstract void OnCreate(SQLiteDatabase db);
        public abstract void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion);
        public void Close() { database?.Close(); database = null; }
    }
}
