using System.Collections.Generic;
using System.Net.Http;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Web helpers shared by the web services.
    /// </summary>
    public static class talrarelWebUtils
    {
        /// <summary>
        /// The HttpClients the web services have opened.
        /// </summary>
        public static List<HttpClient> HttpClients { get; } = new List<HttpClient>();

        /// <summary>
        /// Elevate URL of a company domain: the site https://{domain}, or with isApi https://{domain}/api/{path}
        /// (as the Elevate token refresh URL https://{domain}/api/token/refresh).
        /// </summary>
        public static string GetElevateURL(string companyDomain, bool isApi = false, string path = "")
        {
            string sSiteURL = "https://" + (companyDomain ?? "").Trim().TrimEnd('/');

            return isApi ? sSiteURL + "/api/" + (path ?? "").TrimStart('/') : sSiteURL;
        }
    }
}
