/*
 * Abstract base that owns one encrypted SQLite connection to the system database for the whole
 * process. It gives subclasses wrappers for CRUD, queries and transactions, each taken under a
 * shared lock. The first subclass instance opens the connection, and every constructor then calls
 * the subclass's CreateTables, so each DAL makes sure of its own tables when it is built.
 * Database, Locker and IsDBInitialized are static, so all subclasses share them. ResetConnection
 * closes the connection so that the next construction reopens it. The wrappers rewrap exceptions
 * with a short message and keep the original as the inner exception.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    // This class is to be inherited by child classes...

    // This Class will handle the Mobile DB Connection and any other interaction with the Local Mobile DB...
    public abstract class talrarelSystemDAL
    {
        /// <summary>
        /// Replaced only by GetConnection and cleared only by ResetConnection; every subclass reads
        /// this same instance.
        /// </summary>
        public static SQLiteConnection Database { get; private set; }
        /// <summary>
        /// The file name is "systemdb" plus the configured extension; GetConnection joins it to the
        /// app file directory.
        /// </summary>
        public static string DatabaseName { get { return "systemdb" + talrarelConfigurations.sDatabaseExtension; } }
        /// <summary>
        /// One lock object shared by every subclass, so wrapper calls from different threads run
        /// one at a time.
        /// </summary>
        public static object Locker { get; private set; } = new object();
        /// <summary>
        /// Set once a connection is open and cleared by ResetConnection; it decides whether the
        /// constructor runs CreateTables.
        /// </summary>
        public static bool IsDBInitialized { get; private set; } = false;

        public talrarelSystemDAL()
        {

            // Only the first construction, or the first after ResetConnection, opens the
            // connection. A failure is rethrown as "Error creating mobile db and/or base tables".
            if (Database == null)
            {
                try
                {
                    lock (Locker)
                        GetConnection();
                }
                catch (Exception ex)
                {
                    throw new Exception("Error creating mobile db and/or base tables", ex);
                }
            }

            // CreateTables runs on every construction, not only the first. sqlite-net creates a
            // table only when it is missing, so repeating the call is harmless.
            if (IsDBInitialized)
            {
                CreateTables();
            }
        }

        //This will be declared in the child class where we will create the tables...
        protected abstract void CreateTables();

        private static void GetConnection()
        {

            // Also stores the platform's application file directory in talrarelConfigurations as a
            // side effect.
            talrarelConfigurations.AppFileDir = DependencyService.Get<IFileSystem>().GetApplicationFileDirectory();
            // Blocks until the key is ready. Task.Run moves the async work to the thread pool, so
            // its awaits do not need the calling thread's context while that thread waits here.
            var dbPassword = Task.Run(() => GetDBPassword()).GetAwaiter().GetResult();

            // ReadWrite with Create makes a missing file on first open, FullMutex serialises use
            // of the connection inside SQLite, and the key is the database password. The date
            // format applies when DateTimes are not stored as ticks.
            Database = new SQLiteConnection(new SQLiteConnectionString(System.IO.Path.Combine(talrarelConfigurations.AppFileDir, DatabaseName),
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.Create,
                talrarelConfigurations.IsDateTimeStoredAsTicks,
                dbPassword,
                null,
                null,
                null,
                "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff",
                true
            ));
            // Set only after the connection object is built, so a failure above leaves it false.
            IsDBInitialized = true;
        }

        internal static async Task<string> GetDBPassword()
        {
            string sCipherKey;
            try
            {
                // The key is kept in SecureStorage so that later launches reuse it and can open
                // the same file.
                sCipherKey = await SecureStorage.GetAsync("systemdb_password");
                if (String.IsNullOrWhiteSpace(sCipherKey))
                {
                    // On first run a new GUID in "N" form (32 hex digits) is passed to
                    // Util.GetCypherKey, and the result is stored for later launches.
                    sCipherKey = Util.GetCypherKey(Guid.NewGuid().ToString("N"));
                    await SecureStorage.SetAsync("systemdb_password", sCipherKey);
                }
            }
            catch
            {
                // If SecureStorage throws, the key is derived from the device IMEI instead and is
                // not stored.
                sCipherKey = Util.GetCypherKey(DependencyService.Get<IServices>().GetIMEI());
            }

            return sCipherKey;
        }

        /// <summary>
        /// After a reset, wrapper calls made before another DAL is constructed find Database null.
        /// CreateTable and TableExists then return 0 and false, while the other wrappers fail with
        /// their wrapped exception.
        /// </summary>
        public static void ResetConnection()
        {
            if (Database != null)
            {
                Database.Close();
                Database.Dispose();
                Database = null;
            }

            IsDBInitialized = false;
        }

        /// <summary>
        /// Stamps IsModified and a UTC ModifiedOn, then updates when ID is non-zero and inserts
        /// when it is zero. Example: a new object with ID 0 is inserted, and when its key is
        /// auto-increment sqlite-net writes the new key back, so the returned ID is the new row's
        /// key. A non-zero ID with no matching row updates nothing but still returns that ID.
        /// </summary>
        public virtual long Save(talrarelBaseModel obj, bool isModified = true)
        {
            try
            {
                lock (Locker)
                {
                    obj.IsModified = isModified;
                    obj.ModifiedOn = DateTime.UtcNow;
                    if (obj.ID != 0)
                    {
                        Database.Update(obj);
                        return obj.ID;
                    }

                    Database.Insert(obj);
                    return obj.ID;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving data", ex);
            }
        }

        /// <summary>
        /// Unlike Save, this does not stamp IsModified or ModifiedOn. With runInTransaction true,
        /// the rows go in all together or not at all, and the count inserted is returned.
        /// </summary>
        public virtual long InsertAll(IEnumerable<talrarelBaseModel> objects, bool runInTransaction = true)
        {
            try
            {
                lock (Locker)
                {
                    return Database.InsertAll(objects, runInTransaction);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving all data", ex);
            }
        }

        public virtual long UpdateAll(IEnumerable<talrarelBaseModel> objects, bool runInTransaction = true)
        {
            try
            {
                lock (Locker)
                {
                    // Returns the number of rows updated, and like InsertAll it leaves IsModified
                    // and ModifiedOn as they are.
                    return Database.UpdateAll(objects, runInTransaction);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error updating all data", ex);
            }
        }

        //The ID is the ID Or the hMy reference...
        public virtual T Load<T>(long ID) where T : talrarelBaseModel, new()
        {
            try
            {
                lock (Locker)
                {
                    // sqlite-net Get throws when no row has this key, so a missing ID surfaces as
                    // "Error loading data" rather than null.
                    return Database.Get<T>(ID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading data", ex);
            }
        }

        public virtual int Delete<T>(long ID) where T : talrarelBaseModel
        {
            try
            {
                lock (Locker)
                {
                    // Deletes by primary key value and returns the number of rows removed, which
                    // is 0 when none matched.
                    return Database.Delete<T>(ID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error deleting data", ex);
            }
        }

        public virtual int Delete<T>(T item) where T : talrarelBaseModel
        {
            try
            {
                lock (Locker)
                {
                    // Deletes the row whose primary key matches the item's key; the other fields
                    // of the item are not used.
                    return Database.Delete(item);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error deleting data", ex);
            }
        }

        public virtual int DeleteAll<T>() where T : talrarelBaseModel
        {
            try
            {
                lock (Locker)
                {
                    // Empties the table for T and returns how many rows were removed.
                    return Database.DeleteAll<T>();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error deleting all data", ex);
            }
        }

        //Return table mappings so that other classes have access to this...
        protected IEnumerable<TableMapping> TableMappings
        {
            get
            {
                lock (Locker)
                {
                    // The lock only covers reading the collection reference, not later enumeration
                    // of it.
                    return Database.TableMappings;
                }
            }
        }

        /// <summary>
        /// Returns 0 without touching anything when no connection is open. Otherwise it casts
        /// sqlite-net's create-or-migrate result to int.
        /// </summary>
        protected int CreateTable<T>(CreateFlags createFlags = CreateFlags.None) where T : talrarelBaseModel
        {
            try
            {
                //Do not create if we do not have access to the DB...
                if (Database != null)
                {
                    lock (Locker)
                    {
                        return (int)Database.CreateTable<T>(createFlags);
                    }
                }
                else
                    return 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Error creating table", ex);
            }
        }

        public bool TableExists<T>()
        {
            try
            {
                bool res = false;
                if (Database != null)
                {
                    lock (Locker)
                    {
                        var sqlCmd = "SELECT name FROM sqlite_master WHERE type='table' AND name=?";
                        // Looks the table up by T's class name, so this only matches tables whose
                        // SQLite name equals the class name. It returns false when no connection
                        // is open.
                        res = Database.CreateCommand(sqlCmd, typeof(T).Name).ExecuteScalar<string>() != null;
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in table exists", ex);
            }
        }

        //TableQuery query object - we can query this object to test for null cases (no columns or query results)
        //and it is lazy executed.
        protected TableQuery<T> Table<T>() where T : talrarelBaseModel, new()
        {
            try
            {
                lock (Locker)
                {
                    // TableQuery runs lazily. The lock only covers building the query, and the SQL
                    // runs later, outside Locker, when the caller enumerates it with ToList or
                    // FirstOrDefault.
                    return Database.Table<T>();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error selecting '" + typeof(T).Name + "' data ", ex);
            }
        }

        protected List<object> Query(TableMapping map, string query, params object[] args)
        {
            try
            {
                lock (Locker)
                {
                    // Each '?' in query is bound in order to an element of args; rows come back as
                    // objects of the mapped type.
                    return Database.Query(map, query, args);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in query", ex);
            }
        }

        protected List<T> Query<T>(string query, params object[] args) where T : talrarelBaseModel, new()
        {
            try
            {
                lock (Locker)
                {
                    return Database.Query<T>(query, args);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in query", ex);
            }
        }

        protected int Execute(string query, params object[] args)
        {
            try
            {
                lock (Locker)
                {
                    // Returns the number of rows the statement changed.
                    return Database.Execute(query, args);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing query", ex);
            }
        }

        /// <typeparam name="T">The type to return.</typeparam>
        /// <param name="query">The fully escaped SQL.</param>
        /// <param name="args">Arguments to substitute for the occurences of '?' in the query.</param>
        protected T ExecuteScalar<T>(string query, params object[] args) where T : talrarelBaseModel
        {
            try
            {
                lock (Locker)
                {
                    // Returns the first column of the first row, converted to T.
                    return Database.ExecuteScalar<T>(query, args);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing scalar", ex);
            }
        }

        protected SQLiteCommand CreateCommand(string cmdText, params object[] args)
        {
            try
            {
                lock (Locker)
                {
                    // The command is only built under the lock; running it happens later in the
                    // caller, outside Locker.
                    return Database.CreateCommand(cmdText, args);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error creating command", ex);
            }
        }

        protected void BeginTransaction()
        {
            try
            {
                lock (Locker)
                {
                    // The transaction belongs to the shared connection and the lock is released
                    // after this call. Until Commit or Rollback, writes from any subclass on any
                    // thread run inside it.
                    Database.BeginTransaction();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error begining transaction", ex);
            }
        }

        protected void Commit()
        {
            try
            {
                lock (Locker)
                {
                    Database.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error commiting transaction", ex);
            }
        }

        protected void Rollback()
        {
            try
            {
                lock (Locker)
                {
                    Database.Rollback();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error rollbacking transaction", ex);
            }
        }

        protected bool IsInTransaction
        {
            get
            {
                lock (Locker)
                {
                    // Reports the shared connection's state, so it is true while any subclass has
                    // a transaction open.
                    return Database.IsInTransaction;
                }
            }
        }
    }
}
