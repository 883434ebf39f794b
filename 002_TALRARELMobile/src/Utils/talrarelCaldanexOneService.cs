/*
 * Talks to the identity server over TLS 1.2 only. GetToken posts a form to exchange an
 * authorization code or refresh token, and GetElevateRefreshToken posts a JSON refresh request and
 * renames its camel-case keys. GetAccessToken trades an id token for an access token, which
 * GetVoyagerProfiles then uses to fetch the user's site list and turn it into ConnectionProfile
 * objects. The two token-exchange methods report exceptions as an Error entry in the returned
 * dictionary. GetVoyagerProfiles forces a logout and returns null on any failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using TALRAREL.Mobile.Utils;
using System.Text;
using Newtonsoft.Json;

namespace TALRAREL.Mobile.Utils
{
    // Handles calls to the authentication server, including access tokens
    // and the list of Voyager sites
    public class talrarelCaldanexOneService
    {
        /// <summary>
        /// Used to look up stored profiles that match a server entry, and to clear settings and
        /// tenants once a new list has been built.
        /// </summary>
        private readonly talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
        /// <summary>
        /// Reset to empty on every GetAccessToken call and filled only when the response JSON has a
        /// type of "error".
        /// </summary>
        public string ErrorMessage { get; internal set; }
        /// <summary>
        /// Rebuilt on each GetVoyagerProfiles call; the caller receives this same list instance.
        /// </summary>
        private List<ConnectionProfile> listConnectionProfile;

        public talrarelCaldanexOneService() 
        {
            
        }

        /*
         *  Gets the list of Voyager sites for the signed-in user
         */ 
        public async Task<List<ConnectionProfile>> GetVoyagerProfiles(string idToken, string tenantName, bool hasShortRefreshTokenLifespan)
        {
            string sVoyagerProfileURL = talrarelConfigurations.CaldanexOneURI.AbsoluteUri + "api/mobileprivate/voyagerprofiles";

            // Failure is detected by the substring "error" anywhere in the returned text, which is
            // the quote-stripped body from GetAccessToken.
            string sVoyagerAccessToken = await GetAccessToken(idToken, tenantName, hasShortRefreshTokenLifespan);
            if (sVoyagerAccessToken.Contains("error"))
            {
                talrarelLoginPage.ForceLogOut(false);
                return null;
            }

            // A body that deserializes to null and an empty list both lead to a forced logout and
            // a null return, so callers must handle null.
            var listVoyagerProfiles = NewtonsoftUtil<List<VoyagerProfile>>.DeserializeObject(await GetAsync(sVoyagerProfileURL, sVoyagerAccessToken));
            if (listVoyagerProfiles == null)
            {
                talrarelLoginPage.ForceLogOut(false);
                return null;
            }

            if (listVoyagerProfiles.Count() == 0)
            {
                talrarelLoginPage.ForceLogOut(false);
                return null;
            }

            listConnectionProfile = new List<ConnectionProfile>();

            if (listVoyagerProfiles != null)
            {
                if (listVoyagerProfiles.Count() == 0)
                {
                    talrarelLoginPage.ForceLogOut(false);
                    return null;
                }

                foreach (var item in listVoyagerProfiles)
            {
                    // A stored profile matching URL, database, alias and login type is reused so
                    // its saved settings carry over; otherwise a new one is built.
                    ConnectionProfile profile = dalConnectionProfile.GetCaldanexOneProfile(item.WebshareURL, item.DatabaseName, item.Alias, item.LoginType);

                    if (profile == null)
                    {
                        profile = new ConnectionProfile
                        {
                            AuthenticationMethod = AuthenticationMethods.CaldanexOne,
                            Alias = item.Alias,
                            WebShare = item.WebshareURL,
                            WebShareType = item.WebshareURL.ToLower().Contains("plus") ? WebshareTypes.Plus : WebshareTypes.Advanced,
                            DatabaseServer = "",
                            DatabaseName = item.DatabaseName,
                            CredentialName = item.Alias,
                            LoginType = item.LoginType,
                            IsAdvancedSecurity = true, // Always in advanced security mode with CaldanexOne
                            IsCaldanexOne = true,
                            DomainName = talrarelSession.DomainName,
                            TenantName = talrarelSession.TenantName,
                            IsDefault = false
                        };
                    }
                    listConnectionProfile.Add(profile);
                }
            }

            // Runs only after a non-empty list was built; every early return above skips this
            // cleanup.
            dalConnectionProfile.CleanSettings();
            dalConnectionProfile.DeleteCaldanexOneTenants();

            return listConnectionProfile;
        }

        // Converts the id token to an access token
        public async Task<string> GetAccessToken(string idToken, string tenantName, bool hasShortRefreshTokenLifespan)
        {
            ErrorMessage = "";
            // The audience is the tenant plus a suffix chosen by the flag, e.g. tenant "acme" with
            // a short lifespan gives "acme_mobilerefresh2". The id token travels in the query
            // string, so no bearer header is sent.
            string sVoyagerAuthURL = talrarelConfigurations.CaldanexOneURI.AbsoluteUri +
                                     "api/access?id_token=" + idToken +
                                     "&audience=" +
                                     tenantName + (hasShortRefreshTokenLifespan ? "_mobilerefresh2" : "_mobilerefresh1");
            var accessToken = await GetAsync(sVoyagerAuthURL);

            try
            {
                // The parse only detects an error object. A bare token is not JSON, and a missing
                // "type" makes ToLower throw, so either case lands in the catch and leaves
                // ErrorMessage empty.
                JObject o = JObject.Parse(accessToken);
                if (((string)o["type"]).ToLower() == "error")
                {
                    ErrorMessage = (string)o["message"];
                }
            }
            catch
            {
                ;
            }

            // Whatever the body is, token or error JSON, it is returned with its quotes removed;
            // "error" survives that, which GetVoyagerProfiles relies on.
            return accessToken.Replace("\"", ""); // access token may be sent with "" foul
        }

        // Sends a GET request with an optional bearer token
        public async Task<string> GetAsync(string url, string bearerToken = "")
        {
            using HttpClientHandler httpClientHandler = new HttpClientHandler
            {
                SslProtocols = SslProtocols.Tls12
            };

            using HttpClient clientHttp = new HttpClient(httpClientHandler);
            // The header is added only for a non-blank token, and quotes are stripped again
            // because callers may pass a raw quoted body.
            if (!string.IsNullOrWhiteSpace(bearerToken))
            {
                bearerToken = bearerToken.Replace("\"", ""); // access token may be sent with "" foul
                clientHttp.DefaultRequestHeaders.Add("Authorization", $"Bearer {bearerToken}");
            }
            // The status code is not checked, so an error page's body is returned as text; network
            // failures surface as exceptions to the caller.
            var responseMessage = await clientHttp.GetAsync(url);
            return await responseMessage.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Posts a client form to the tenant's token endpoint. Only "refresh_token" and
        /// "authorization_code" add a grant type and token, and redirectUrl is sent only with a
        /// code. The JSON reply becomes the dictionary, and any exception becomes a single "Error"
        /// entry.
        /// </summary>
        public async Task<Dictionary<string, string>> GetToken(string domainName, string tenantName, bool isShortTokenLifetime, string grantType, string grantToken, string redirectUrl="")
        {
            Dictionary<string, string> dictResponse = new Dictionary<string, string>();

            try
            {
                string sVoyagerTokenUrl = new Uri("https://" + tenantName + "." +
                                    domainName + "/").AbsoluteUri +
                                    "yAuth2/identity/connect/token";

                using (var clientHandler = new HttpClientHandler { SslProtocols = SslProtocols.Tls12 })
                {
                    using (var client = new HttpClient(clientHandler))
                    {
                        // client_id uses the same tenant suffix rule as the audience in
                        // GetAccessToken, so both calls address the same client.
                        var credentials = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("client_id", Uri.EscapeDataString(tenantName + (isShortTokenLifetime ? "_mobilerefresh2" : "_mobilerefresh1"))),
                        new KeyValuePair<string, string>("client_secret", "<CLIENT_SECRET>")
                    };

                        if (grantType == "refresh_token")
                        {
                            credentials.Add(new KeyValuePair<string, string>("grant_type", "refresh_token"));
                            credentials.Add(new KeyValuePair<string, string>("refresh_token", grantToken));
                        }
                        else if (grantType == "authorization_code")
                        {
                            credentials.Add(new KeyValuePair<string, string>("grant_type", "authorization_code"));
                            credentials.Add(new KeyValuePair<string, string>("code", grantToken));
                            credentials.Add(new KeyValuePair<string, string>("redirect_uri", redirectUrl));
                        }

                        var content = new FormUrlEncodedContent(credentials);

                        var urlResponse = await client.PostAsync(sVoyagerTokenUrl, content);
                        var response = await urlResponse.Content.ReadAsStringAsync();

                        // A JSON null body yields a null dictionary, while unparsable text throws
                        // into the catch below.
                        dictResponse = (Dictionary<string, string>)Newtonsoft.Json.JsonConvert.DeserializeObject(response, typeof(Dictionary<string, string>));
                    }
                }

            }
            catch (Exception ex)
            {
                // An assignment above happens only on success, so here the dictionary is still the
                // empty one created at the start.
                dictResponse.Add("Error", ex.Message);
            }

            return dictResponse;
        }

        public async Task<Dictionary<string, string>> GetElevateRefreshToken(string companyDomain, string refreshToken)
        {
            Dictionary<string, string> dictResponse = new Dictionary<string, string>();

            try
            {
                string sElevateTokenUrl = "https://" + companyDomain + "/api/token/refresh";

                using (var clientHandler = new HttpClientHandler { SslProtocols = SslProtocols.Tls12 })
                {
                    using (var client = new HttpClient(clientHandler))
                    {
                        var body = new Dictionary<string, string>
                    {
                        { "RefreshToken", refreshToken },
                        { "cidtype", talrarelConfigurations.HasShortRefreshTokenLifespan?"m2":"m1" }
                    };

                        var jsonBody = NewtonsoftUtil<Dictionary<string, string>>.SerializeObject(body);

                        var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

                        var urlResponse = await client.PostAsync(sElevateTokenUrl, content);
                        var response = await urlResponse.Content.ReadAsStringAsync();

                        // Convert the camel case token names to the snake case names used elsewhere
                        response = response.Replace("idToken", "id_token").Replace("accessToken", "access_token").Replace("refreshToken", "refresh_token");

                        // After the renaming, the keys match the id_token, access_token and
                        // refresh_token names read by talrarelWebXMLService, so both refresh paths
                        // share one handling.
                        dictResponse = (Dictionary<string, string>)Newtonsoft.Json.JsonConvert.DeserializeObject(response, typeof(Dictionary<string, string>));
                    }
                }

            }
            catch (Exception ex)
            {
                dictResponse.Add("Error", ex.Message);
            }

            return dictResponse;
        }

        /// <summary>
        /// Used only to deserialize the site list response; its property names must match the JSON
        /// fields.
        /// </summary>
        private class VoyagerProfile
        {
            public string WebshareURL { get; set; }
            public string DatabaseName { get; set; }
            public string Alias { get; set; }
            public string LoginType { get; set; }
        }
    }
}
