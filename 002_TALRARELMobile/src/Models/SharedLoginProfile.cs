using System;

namespace TALRAREL.Mobile.Models
{
    /// <summary>
    /// Keeps two independent token sets, prefixed CaldanexOne_ and Product_, each with its own
    /// generation time.
    /// </summary>
    public class SharedLoginProfile
    {    
        public string SchemeName { get; set; }

        //** SSO - yardione.com or client.com **
        public string ClientDomain { get; set; }

        //** Client's Login Url **
        public string ProductUrl { get; set; }

        // Server certificate public key.
        public string ProductUrlServerCertificatePublicKey { get; set; }

        public bool IsCaldanexOne { get; set; }
        
        public string CaldanexOneUrl { get; set; }

        // if the login token expires in 1 hour
        public bool HasShortRefreshTokenLifespan { get; set; }

        // User Information
        public string UserEmail { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string UserRole { get; set; }
        public string UserDatabase { get; set; }

        // Company Information
        public string CompanyName { get; set; }

        //** Yardione oauth Token Information **
        public DateTime CaldanexOne_TokenGeneratedOn { get; set; }
        public string CaldanexOne_IdToken { get; set; }
        public string CaldanexOne_AccessToken { get; set; }
        public string CaldanexOne_RefreshToken { get; set; }

        // Token Generated On
        public DateTime Product_TokenGeneratedOn { get; set; }
        public string Product_IdToken { get; set; }
        public string Product_AccessToken { get; set; }
        public string Product_RefreshToken { get; set; }

        // User Preference
        public bool IsBiometricEnrolled { get; set; }        
    }
}
