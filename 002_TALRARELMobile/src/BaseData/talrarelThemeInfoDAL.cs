/*
 * Pulls theme colour entries from the "GetTheme" web call, writes them into the local ThemeInfo
 * table and reads them back per property. SyncThemeInfo gets the last sync date from
 * talrarelSyncMasterDAL under a key built from the service's method name and the property id. It
 * sends that date with the app name, platform and property. It matches each returned row to a
 * local row, saves it, and then stores the newest returned LastModifiedDate as the next sync date.
 * GetThemeInfo reads only what an earlier sync saved.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelThemeInfoDAL : talrarelBaseDAL
    {
        protected override void CreateTables()
        {
            CreateTable<ThemeInfo>();
        }

        /// <summary>
        /// The property id is part of the sync key, so each property keeps its own last sync date.
        /// Any exception is caught and only logged, so a caller cannot tell a failed sync from one
        /// that returned nothing.
        /// </summary>
        public async Task SyncThemeInfo(long PropertyhMy = 0)
        {
            try { 
                talrarelSyncMasterDAL mySyncMasterDAL = new talrarelSyncMasterDAL();

                talrarelWebAPIService<List<Dictionary<string, string>>> oWS = new talrarelWebAPIService<List<Dictionary<string, string>>>("GetTheme");
                DateTime LastThemeSync = mySyncMasterDAL.GetLastSyncDate(oWS.MethodName + "_" + PropertyhMy.ToString());
                var dictItems = new Dictionary<string, string>();
                dictItems.Add("AppName", talrarelConfigurations.AppName.Trim());
                dictItems.Add("Platform", Xamarin.Forms.Device.RuntimePlatform);
                dictItems.Add("Property", PropertyhMy.ToString());
                dictItems.Add("LastSyncDate", LastThemeSync.ToString());

                var themeResponse = await oWS.SendWebRequestAsync(dictItems);
                if (themeResponse.IsSuccess)
                {
                    List<Dictionary<string, string>> Themes = themeResponse.Response;
                    // Local rows are loaded once, before the loop, so rows created in this loop
                    // are not in this list when later entries are matched.
                    var dbThemes = Table<ThemeInfo>().ToList();
                    // An empty response leaves the stored sync date as it was, so the next call
                    // sends the same date again.
                    if (Themes.Count > 0)
                    {
                        // Resets the date to a fixed floor so that the stored value is the largest
                        // LastModifiedDate among the returned rows. For rows timed A < B, it
                        // becomes B, whatever date was sent.
                        LastThemeSync = new DateTime(2001, 1, 1);
                        foreach (var itemThemeInfo in Themes)
                        {
                            // Matches by PropertyhMy and by ElementProperty compared in lower
                            // case. A missing dictionary key throws, and the outer catch swallows
                            // it. Rows saved before that row stay saved, but the sync date is not
                            // updated.
                            var dbTheme = dbThemes.Where(o => o.hMy == Convert.ToInt64(itemThemeInfo["PropertyhMy"]) && o.ColorName.ToLower() == itemThemeInfo["ElementProperty"].ToLower()).FirstOrDefault();
                            if (dbTheme == null) { dbTheme = new ThemeInfo(); }

                            dbTheme.hMy = Convert.ToInt64(itemThemeInfo["PropertyhMy"]);
                            dbTheme.ColorName = itemThemeInfo["ElementProperty"];
                            dbTheme.ColorValue = itemThemeInfo["ElementValue"];
                            dbTheme.ModifiedOn = Convert.ToDateTime(itemThemeInfo["LastModifiedDate"]);
                            dbTheme.ServerTimeStamp = Convert.ToDateTime(itemThemeInfo["LastModifiedDate"]);

                            if (LastThemeSync < Convert.ToDateTime(itemThemeInfo["LastModifiedDate"]))
                            {
                                LastThemeSync = Convert.ToDateTime(itemThemeInfo["LastModifiedDate"]);
                            }
                            Save(dbTheme, true);
                        }
                        // Written only after every row was saved, so a failure partway through
                        // makes the next sync ask again from the old date.
                        mySyncMasterDAL.SetLastSyncDate(oWS.MethodName + "_" + PropertyhMy.ToString(), LastThemeSync);
                    }
                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR, 0);
            }
        }

        /// <summary>
        /// Exact match on hMy, so the default 0 returns only rows stored with hMy 0.
        /// </summary>
        public List<ThemeInfo> GetThemeInfo(long PropertyhMy = 0)
        {
            return Table<ThemeInfo>().Where(o => o.hMy == PropertyhMy).ToList();
        }
    }
}
