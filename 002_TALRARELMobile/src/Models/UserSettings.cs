/*
 * Stores one named setting and its text value under a database name.
 */
namespace TALRAREL.Mobile.Models
{
    public class UserSettings : talrarelBaseModel
    {
        public string DatabaseName { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
    }
}
