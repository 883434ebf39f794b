/*
 * A stored profile describing how the app connects. It holds the authentication method, the
 * company code and alias, the database server, name and role, the credential name, and the web
 * share location and type. It also carries flags for the default profile and for the login kind,
 * the domain, tenant and login type used by other authentication schemes, and a server certificate
 * public key kept as text.
 */
using Newtonsoft.Json;
using System.ComponentModel;

using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Models
{
    public class ConnectionProfile : talrarelBaseModel
    {
        public AuthenticationMethods AuthenticationMethod { get; set; }
        public string CompanyCode { get; set; }
        public string Alias { get; set; }
        public string DatabaseServer { get; set; }
        public string DatabaseName { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// DefaultValue only attaches metadata and does not set the value. These bools start false
        /// because that is a bool's own default.
        /// </summary>
        [DefaultValue(false)]
        public bool IsAdvancedSecurity { get; set; }
        public string CredentialName { get; set; }
        public string WebShare { get; set; }
        public WebshareTypes WebShareType { get; set; }
        [DefaultValue(false)]
        public bool IsDefault { get; set; }
        [DefaultValue(false)]
        public bool IsCaldanexOne { get; set; }
        [DefaultValue(false)]
        public bool IsElevate { get; set; }

        // variables for different login Authentication
        public string DomainName { get; set; }
        public string TenantName { get; set; }
        public string LoginType { get; set; }

        public string ServerCertificatePublicKey { get; set; }
    }
}
