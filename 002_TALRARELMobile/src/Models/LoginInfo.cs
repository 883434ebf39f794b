/*
 * Internal login state model holding the entered credentials, a remember-me flag and flags for the
 * login kind. It also stores the user, company, domain and tenant identifiers, plus the ID, access
 * and refresh tokens with the token validity times, URL and cookies.
 */
using System;

namespace TALRAREL.Mobile.Models
{
    class LoginInfo : talrarelBaseModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }

        public bool IsCaldanexOneLogin { get; set; }
        public bool IsElevateLogin { get; set; }
        public string UserEmail { get; set; }
        public string CompanyCode { get; set; }
        public string DomainName { get; set; }
        public string TenantName { get; set; }

        // Login authentication
        public string ID_Token { get; set; }
        public string Access_Token { get; set; }
        /// <summary>
        /// The nullable start and end times allow the model to hold no token window at all, for
        /// example before any token has been issued.
        /// </summary>
        public DateTime? Access_Token_Start_Time { get; set; }
        public DateTime? Access_Token_End_Time { get; set; }
        public string Refresh_Token { get; set; }
        public string CaldanexOneURL { get; set; }
        public string CaldanexOneCookies { get; set; }

    }
}
