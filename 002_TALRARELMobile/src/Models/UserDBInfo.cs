/*
 * Internal record tying a connection profile ID to a database identifier, a database name and a
 * cipher key string.
 */
namespace TALRAREL.Mobile.Models
{
    class UserDBInfo : talrarelBaseModel
    {
        public long ConnectionProfileID { get; set; }
        public string DatabaseIdentifier { get; set; }
        public string DatabaseName { get; set; }
        public string CipherKey { get; set; }
    }
}
