/*
 * Holds one SQLite connection shared by every data-access subclass and guards its use with a
 * single static lock. The first subclass instance to be constructed opens the connection.
 * GetConnection builds an identifier from the default connection profile and the session, looks up
 * or creates a record that maps it to a random file name and cipher key, and opens that file.
 * After that, every constructor runs the subclass's CreateTables. ResetConnection closes the
 * connection, so the next construction reopens it for the profile and user current at that time.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    public abstract class talrarelBaseDAL
    {

        #region class initialize
        /// <summary>
        /// One lock object serves all subclasses and threads. Monitor locks are re-entrant, so a
        /// method already holding it may call Table, which locks it again.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Set to true after an open attempt and back to false by ResetConnection.
        /// </summary>
        private static bool isInitialized = false;

        protected abstract void CreateTables();

        /// <summary>
        /// Static, so every DAL instance uses the same connection. It is null before the first
        /// construction, after ResetConnection, and when GetConnection produced no identifier.
        /// </summary>
        public static SQLiteConnection Database { get; private set; }

        public static object Locker
        {
            get { return locker; }
            private set { locker = value; }
        }

        public static bool IsDBInitialized
        {
            get { return isInitialized; }
            private set { isInitialized = value; }
        }

        /// <summary>
        /// IsDBInitialized becomes true even when GetConnection returns null. CreateTable then
        /// returns 0 without touching a database, so tables appear only once a connection exists. A
        /// failure inside GetConnection is rethrown wrapped, and because Database stays null the
        /// next instance tries again.
        /// </summary>
        public talrarelBaseDAL()
        {
            if (Database == null)
            {
                try
                {
                    lock (Locker)
                    {
                        Database = GetConnection();
                        IsDBInitialized = true;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Error creating mobile db and/or base tables", ex);
                }
            }

            if (IsDBInitialized == true)
            {
                CreateTables();
            }

        }

        /// <summary>
        /// Returns null when there is no default profile or when the derived identifier is empty.
        /// </summary>
        private static SQLiteConnection GetConnection()
        {
            var sqliteFilename = string.Empty;
            var databaseName = string.Empty;

            var credentialsNameRegexReplace = string.Empty;
            var databaseServerRegexReplace = string.Empty;
            var databaseNameRegexReplace = string.Empty;
            var tenantNameRegexReplace = string.Empty;
            var userNameRegexReplace = string.Empty;
            var userEmailRegexReplace = string.Empty;

            var profileDAL = new talrarelConnectionProfileDAL();
            var profile = profileDAL.GetDefaultProfile();

            if (profile != null)
            {
                // Each part keeps only ASCII letters and digits, and null or empty becomes "". For
                // example, "srv-01.local" becomes "srv01local".
                credentialsNameRegexReplace = string.IsNullOrEmpty(profile.CredentialName) ? "" : Regex.Replace(profile.CredentialName, "[^A-Za-z0-9]+", "");
                databaseServerRegexReplace = string.IsNullOrEmpty(profile.DatabaseServer) ? "" : Regex.Replace(profile.DatabaseServer, "[^A-Za-z0-9]+", "");
                databaseNameRegexReplace = string.IsNullOrEmpty(profile.DatabaseName) ? "" : Regex.Replace(profile.DatabaseName, "[^A-Za-z0-9]+", "");

                tenantNameRegexReplace = string.IsNullOrEmpty(talrarelSession.TenantName) ? "" : Regex.Replace(talrarelSession.TenantName, "[^A-Za-z0-9]+", "");
                userNameRegexReplace = string.IsNullOrEmpty(talrarelSession.UserName) ? "" : Regex.Replace(talrarelSession.UserName, "[^A-Za-z0-9]+", "");
                userEmailRegexReplace = string.IsNullOrEmpty(talrarelSession.UserEmail) ? "" : Regex.Replace(talrarelSession.UserEmail, "[^A-Za-z0-9]+", "");

                // When CreateDatabaseByProfile is true the user suffix is dropped, so all users of
                // a profile share one identifier. Example for the last branch with server
                // "srv-01.local", database "Prod_DB", user "user.one" and the flag false:
                // "AppDB_srv01local_ProdDB_userone", lowered below to
                // "appdb_srv01local_proddb_userone".
                if (profile.IsCaldanexOne)
                {
                    // This branch uses the session tenant and email in place of server and user
                    // name.
                    databaseName = talrarelConfigurations.CreateDatabaseByProfile == true ? "" : "_" + userEmailRegexReplace;
                    sqliteFilename = "AppDB_" + tenantNameRegexReplace + "_" + databaseNameRegexReplace + databaseName;
                }
                else if (profile.IsAdvancedSecurity)
                {
                    databaseName = talrarelConfigurations.CreateDatabaseByProfile == true ? "" : "_" + userNameRegexReplace;

                    // A non-empty credential name plus the user suffix forms the whole identifier,
                    // so "Cred-A" with user "user.one" gives "AppDB_CredA_userone". Without a
                    // credential name, server and database name are used, or only the suffix when
                    // the database name is empty.
                    if(string.IsNullOrEmpty(credentialsNameRegexReplace))
                    {
                        if(!string.IsNullOrEmpty(databaseNameRegexReplace))
                        {
                            sqliteFilename = "AppDB_" + databaseServerRegexReplace + "_" + databaseNameRegexReplace + databaseName;
                        }
                        else
                        {
                            sqliteFilename = "AppDB_" + databaseName;
                        }
                    }
                    else
                    {
                        sqliteFilename = "AppDB_" + credentialsNameRegexReplace + databaseName;
                    }
                }
                else
                {
                    databaseName = talrarelConfigurations.CreateDatabaseByProfile == true ? "" : "_" + userNameRegexReplace;
                    sqliteFilename = "AppDB_" + databaseServerRegexReplace + "_" + databaseNameRegexReplace + databaseName;
                }
            }

            // Also reached when profile is null, because sqliteFilename then stays empty.
            // Returning here means profile.ID below is never read on a null profile.
            if (string.IsNullOrWhiteSpace(sqliteFilename))
                return null;

            // Lowercasing makes the identifier lookup independent of the casing in profile and
            // session values.
            sqliteFilename = sqliteFilename.ToLower();

            var userDBInfoDAL = new talrarelUserDBInfoDAL();
            // The identifier is only a lookup key. The file on disk gets a random name, so profile
            // and user values never appear in file names.
            var userDBInfo = userDBInfoDAL.GetUserDBInfoByIdentifier(sqliteFilename);
            
            string cypherKey;
            string dbName;

            if (userDBInfo == null)
            {
                // A new key is derived by passing a fresh GUID to Util.GetCypherKey. It is stored
                // with the record so later openings reuse it.
                cypherKey = Util.GetCypherKey(Guid.NewGuid().ToString("N"));

                // Draws 32-hex-digit GUID names until one is not yet recorded, so two identifiers
                // never share a file.
                do
                {
                    dbName = Guid.NewGuid().ToString("N") + talrarelConfigurations.sDatabaseExtension;
                    dbName = dbName.ToLower();

                } while (userDBInfoDAL.GetUserDBInfoByName(dbName) != null);

                userDBInfo = new UserDBInfo();
                userDBInfo.ConnectionProfileID = profile.ID;
                userDBInfo.DatabaseIdentifier = sqliteFilename;
                userDBInfo.DatabaseName = dbName;
                userDBInfo.CipherKey = cypherKey;
                // The record is saved before the file exists; SQLiteOpenFlags.Create creates the
                // file when the connection opens.
                userDBInfoDAL.Save(userDBInfo);
            }
            else
            {
                // An existing identifier is re-pointed to the current profile's ID, so the record
                // follows the profile that last opened it.
                if (userDBInfo.ConnectionProfileID != profile.ID)
                {
                    userDBInfo.ConnectionProfileID = profile.ID;
                    userDBInfoDAL.Save(userDBInfo);
                }

                cypherKey = userDBInfo.CipherKey;
                dbName = userDBInfo.DatabaseName;
            }

            // Side effect: this refreshes the shared AppFileDir that the database path is built
            // from.
            talrarelConfigurations.AppFileDir = DependencyService.Get<IFileSystem>().GetApplicationFileDirectory();

            // FullMutex opens the connection in serialized mode. The date flag chooses whether
            // DateTime values are stored as ticks, and the last argument is the key stored for
            // this file.
            return new SQLiteConnection(new SQLiteConnectionString(Path.Combine(talrarelConfigurations.AppFileDir, dbName), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, talrarelConfigurations.IsDateTimeStoredAsTicks, cypherKey));
        }

        /// <summary>
        /// The next DAL constructed runs GetConnection again and so picks up any change of default
        /// profile or session user. Until then, calls on existing instances find Database null.
        /// </summary>
        public static void ResetConnection()
        {
            if (Database != null)
            {
                Database.Close();
                Database.Dispose();
                Database = null;
            }

            talrarelBaseDAL.IsDBInitialized = false;
        }

        #endregion

        #region Core Methods

        /// <summary>
        /// Stamps IsModified and a UTC ModifiedOn, then updates when ID is non-zero and inserts
        /// otherwise. It returns the object's ID as it stands after the call. Passing isModified
        /// false clears the flag that GetIndexData filters on.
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
        /// Flags every object as modified and then runs a single InsertAll, by default in one
        /// transaction. Unlike Save, it leaves ModifiedOn unset. It returns sqlite-net's count of
        /// inserted rows, widened to long.
        /// </summary>
        public virtual long InsertAll(IEnumerable<talrarelBaseModel> objects, bool runInTransaction = true)
        {
            try
            {
                lock (Locker)
                {
                    var objs = new List<talrarelBaseModel>();
                    foreach (talrarelBaseModel obj in objects)
                    {
                        obj.IsModified = true;
                        objs.Add(obj);
                    }

                    return Database.InsertAll(objs, runInTransaction);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving all data", ex);
            }
        }
        /// <summary>
        /// Works like InsertAll but updates, and returns the count of updated rows.
        /// </summary>
        public virtual long UpdateAll(IEnumerable<talrarelBaseModel> objects, bool runInTransaction = true)
        {
            try
            {
                lock (Locker)
                {
                    var objs = new List<talrarelBaseModel>();
                    foreach (talrarelBaseModel obj in objects)
                    {
                        obj.IsModified = true;
                        objs.Add(obj);
                    }

                    return Database.UpdateAll(objs, runInTransaction);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error updating all data", ex);
            }
        }

        public virtual T Load<T>(long ID) where T : talrarelBaseModel, new()
        {
            try
            {
                lock (Locker)
                {
                    // sqlite-net's Get throws when no row has this primary key, and that reaches
                    // the caller as the wrapped "Error loading data" exception.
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
                    // With the assistant on, the first AIIndex row whose type name matches without
                    // case and whose hMy equals ID is removed before the row itself.
                    if (talrarelConfigurations.UseAssistant)
                    {
                        var aiIndex = Table<AIIndex>().Where(x => x.ObjectType.ToLower() == typeof(T).Name.ToLower() && x.hMy == ID).FirstOrDefault();
                        if (aiIndex != null)
                            Database.Delete(aiIndex);
                    }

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
                    if (talrarelConfigurations.UseAssistant)
                    {
                        // Matches on the runtime type's name, so a subclass instance is matched
                        // under its own name rather than under T's.
                        var aiIndex = Table<AIIndex>().Where(x => x.ObjectType.ToLower() == item.GetType().Name.ToLower() && x.hMy == item.hMy).FirstOrDefault();
                        if (aiIndex != null)
                            Database.Delete(aiIndex);
                    }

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
                    if (talrarelConfigurations.UseAssistant)
                    {
                        // Every AIIndex row for this type name is removed before the table is
                        // emptied.
                        var aiIndex = Table<AIIndex>().Where(x => x.ObjectType.ToLower() == typeof(T).Name.ToLower()).ToList();
                        if (aiIndex != null && aiIndex.Count > 0)
                        {
                            foreach (var item in aiIndex)
                            {
                                Database.Delete(item);
                            }
                        }
                    }

                    return Database.DeleteAll<T>();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error deleting all data", ex);
            }
        }

        /// <summary>
        /// Every row of T is materialised as ILookup while the lock is held.
        /// </summary>
        public virtual List<ILookup> GetLookup<T>()
            where T : talrarelBaseModel, ILookup, new()
        {
            try
            {
                lock (Locker)
                {
                    var temp = new List<ILookup>();

                    foreach (T item in Table<T>())
                    {
                        temp.Add(item);
                    }

                    return temp;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in getting lookup data", ex);
            }
        }

        /// <summary>
        /// Returns only rows still flagged IsModified: rows written by Save with the default flag,
        /// InsertAll or UpdateAll, and not saved since with isModified false.
        /// </summary>
        public virtual List<ICaldanexAI> GetIndexData<T>()
                            where T : talrarelBaseModel, ICaldanexAI, new()
        {
            try
            {
                lock (Locker)
                {
                    var temp = new List<ICaldanexAI>();

                    foreach (T item in Table<T>().Where(x => x.IsModified == true))
                    {
                        temp.Add(item);
                    }

                    return temp;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in getting index data", ex);
            }
        }

        #endregion

        #region Protected/Internal

        /// <summary>
        /// The lock covers only reading the property; the returned mappings are used after it is
        /// released.
        /// </summary>
        protected IEnumerable<TableMapping> TableMappings
        {
            get
            {
                lock (Locker)
                {
                    return Database.TableMappings;
                }
            }
        }

        /// <summary>
        /// Returns 0 and does nothing when there is no connection. Otherwise it returns
        /// sqlite-net's CreateTableResult cast to int.
        /// </summary>
        protected int CreateTable<T>(CreateFlags createFlags = CreateFlags.None)
            where T : talrarelBaseModel
        {
            try
            {
                if (Database != null)
                {
                    lock (Locker)
                    {
                        return (int)Database.CreateTable<T>(createFlags);
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Error creating table", ex);
            }
        }

        /// <summary>
        /// Looks for a table named exactly like T's class name, with the name bound as a parameter.
        /// Returns false when there is no connection.
        /// </summary>
        public bool TableExists<T>()
        {
            try
            {
                bool tableExists = false;
                if (Database != null)
                {
                    lock (Locker)
                    {
                        var sqlCmd = "SELECT name FROM sqlite_master WHERE type='table' AND name=?";
                        tableExists = (Database.CreateCommand(sqlCmd, typeof(T).Name).ExecuteScalar<string>() != null);
                    }
                }
                return tableExists;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in table exists", ex);
            }
        }

        /// <summary>
        /// The lock covers only building the TableQuery. sqlite-net runs the query later, when it
        /// is enumerated or when FirstOrDefault or ToList is called. Delete, DeleteAll, GetLookup
        /// and GetIndexData therefore run their queries while already holding Locker.
        /// </summary>
        protected TableQuery<T> Table<T>() where T : talrarelBaseModel, new()
        {
            try
            {
                lock (Locker)
                {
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
                    return Database.Query(map, query, args);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in query", ex);
            }
        }

        /// <summary>
        /// Each value in args binds to a ? placeholder in query, in order.
        /// </summary>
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
                    return Database.Execute(query, args);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing query", ex);
            }
        }

        protected T ExecuteScalar<T>(string query, params object[] args)
          where T : talrarelBaseModel
        {
            try
            {
                lock (Locker)
                {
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
                    return Database.CreateCommand(cmdText, args);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error creating command", ex);
            }
        }

        /// <summary>
        /// Returns false without starting anything when a transaction is already open. The caller
        /// can therefore tell whether it owns the transaction and should be the one to commit or
        /// roll back.
        /// </summary>
        protected bool BeginTransaction()
        {
            try
            {
                lock (Locker)
                {
                    if (Database.IsInTransaction) return false;

                    Database.BeginTransaction();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error beginning transaction", ex);
            }
        }

        /// <summary>
        /// Does nothing when no transaction is open; Rollback below follows the same rule.
        /// </summary>
        protected void Commit()
        {
            try
            {
                lock (Locker)
                {
                    if (Database.IsInTransaction)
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
                    if (Database.IsInTransaction)
                        Database.Rollback();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error rolling back transaction", ex);
            }
        }

        protected bool IsInTransaction
        {
            get
            {
                lock (Locker)
                {
                    return Database.IsInTransaction;
                }
            }
        }


        #endregion

    }
}
