/*
 * Stores the company profiles returned by a remote lookup for a company code and reads them back.
 * SyncCompanyProfile builds the request address from the debug flag and the optional key settings,
 * fetches the list and drops duplicate entries. It then replaces the whole CompanyProfile table
 * with the result, each row stamped with the requested code. GetCompanyCode and GetCompanyProfiles
 * read what the last successful sync left.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelCompanyProfileDAL : talrarelSystemDAL
    {
        public talrarelCompanyProfileDAL()
        {
        }

        protected override void CreateTables()
        {
            CreateTable<CompanyProfile>();
        }

        /// <summary>
        /// Clears every CompanyProfile row through the base DeleteAll, which also removes matching
        /// AIIndex rows when the assistant is on.
        /// </summary>
        public void DeleteAll()
        {
            base.DeleteAll<CompanyProfile>();
        }

        public string GetCompanyCode()
        {
            // Reads only the first row, since a sync stamps every row with the same code. Returns
            // null when the table is empty.
            var companyProfile = Table<CompanyProfile>().FirstOrDefault();
            return companyProfile?.CompanyCode;
        }

        public List<CompanyProfile> GetCompanyProfiles()
        {
            var companyProfiles = new List<CompanyProfile>();

            foreach(CompanyProfile companyProfile in Table<CompanyProfile>())
            {
                companyProfiles.Add(companyProfile);
            }

            return companyProfiles;
        }

        public async Task<bool> SyncCompanyProfile(string CompanyCode)
        {
            try
            {
                string api;

                // Debug mode picks one of two fixed hosts. The key name and value are appended as
                // an extra query parameter only when both settings are non-blank, and CompanyCode
                // is concatenated into the query as given.
                if (talrarelConfigurations.IsDebugModeON)
                {
                    if (!string.IsNullOrWhiteSpace(talrarelConfigurations.CafeAPIKeyName) && !string.IsNullOrWhiteSpace(talrarelConfigurations.CafeAPIKeyValue))
                    {
                        api = "https://api.qa-leasing.example/leasingkiosk/api/property/GetCompanyProfile?norewrite=1&companyCode=" + CompanyCode + "&" + talrarelConfigurations.CafeAPIKeyName + "=" + talrarelConfigurations.CafeAPIKeyValue;
                    }
                    else
                    {
                        api = "https://api.qa-leasing.example/leasingkiosk/api/property/GetCompanyProfile?norewrite=1&companyCode=" + CompanyCode;
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(talrarelConfigurations.CafeAPIKeyName) && !string.IsNullOrWhiteSpace(talrarelConfigurations.CafeAPIKeyValue))
                    {
                        api = "https://api.leasing.example/leasingkiosk/api/property/GetCompanyProfile?norewrite=1&companyCode=" + CompanyCode + "&" + talrarelConfigurations.CafeAPIKeyName + "=" + talrarelConfigurations.CafeAPIKeyValue;
                    }
                    else
                    {
                        api = "https://api.leasing.example/leasingkiosk/api/property/GetCompanyProfile?norewrite=1&companyCode=" + CompanyCode;
                    }
                }

                var ws = new talrarelCafeWebAPIService<CompanyProfile>();
                // The as cast yields null for any other response type. That returns false below
                // and leaves the stored rows untouched.
                var result =  await ws.SendWebRequestAsync(api) as List<CompanyProfile>;

                if (result != null)
                {
                    // Keeps the first entry of each group that is equal on these six fields, so
                    // two entries that differ only in other fields collapse to the first.
                    result = result.GroupBy(x => new { x.Description, x.VoyPlusURL, x.VoyURL, x.CredentialName, x.DBName, x.HasAdvancedSecurity }).Select(grp => grp.First()).ToList();

                    // The table is cleared only once a list has arrived; an empty list still
                    // clears it and returns true.
                    DeleteAll();

                    foreach (var data in result)
                    {
                        // Each row gets the requested code, which GetCompanyCode later reads back.
                        data.CompanyCode = CompanyCode;
                        Save(data);
                    }
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any error, including one from the request, is logged and reported as false.
                talrarelDatabaseLogging.LogMessage($"{ex.Message}. Source: SyncCompanyProfileAsync.", talrarelDatabaseLogging.talrarelLogType.ERROR);
                return false;
            }
        }
    }
}
