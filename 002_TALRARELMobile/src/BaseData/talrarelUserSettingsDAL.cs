/*
 * Stores name/value settings as UserSettings rows, each scoped by a lowercased database path. The
 * Global methods always scope to the path of the Database seen by this class. The User methods use
 * talrarelBaseDAL.Database's path when the login is valid and that database has a path, and
 * otherwise fall back to the global path. Setters trim and lowercase both name and value. They
 * first look up an existing row in the same scope, so that row object is changed and saved instead
 * of a new one being built.
 */
using System.Linq;
using System.Collections.Generic;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{


    public class talrarelUserSettingsDAL : talrarelSystemDAL
    {
        #region Database Creation
        protected override void CreateTables()
        {
            CreateTable<UserSettings>();
        }
        #endregion


        #region UserSettings
        public UserSettings GetGlobalSetting(string settingName)
        {
            // The query compares SettingName exactly, so the lookup finds a row only because
            // setters always store lowercase, trimmed names. A null name throws here.
            string sSettingName = settingName.ToLower().Trim();
            return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == Database.DatabasePath.ToLower() && o.SettingName == sSettingName).FirstOrDefault();
        }

        public UserSettings GetUserSetting(string settingName)
        {
            string sSettingName = settingName.ToLower().Trim();
            // This is the same three-part scope test used by every User method. Keeping them
            // identical makes a getter and its setter address the same path.
            if (talrarelSession.IsLoginValid && talrarelBaseDAL.Database != null && !string.IsNullOrWhiteSpace(talrarelBaseDAL.Database.DatabasePath))
            {
                return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == talrarelBaseDAL.Database.DatabasePath.ToLower() && o.SettingName == sSettingName).FirstOrDefault();
            }
            else
            {
                return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == Database.DatabasePath.ToLower() && o.SettingName == sSettingName).FirstOrDefault();
            }
        }

        public List<UserSettings> GetUserSettings()
        {
            if (talrarelSession.IsLoginValid && talrarelBaseDAL.Database != null && !string.IsNullOrWhiteSpace(talrarelBaseDAL.Database.DatabasePath))
            {
                return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == talrarelBaseDAL.Database.DatabasePath.ToLower()).ToList();
            }
            else
            {
                return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == Database.DatabasePath.ToLower()).ToList();
            }
        }

        public UserSettings GetGlobalSetting(UserSettingType name)
        {
            // The enum overloads use the member name in lower case. A string overload given the
            // same name in any case therefore reaches the same row.
            string sSettingName = name.ToString().ToLower();
            return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == Database.DatabasePath.ToLower() && o.SettingName == sSettingName).FirstOrDefault();
        }

        public UserSettings GetUserSetting(UserSettingType name)
        {
            string sSettingName = name.ToString().ToLower();
            if (talrarelSession.IsLoginValid && talrarelBaseDAL.Database != null && !string.IsNullOrWhiteSpace(talrarelBaseDAL.Database.DatabasePath))
            {
                return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == talrarelBaseDAL.Database.DatabasePath.ToLower() && o.SettingName == sSettingName).FirstOrDefault();
            }
            else
            {
                return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == Database.DatabasePath.ToLower() && o.SettingName == sSettingName).FirstOrDefault();
            }
        }

        /// <summary>
        /// Sets the global setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public long SetGlobalSetting(string name, string value)
        {
            long SettingID = 0;
            name = name.Trim().ToLower();
            // Values are lowercased as well, so "Dark" is stored and returned as "dark". A null
            // value throws.
            value = value.Trim().ToLower();
            // A name that is blank after trimming saves nothing, and the method returns 0.
            if (!string.IsNullOrWhiteSpace(name))
            {
                UserSettings setting = GetGlobalSetting(name);
                if (setting == null)
                {
                    setting = new UserSettings();

                }
                setting.DatabaseName = Database.DatabasePath.ToLower();
                setting.SettingName = name;
                setting.SettingValue = value;
                // save the setting to the system database.
                SettingID = Save(setting);
            }
            // 0 means nothing was saved. Otherwise this is whatever Save returned.
            return SettingID;
        }


        public long SetUserSetting(string name, string value)
        {
            long SettingID = 0;
            name = name.Trim().ToLower();
            value = value.Trim().ToLower();
            if (!string.IsNullOrWhiteSpace(name))
            {
                // GetUserSetting picks its scope by the same test as the block below, so an
                // existing row is found under the path it will be saved with.
                UserSettings setting = GetUserSetting(name);
                if (setting == null)
                {
                    setting = new UserSettings();

                }
                if (talrarelSession.IsLoginValid && talrarelBaseDAL.Database != null && !string.IsNullOrWhiteSpace(talrarelBaseDAL.Database.DatabasePath))
                {
                    setting.DatabaseName = talrarelBaseDAL.Database.DatabasePath.ToLower();
                }
                else
                {
                    setting.DatabaseName = Database.DatabasePath.ToLower();
                }

                setting.SettingName = name;
                setting.SettingValue = value;

                SettingID = Save(setting);
            }
            return SettingID;

        }

        /// <summary>
        /// Sets the global setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public long SetGlobalSetting(UserSettingType name, string value)
        {
            // Unlike the string overload, this has no blank-name check and always saves.
            UserSettings setting = GetGlobalSetting(name);

            if (setting == null)
            {
                setting = new UserSettings();
            }

            setting.DatabaseName = Database.DatabasePath.ToLower();
            setting.SettingName = name.ToString().ToLower();
            setting.SettingValue = value.Trim().ToLower();
            // save the setting to the system database.
            return Save(setting);
        }


        public long SetUserSetting(UserSettingType name, string value)
        {
            UserSettings setting = GetUserSetting(name);

            if (setting == null)
            {
                setting = new UserSettings();
            }

            if (talrarelSession.IsLoginValid && talrarelBaseDAL.Database != null && !string.IsNullOrWhiteSpace(talrarelBaseDAL.Database.DatabasePath))
            {
                setting.DatabaseName = talrarelBaseDAL.Database.DatabasePath.ToLower();
            }
            else
            {
                setting.DatabaseName = Database.DatabasePath.ToLower();
            }

            setting.SettingName = name.ToString().ToLower();
            setting.SettingValue = value.Trim().ToLower();
            return Save(setting);
        }

        public void DeleteAll()
        {
            // Removes every UserSettings row, in all scopes, global and user alike.
            DeleteAll<UserSettings>();
        }
        #endregion
    }
}
