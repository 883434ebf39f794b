/*
 * A tenant record stored through SQLite that also serves as an ILookup entry, showing the company
 * name as the header and the lowercased tenant name as the detail. Members marked Ignore get no
 * table column: they are either computed from stored fields or held in memory only. If TenantName
 * is null, reading LookupDetail throws.
 */
using System;

using System.ComponentModel;

using SQLite;

using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Models
{
   public  class CaldanexOneTenant : talrarelBaseModel, ILookup
    {
        public long TenantId { get; set; }
        [DefaultValue(false)]
        public bool IsDefault { get; set; }
        [Ignore]
        public string DomainName { get {
                if (string.IsNullOrWhiteSpace(TenantURL) || string.IsNullOrWhiteSpace(TenantName))
                    return "yardione.com";
                else
                    return new Uri(this.TenantURL.ToLower()).Authority.Replace(this.TenantName.ToLower() + ".", "");
            } }

        public string TenantName { get; set; }

        public string TenantURL { get; set; }
        public string UserEmail { get; set; }
        public long CloudUserId { get; set; }
        public string CompanyName { get; set; }
        public string CurrentCompany { get; set; }
        public string TenantPin { get; set; }
        public long UserProfileId { get; set; }
        [Ignore]
        public string LookupHeader => CompanyName;
        [Ignore]
        public string LookupDetail => TenantName.ToLower();
        [Ignore]
        public byte[] ImageInBytes { get; set; }
        [Ignore]
        public string Initials { get; set; }
    }

}
