/*
 * Moves each database file found with the old extension into a new encrypted database and then
 * deletes the old file. The system database gets a fixed new name and the key from the system DAL.
 * Any other file gets a random name and key, which are saved in its user DB info record. CopyData
 * copies each model table found in the old file into the new one. Both connections are closed
 * before the old file is removed. Any exception ends the loop and is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Utils
{
    public static class talrarelDatabaseUtils
    {
        static string SQLCipherKeyOld = string.Empty;
        static readonly string sDatabaseExtensionOld = ".db";

        /// <summary>
        /// As async void it cannot be awaited, so callers continue at its first await. Exceptions
        /// after that point still reach the catch below.
        /// </summary>
        internal static async void MigrateDB()
        {
            try
            {
                talrarelConfigurations.AppFileDir = DependencyService.Get<IFileSystem>().GetApplicationFileDirectory();

                IEnumerable<string> allDatabaseNames = DependencyService.Get<IFileSystem>().GetFileNames(talrarelConfigurations.AppFileDir , sDatabaseExtensionOld);

                if (allDatabaseNames != null && allDatabaseNames.Count() > 0)
                {
                    foreach (var sOldDatabaseName in allDatabaseNames)
                    {
                        // Keeps only the file name, so a path such as ".../system.db" becomes
                        // "system.db".
                        string sDatabaseNameOld = sOldDatabaseName.Substring(sOldDatabaseName.LastIndexOf("/") + 1);

                        string sDatabaseName = string.Empty;
                        string sCipherKey = string.Empty;

                        // Matched case-insensitively, so "System.DB" also counts as the system
                        // database.
                        if (sDatabaseNameOld.ToLower() == ("system" + sDatabaseExtensionOld).ToLower())
                        {
                            sDatabaseName = ("systemdb" + talrarelConfigurations.sDatabaseExtension).ToLower();
                            sCipherKey = await talrarelSystemDAL.GetDBPassword();
                        }
                        else
                        {
                            talrarelUserDBInfoDAL oUserDBInfoDAL = new talrarelUserDBInfoDAL();
                            // Drops the extension and lowercases the name, so "Abc.DB" becomes
                            // "abc". The lookup then searches for "abc.db".
                            string sUserDBName = sDatabaseNameOld.Substring(0, sDatabaseNameOld.LastIndexOf(".")).ToLower();

                            UserDBInfo oUserDBInfo = oUserDBInfoDAL.GetUserDBInfoByName(sUserDBName + sDatabaseExtensionOld);

                            sCipherKey = Util.GetCypherKey(Guid.NewGuid().ToString("N"));

                            // Draws new random names until none is already recorded in user DB
                            // info, which keeps each new file name unique.
                            do
                            {
                                sDatabaseName = (Guid.NewGuid().ToString("N") + talrarelConfigurations.sDatabaseExtension).ToLower();
                            } while (oUserDBInfoDAL.GetUserDBInfoByName(sDatabaseName) != null);

                            //New User. Inserting to DB
                            if (oUserDBInfo == null)
                            {
                                // With no existing record, a blank one is created and only the
                                // name and key are set on it.
                                oUserDBInfo = new UserDBInfo()
                                {
                                };
                            }

                            oUserDBInfo.DatabaseName = sDatabaseName;
                            oUserDBInfo.CipherKey = sCipherKey;

                            oUserDBInfoDAL.Save(oUserDBInfo, true);
                        }
                        SQLiteConnection OldDB = new SQLiteConnection(new SQLiteConnectionString(
                                System.IO.Path.Combine(talrarelConfigurations.AppFileDir, sDatabaseNameOld), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, talrarelConfigurations.IsDateTimeStoredAsTicks));

                        SQLiteConnection NewDB = new SQLiteConnection(new SQLiteConnectionString(
                                System.IO.Path.Combine(talrarelConfigurations.AppFileDir, sDatabaseName), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, talrarelConfigurations.IsDateTimeStoredAsTicks, sCipherKey));

                        CopyData(OldDB, NewDB);
                        OldDB.Close();
                        NewDB.Close();
                        // Reached only if the copy did not throw. An exception skips this delete
                        // and the remaining files.
                        DependencyService.Get<IFileSystem>().DeleteFile(sOldDatabaseName);
                    }

                    // Runs once, after all files have been processed.
                    talrarelSystemDAL.ResetConnection();
                    talrarelUserSettingsDAL oUserSettingsDAL = new talrarelUserSettingsDAL();
                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: Database Encryption Migrate error.", talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        private static void CopyData(SQLiteConnection oDatabaseOld, SQLiteConnection oDatabaseNew)
        {
            // The model types are found through Util.GetAllClassesInAssembly with
            // talrarelBaseModel.
            IEnumerable<TypeInfo> allModels = Util.GetAllClassesInAssembly(typeof(talrarelBaseModel));

            if (allModels != null && allModels.Count() > 0)
            {
                foreach (TypeInfo item in allModels)
                {
                    // An instance is built only to get its runtime type. This needs a
                    // parameterless constructor, and Type.GetType with true throws if the type
                    // cannot be resolved.
                    object oModelObject = Activator.CreateInstance(Type.GetType(item.AssemblyQualifiedName, true));

                    //Checking old table isExists or not
                    string sTableSql = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = ?";
                    // Each table is assumed to be named after its class. The query returns null
                    // when the old database has no such table, and that model is then skipped.
                    var exists = oDatabaseOld.CreateCommand(sTableSql, oModelObject.GetType().Name).ExecuteScalar<string>();

                    if (exists != null)
                    {
                        // AllImplicit lets sqlite-net infer the primary key, indexes and
                        // auto-increment from property conventions.
                        oDatabaseNew.CreateTable(oModelObject.GetType(), CreateFlags.AllImplicit);
                        string sQuery = "SELECT * FROM " + oModelObject.GetType().Name;

                        TableMapping oTableMapping = oDatabaseOld.GetMapping(oModelObject.GetType(), CreateFlags.None);

                        List<object> otblResult = oDatabaseOld.Query(oTableMapping, sQuery);
                        // sqlite-net's InsertAll wraps the rows in one transaction by default.
                        oDatabaseNew.InsertAll(otblResult);
                    }
                }
            }
        }
    }
}
