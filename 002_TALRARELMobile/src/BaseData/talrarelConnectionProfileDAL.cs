/*
 * Stores and queries connection profiles and tenant records in the local system database. It
 * builds on talrarelSystemDAL, whose constructor opens the shared connection and then calls
 * CreateTables, so both tables exist before any query here runs. Lookups filter Table<T>() with
 * LINQ and return the first match, or null when nothing matches. SetDefaultProfile is the one
 * method here that writes the default flag, and it also publishes the chosen row as
 * talrarelSession.CurrentProfile. CleanSettings calls SetDefaultProfile to promote a row when no
 * default exists.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelConnectionProfileDAL : talrarelSystemDAL
    {
        #region Public Implementations

        public talrarelConnectionProfileDAL()
        {
        }

        //This will be called in the talrarelSystemDAL constructor to initialize empty tables in the DB...
        protected override void CreateTables()
        {
            // AllImplicit lets sqlite-net infer the primary key, auto-increment and indexes from
            // property names instead of attributes.
            CreateTable<ConnectionProfile>(CreateFlags.AllImplicit);
            CreateTable<CaldanexOneTenant>(CreateFlags.AllImplicit);
        }

        public List<ConnectionProfile> GetAllProfiles()
        {
            return Table<ConnectionProfile>().ToList();
        }

        public ConnectionProfile GetProfileByID(long Id)
        {
            // Returns null when no stored profile has this ID.
            return Table<ConnectionProfile>().Where(CP => 
                CP.ID == Id
            ).FirstOrDefault();
        }

        public ConnectionProfile GetDefaultProfile()
        {
            // The query has no ordering, so if several rows are flagged default, which one comes
            // back is not fixed; it returns null when none is flagged.
            return Table<ConnectionProfile>().Where(CP => CP.IsDefault == true).FirstOrDefault();

        }

        public ConnectionProfile GetVoyagerProfile(CompanyProfile profile)
        {
            // Matches on the Voyager URL plus database name, server and credential, all
            // lower-cased on both sides, so "SRV1" and "srv1" count as the same server.
            var defaultProfile = Table<ConnectionProfile>().Where(CP =>
                CP.WebShare.ToLower() == profile.VoyURL.ToLower() &&
                CP.DatabaseName.ToLower() == profile.DBName.ToLower() &&
                CP.DatabaseServer.ToLower() == profile.DBServer.ToLower() &&
                CP.CredentialName.ToLower() == profile.CredentialName.ToLower()
        
            ).FirstOrDefault();

            return defaultProfile;

        }

        public ConnectionProfile GetVoyagerPlusProfile(CompanyProfile profile)
        {
            // Same four-way case-insensitive match as GetVoyagerProfile, but the web share is
            // compared against VoyPlusURL.
            var defaultProfile = Table<ConnectionProfile>().Where(CP =>
                CP.WebShare.ToLower() == profile.VoyPlusURL.ToLower() &&
                CP.DatabaseName.ToLower() == profile.DBName.ToLower() &&
                CP.DatabaseServer.ToLower() == profile.DBServer.ToLower() &&
                CP.CredentialName.ToLower() == profile.CredentialName.ToLower()

            ).FirstOrDefault();

            return defaultProfile;

        }

        public ConnectionProfile GetCaldanexOneProfile(string webShare, string databaseName, string alias, string loginType)
        {
            // Caldanex One profiles are identified by web share, database, alias and login type,
            // not by server and credential.
            var defaultProfile = Table<ConnectionProfile>().Where(CP =>
                CP.WebShare.ToLower() == webShare.ToLower() &&
                CP.DatabaseName.ToLower() == databaseName.ToLower() &&
                CP.Alias.ToLower() == alias.ToLower() &&
                CP.LoginType.ToLower() == loginType.ToLower()

            ).FirstOrDefault();

            return defaultProfile;

        }

        public List<ConnectionProfile> GetCaldanexOneProfilesWithoutTenantName()
        {

            // Null and empty TenantName both count as having no tenant name.
            return Table<ConnectionProfile>().Where(CP =>
                CP.IsCaldanexOne == true &&
                (CP.TenantName == null || CP.TenantName == "")

            ).ToList();

        }

        /// <summary>
        /// A null argument changes nothing and returns false. A profile whose ID matches no stored
        /// row, such as an unsaved one with ID 0, clears the flag on every row and also returns
        /// false. It returns true only when a stored row with a positive ID became the default.
        /// </summary>
        public bool SetDefaultProfile(ConnectionProfile profileSettings)
        {
            long lProfileId = 0;
            try
            {
                if (profileSettings != null)
                {
                    foreach (ConnectionProfile cp in Table<ConnectionProfile>())
                    {

                        // Every row is rewritten, not only the old and new defaults. Example: rows
                        // 1 (default), 2 and 3 with argument ID 3 end as false, false, true, and
                        // the method returns true.
                        cp.IsDefault = (cp.ID == profileSettings.ID);

                        // Save is called with isModified left true, so every row is stamped as
                        // modified even when its flag did not change.
                        Save(cp);

                        if (cp.IsDefault)
                        {
                            talrarelSession.CurrentProfile = cp;

                            lProfileId = cp.ID;
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so callers still see the failure. No
                // transaction wraps the loop, so rows saved before the exception keep their new
                // flags.
                talrarelDatabaseLogging.LogMessage(ex.Message + ": " + ex.StackTrace + ". Source: SetDefaultSite.", talrarelDatabaseLogging.talrarelLogType.ERROR);
                throw;
            }

            return (lProfileId > 0);
        }

        /// <summary>
        /// This only acts when no profile is flagged default: it promotes the first row the table
        /// yields. On an empty table, null reaches SetDefaultProfile, which does nothing, and the
        /// method still returns true. It returns false only when an exception escapes.
        /// </summary>
        public bool CleanSettings()
        {
            try
            {
                ConnectionProfile cp = GetDefaultProfile();
                if (GetAllProfiles().Count == 1 || cp == null)
                {
                    if (cp == null)
                        SetDefaultProfile(Table<ConnectionProfile>().FirstOrDefault());

                }
            
            }
            catch
            {
                return false;
            }

            return true;

        }

        public void DeleteAllProfiles()
        {
            // Removes connection profiles only. Tenant rows stay until DeleteCaldanexOneTenants is
            // called.
            DeleteAll<ConnectionProfile>();
        }

        public ConnectionProfile GetProfileByCompanyAndDB(string companyCode, string databaseName)
        {
            // Uses an exact, case-sensitive comparison, unlike the other profile lookups.
            return Table<ConnectionProfile>().Where(T =>
                T.CompanyCode == companyCode &&
                T.DatabaseName == databaseName
            ).FirstOrDefault();
        }

        #region Caldanex One Methods

        public List<CaldanexOneTenant> GetCaldanexOneTenantProfiles(string userEmail)
        {
            // Tenants are matched on email ignoring case; the result is an empty list when none
            // match.
            return Table<CaldanexOneTenant>().Where(T =>
                T.UserEmail.ToLower() == userEmail.ToLower()
            ).ToList();
        }

        public List<ILookup> GetCaldanexOneTenantLookup(string userEmail)
        {
            var lookup = new List<ILookup>();
            // Each tenant is added as an ILookup, which the assignment requires CaldanexOneTenant
            // to implement.
            foreach (CaldanexOneTenant p in Table<CaldanexOneTenant>().Where(T => T.UserEmail.ToLower() == userEmail.ToLower()))
            {
                lookup.Add(p);
            }

            return lookup;
        }

        public CaldanexOneTenant GetCaldanexOneTenantByTenantName(string tenantName)
        {
            // Matches the tenant name ignoring case and returns null when none matches.
            return Table<CaldanexOneTenant>().Where(T =>
                T.TenantName.ToLower() == tenantName.ToLower()
            ).FirstOrDefault();
        }

        public CaldanexOneTenant GetDefaultCaldanexOneTenant()
        {
            return Table<CaldanexOneTenant>().Where(T => T.IsDefault == true).FirstOrDefault();
        }

        public void DeleteCaldanexOneTenants()
        {
            DeleteAll<CaldanexOneTenant>();
        }

        #endregion

        #endregion Public Implementation
    }
}
