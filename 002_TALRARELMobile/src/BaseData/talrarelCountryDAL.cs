/*
 * Keeps a local Country table in step with the server's country lookup and answers queries on it.
 * SyncCountryAsync fetches rows as string dictionaries and upserts each one by code. Any failure
 * is logged rather than thrown. The GetCountry and GetCountries methods then read whatever the
 * sync has stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelCountryDAL : talrarelBaseDAL
    {
        protected override void CreateTables()
        {
            CreateTable<Country>();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. A read made right after calling it may
        /// still see the previous data, and exceptions never reach the caller.
        /// </summary>
        public async void SyncCountryAsync()
        {
            try
            {
            talrarelWebAPIService<IList<Dictionary<string, string>>> webAPI = new talrarelWebAPIService<IList<Dictionary<string, string>>>(talrarelEnums.talrarelWebMethods.GetCountryLookup);
            Dictionary<string, string> dataDictionary = new Dictionary<string, string>();

            talrarelWebResponse<IList<Dictionary<string, string>>> responseObj = await webAPI.SendWebRequestAsync(dataDictionary);
            if (responseObj.IsSuccess)
            {
                IList<Dictionary<string, string>> result = responseObj.Response;
                // The table is read into memory once, so matching each incoming element does not
                // query the database again.
                var countries = Table<Country>().ToList();
                foreach (var element in result)
                {
                    string code = element["Code"];

                    // Codes are compared ignoring case, so an incoming "us" updates a stored "US"
                    // instead of adding a new row.
                    Country existingCountry = countries.Where(o =>
                        o.Code.ToLower() == code.ToLower()
                    ).FirstOrDefault();

                    if (existingCountry == null)
                        existingCountry = new Country();

                    // A missing key throws KeyNotFoundException and non-numeric text throws
                    // FormatException. Either one stops the sync at the catch, and rows saved
                    // before it stay saved.
                    existingCountry.hMy = long.Parse(element["hMy"]);
                    existingCountry.Code = element["Code"];
                    existingCountry.Description = element["Description"];
                    existingCountry.AddrType = int.Parse(element["AddrType"]);

                    Save(existingCountry);
                }
            }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage($"{ex.Message}. Source: GetCountryLookup.", talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        public Country GetCountry(string code)
        {
            // Despite the parameter name, the trimmed text is compared exactly, with case, against
            // Description rather than Code.
            code = code.TrimEnd().TrimStart();
            return Table<Country>().Where(o => o.Description.Equals(code)).FirstOrDefault();
        }

        public Country GetCountry(long hMy)
        {
            // Finds a country by its hMy value; returns null when none has it.
            return Table<Country>().Where(o => o.hMy.Equals(hMy)).FirstOrDefault();
        }

        public List<string> GetCountries()
        {
            List<string> countriesList = new List<string>();
            // Returns descriptions only, in the order the table yields them.
            foreach (Country c in Table<Country>())
            {
                countriesList.Add(c.Description);
            }

            return countriesList;
        }
    }
}
