/*
 * Mirrors the server's state lookup into the local State table and lists state codes for a
 * country. The sync upserts each state keyed on its code together with its country id. GetStates
 * first resolves the country through talrarelCountryDAL, so it depends on countries having been
 * synced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelStateDAL : talrarelBaseDAL
    {
        /// <summary>
        /// Declared async void, so callers cannot await it; every exception is caught and logged
        /// here.
        /// </summary>
        public async void SyncStatesAsync()
        {
            try
            {
            talrarelWebAPIService<IList<Dictionary<string, string>>> webAPI = new talrarelWebAPIService<IList<Dictionary<string, string>>>(talrarelEnums.talrarelWebMethods.GetStateLookup);
            Dictionary<string, string> dataDictionary = new Dictionary<string, string>();

            talrarelWebResponse<IList<Dictionary<string, string>>> responseObj = await webAPI.SendWebRequestAsync(dataDictionary);
            if (responseObj.IsSuccess)
            {
                IList<Dictionary<string, string>> result = responseObj.Response;
                var states = Table<State>().ToList();
                foreach (var element in result)
                {
                    string code = element["Code"];
                    // A non-numeric CountryId throws FormatException, which ends the sync at the
                    // catch. States saved before that point stay saved.
                    long countryId = long.Parse(element["CountryId"]);

                    // A state is identified by code and country together. Code "WA" arriving with
                    // CountryId 1 and with CountryId 2 keeps two separate rows.
                    State existingState = states.Where(o =>
                        o.Code.ToLower() == code.ToLower() &&
                        o.CountryhMy == countryId
                    ).FirstOrDefault();

                    if (existingState == null)
                        existingState = new State();

                    existingState.Code = element["Code"];
                    existingState.CountryhMy = long.Parse(element["CountryId"]);

                    Save(existingState);
                }
            }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage($"{ex.Message}. Source: GetStateLookup.", talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        protected override void CreateTables()
        {
            CreateTable<State>();
        }

        public List<string> GetStates(string countryCode)
        {
            talrarelCountryDAL countryDAL = new talrarelCountryDAL();
            // The argument goes to GetCountry(string), which matches on Description. If no country
            // matches, country is null and reading country.hMy below throws
            // NullReferenceException.
            Country country = countryDAL.GetCountry(countryCode);
            List<string> stateList = new List<string>();
            // Only the codes of states under the resolved country's hMy are collected.
            foreach (State s in Table<State>().Where(o => o.CountryhMy.Equals(country.hMy)))
            {
                stateList.Add(s.Code);
            }

            return stateList;
        }
    }
}
