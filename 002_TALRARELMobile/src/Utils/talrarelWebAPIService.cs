/*
 * Sends one HTTP request per call to either the mobile service endpoint or another API, and turns
 * the outcome into a talrarelWebResponse<T> that carries a status, an error text and a
 * deserialized body. Each instance saves a web-service-call row when it is built.
 * SendWebRequestAsync checks that row's handle once a response arrives, so clearing the row in
 * between turns the result into "Session Expired.". The request path runs through URL resolution
 * from the default connection profile, optional certificate pinning, an early token refresh,
 * header building, and a choice of GET or POST. Status mapping, the one-time 401/403 token refresh
 * with a recursive resend, and JSON deserialization follow. The static talrarelSession supplies
 * credentials and tokens and receives refreshed ones, while PageNumber and iAccessTokenRetry
 * persist across calls on the same instance.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Xamarin.Forms;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Views;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Generic wrapper whose type argument T is the shape the JSON body is deserialized into; T of
    /// object switches to returning the raw body bytes instead. One instance can be reused for
    /// successive paginated calls, since PageNumber and the resolved Url stay on the object between
    /// calls.
    /// </summary>
    public class talrarelWebAPIService<T>
    {
        /// <summary>
        /// Public keys accepted by the pinning check in SendWebRequestAsync; the default profile's
        /// key is appended to this list when AlwaysTrust is set and the key is not already present.
        /// </summary>
        public List<string> ServerCertificatePublicKey { get; set; } = talrarelConfigurations.CertificateAuthorityPublicKeys;

        /// <summary>
        /// Handle of the web-service-call row saved by the constructor; SendWebRequestAsync asks
        /// the DAL whether it still exists before reading the body and reports "Session Expired."
        /// when it does not.
        /// </summary>
        private readonly DateTime dtHandle;
        private readonly talrarelWebServiceCallsDAL dalWebServiceCalls;
        /// <summary>
        /// Counts token-refresh retries after a 401/403 response; a value of one blocks a second
        /// refresh, and the give-up branch sets it back to zero.
        /// </summary>
        private int iAccessTokenRetry;
        /// <summary>
        /// Diagnostic text assembled by the catch blocks, which write it both to ErrorMessage and
        /// to the database log.
        /// </summary>
        private string sErrorLog = string.Empty;

        public Uri Url { get; set; }
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        /// <summary>
        /// Raised by one before each paginated send, so the first call on a fresh instance requests
        /// page 1 and the next requests page 2; a token retry lowers it first so that the same page
        /// is requested again.
        /// </summary>
        public int PageNumber { get; private set; }
        /// <summary>
        /// Zero means the configured talrarelConfigurations.RecordsPerPage is sent instead.
        /// </summary>
        public int RecordsPerPage { get; private set; }
        public bool IsPaginationEnabled { get; set; }
        /// <summary>
        /// When true, a GET is sent and takes precedence over every other body or filter choice in
        /// SendWebRequestAsync.
        /// </summary>
        public bool DoGet { get; set; }
        public bool UseJavaScriptSerializer { get; set; }
        /// <summary>
        /// Applied to the client only on mobile service URLs; other URLs keep the HttpClient
        /// default timeout.
        /// </summary>
        public TimeSpan? Timeout { get; set; }
        public JsonSerializerSettings JsonSerializerSettings { get; set; }
        /// <summary>
        /// Passed to the pinning check, and also gates adding the profile's own public key to
        /// ServerCertificatePublicKey.
        /// </summary>
        public bool AlwaysTrust { get; set; }
        /// <summary>
        /// Sent as a "responseType" header, and only on non-mobile-service URLs.
        /// </summary>
        public string ResponseType { get; set; }

        /// <summary>
        /// This ctor should be used when WebResponse is the Error and is not the return type of the any of the Web Methods.
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="recordsPerPage"></param>
        public talrarelWebAPIService(string methodName, int recordsPerPage = 0)
        {
            // The default class name matters later: with MethodName "Login" it selects the
            // web-share hint as the prefix of deserialization errors.
            ClassName = "talrarelCommonService";
            MethodName = methodName;
            RecordsPerPage = recordsPerPage;
            if (dalWebServiceCalls == null)
            {
                dalWebServiceCalls = new talrarelWebServiceCallsDAL();
            }
                
            // Saves an empty call record and keeps its handle, which ties this instance to the row
            // checked by HandleExists after the response arrives.
            var item = new Models.WebServiceCalls();
            var id = dalWebServiceCalls.Save(item, true);
            dtHandle = dalWebServiceCalls.GetHandle(id);
        }
        /// <summary>
        /// This ctor should be used when WebResponse is the Error and is not the return type of the any of the Web Methods.
        /// </summary>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <param name="recordsPerPage"></param>
        public talrarelWebAPIService(string className, string methodName, int recordsPerPage = 0)
        {
            // Same as the other overload, except the caller's class name is what the ClassName
            // header carries to the mobile service.
            ClassName = className;
            MethodName = methodName;
            RecordsPerPage = recordsPerPage;
            if (dalWebServiceCalls == null)
            {
                dalWebServiceCalls = new talrarelWebServiceCallsDAL();
            }

            var item = new Models.WebServiceCalls();
            var id = dalWebServiceCalls.Save(item, true);
            dtHandle = dalWebServiceCalls.GetHandle(id);
        }

        /// <summary>
        /// Sends an HTTP or HTTPS web request with the provided parameters and returns Web Response.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="appName"></param>
        /// <param name="appVersion"></param>
        /// <returns></returns>
        public async Task<talrarelWebResponse<T>> SendWebRequestAsync(Dictionary<string, string> data = null, string appName = "", string appVersion = "", Dictionary<string, string> additionalFilters = null)
        {
            // Method flow: resolve Url if unset, optionally pin the certificate, refresh tokens if
            // they are close to expiry, build headers, send, map the status, then deserialize.
            // Each early failure returns a response with IsSuccess false instead of throwing.
            talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
            // Starts as an empty profile rather than null, so later reads of its fields still work
            // when the caller set Url and the profile lookup was skipped.
            ConnectionProfile defaultProfile = new ConnectionProfile();
            talrarelWebResponse<T> webResponse = new talrarelWebResponse<T>();
            HttpResponseMessage responseMessage = null;
            string sWebResponse = string.Empty;

            // The URL is derived only when the caller left it unset; the derived value is stored
            // in Url, so later calls and the recursive retry on this instance reuse it without
            // another profile lookup.
            if (null == Url)
            {                                
                try
                {
                    defaultProfile = dalConnectionProfile.GetDefaultProfile();
                    if (defaultProfile != null)
                    {
                        if (talrarelSession.IsCaldanexOneLogin)
                        {
                            Url = new Uri(defaultProfile.WebShare + "/api/mobile/MobileService?LoginAlias=" + WebUtility.UrlEncode(talrarelSession.CurrentProfile.Alias));
                        }
                        else
                        {
                            Url = new Uri(defaultProfile.WebShare + "/pages/MobileService.ashx");
                        }
                        // Requires pinning to be enabled, a non-null key list, a non-blank profile
                        // key that is not yet listed (so there are no duplicates), and
                        // AlwaysTrust.
                        if (talrarelConfigurations.IsCertificatePinningEnabled && ServerCertificatePublicKey != null && !string.IsNullOrWhiteSpace(defaultProfile.ServerCertificatePublicKey) && !ServerCertificatePublicKey.Contains(defaultProfile.ServerCertificatePublicKey) && AlwaysTrust) {
                            ServerCertificatePublicKey.Add(defaultProfile.ServerCertificatePublicKey);
                        }
                    }
                    else
                    {
                        // Without a default profile there is no URL to call, so the method returns
                        // before any network work.
                        webResponse.IsSuccess = false;
                        webResponse.ErrorMessage = "User profile not set. Please select default profile.";
                        return webResponse;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading the profile or building the Uri is logged here; the
                    // "Loc1" marker identifies this catch in the log.
                    webResponse.IsSuccess = false;

                    if (ex.Message != null) {
                        sErrorLog = "Error: " + ex.Message + ". ";
                    }

                    if (ex.InnerException != null && ex.InnerException.Message != null)
                    {
                        sErrorLog += "Inner Error: " + ex.InnerException.Message + ". ";
                    }

                    if (webResponse != null) {
                        sErrorLog += "HTTP Status Code: " + webResponse.StatusCode.ToString() + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(ClassName)) {
                        sErrorLog += "Class Name: " + ClassName + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(MethodName)) {
                        sErrorLog += "Method Name: " + MethodName + ". ";
                    }

                    if (Url != null) {
                        sErrorLog += "Url: " + Url.AbsoluteUri + ". ";
                    }

                    sErrorLog += "Loc1. ";

                    webResponse.ErrorMessage = sErrorLog;
                    talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);

                    return webResponse;
                }
            }

            // Pins against the profile's WebShare base when the URL contains it, and against the
            // full URL otherwise, for example a URL set by the caller.
            if (talrarelConfigurations.IsCertificatePinningEnabled)
            {
                if (!await talrarelCertificatePinning.IsCertificateValid((defaultProfile != null && defaultProfile.WebShare != null && Url.ToString().Contains(defaultProfile.WebShare)) ? defaultProfile.WebShare : Url.ToString(), ServerCertificatePublicKey, false, AlwaysTrust))
                {
                    webResponse.IsSuccess = false;
                    webResponse.RawResponse = talrarelCertificatePinning.ErrorMessage;
                    webResponse.ErrorMessage = talrarelCertificatePinning.ErrorMessage;
                    talrarelDatabaseLogging.LogMessage(talrarelCertificatePinning.ErrorMessage, talrarelDatabaseLogging.talrarelLogType.ERROR);
                    return webResponse;
                }
            }

            // Proactive refresh: in one-login mode with a refresh token, when the end time is
            // unknown or falls within five minutes. For example, an end time of 10:03 UTC checked
            // at 10:00 satisfies 10:03 <= 10:05, so a refresh happens.
            if (talrarelSession.IsCaldanexOneLogin && !string.IsNullOrWhiteSpace(talrarelSession.Refresh_Token) &&
                (talrarelSession.Access_Token_End_Time == null || talrarelSession.Access_Token_End_Time <= DateTime.UtcNow.AddMinutes(5)))
            {
                // The refresh result replaces webResponse, so a successful refresh carries its
                // state into the rest of this call.
                webResponse = await GetNewAccessTokens();
                if (!webResponse.IsSuccess)
                    return webResponse;
            }

            // Limits the connection to TLS 1.2; the using declarations dispose the handler and
            // client when the method returns.
            using var httpClientHandler = new HttpClientHandler
            {
                SslProtocols = SslProtocols.Tls12
            };
            using var clientHttp = new HttpClient(httpClientHandler);

            // Registers the client in the shared talrarelWebUtils list, when that list exists, so
            // code holding the list can reach clients that are in flight.
            if (talrarelWebUtils.HttpClients != null && !talrarelWebUtils.HttpClients.Contains(clientHttp))
            {
                talrarelWebUtils.HttpClients.Add(clientHttp);
            }

            // no-cache and no-store are set on every request, so intermediaries should not serve
            // or keep a stored copy.
            clientHttp.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
            {
                NoCache = true,
                NoStore = true
            };

            // The substring "MobileService" picks the header scheme: mobile service headers in
            // this branch, and bearer or filter headers for any other URL.
            if (Url.AbsoluteUri.Contains("MobileService"))
            {
                if (talrarelSession.IsCaldanexOneLogin)
                {
                    // In one-login mode the session access token goes out as a bearer token.
                    clientHttp.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", talrarelSession.Access_Token));
                }
                else
                {
                    // Basic credentials are "user:password" encoded in ISO-8859-1 and then Base64;
                    // for example, "ab:cd" becomes "YWI6Y2Q=".
                    byte[] credsEncoded = Encoding.GetEncoding("iso-8859-1").GetBytes(talrarelSession.UserName + ":" + talrarelSession.UserPassword);
                    clientHttp.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(credsEncoded));
                    // Database, server and credential name come from the default profile and are
                    // sent only in Basic mode.
                    clientHttp.DefaultRequestHeaders.Add("Database", defaultProfile.DatabaseName);
                    clientHttp.DefaultRequestHeaders.Add("Server", defaultProfile.DatabaseServer);
                    clientHttp.DefaultRequestHeaders.Add("CredentialName", defaultProfile.CredentialName);
                }

                // Blank arguments fall back to the configured app name and version.
                clientHttp.DefaultRequestHeaders.Add("AppName", string.IsNullOrWhiteSpace(appName) ? talrarelConfigurations.AppName : appName);
                clientHttp.DefaultRequestHeaders.Add("AppVersion", string.IsNullOrWhiteSpace(appVersion) ? talrarelConfigurations.AppVersion : appVersion);
                clientHttp.DefaultRequestHeaders.Add("FrameworkVersion", Util.GetAssemblyVersion(typeof(talrarelLoginPage)));
                clientHttp.DefaultRequestHeaders.Add("DevicePlatform", Device.RuntimePlatform);
                clientHttp.DefaultRequestHeaders.Add("ClassName", ClassName);
                clientHttp.DefaultRequestHeaders.Add("MethodName", MethodName);
                clientHttp.DefaultRequestHeaders.Add("UseJavaScriptSerializer", UseJavaScriptSerializer.ToString());

                // The IP address is looked up once and cached in the session; later calls skip the
                // lookup.
                if (string.IsNullOrWhiteSpace(talrarelSession.IPAddress))
                {
                    talrarelSession.IPAddress = await Util.GetIPAddressAsync();
                }

                if (IsPaginationEnabled)
                {
                    // The pre-increment means a fresh instance sends "1" first; paging forward
                    // only requires calling again on the same instance.
                    clientHttp.DefaultRequestHeaders.Add("PageNumber", (++PageNumber).ToString());
                    // A zero RecordsPerPage falls back to the configured page size.
                    if (RecordsPerPage != 0)
                    {
                        clientHttp.DefaultRequestHeaders.Add("RecordsPerPage", RecordsPerPage.ToString());
                    }
                    else
                    {
                        clientHttp.DefaultRequestHeaders.Add("RecordsPerPage", talrarelConfigurations.RecordsPerPage.ToString());
                    }
                }
                else
                {
                    // Pagination off is signalled by sending zero for both page number and page
                    // size.
                    clientHttp.DefaultRequestHeaders.Add("PageNumber", 0.ToString());
                    clientHttp.DefaultRequestHeaders.Add("RecordsPerPage", 0.ToString());
                }

                if (Timeout.HasValue)
                {
                    clientHttp.Timeout = Timeout.Value;
                }
            }
            else
            {
                // A JWTOmniAccessToken entry in additionalFilters overrides the session access
                // token.
                if (additionalFilters != null && additionalFilters.ContainsKey("JWTOmniAccessToken"))
                {
                    clientHttp.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", additionalFilters.GetValueOrDefault("JWTOmniAccessToken")));
                }
                else if (!string.IsNullOrWhiteSpace(talrarelSession.Access_Token))
                {
                    clientHttp.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", talrarelSession.Access_Token));
                }

                if (talrarelSession.CurrentProfile != null && !string.IsNullOrWhiteSpace(talrarelSession.CurrentProfile.Alias))
                {
                    // The lowercase "database" header carries the profile alias, not a database
                    // name.
                    clientHttp.DefaultRequestHeaders.Add("database", talrarelSession.CurrentProfile.Alias);
                }

                if (talrarelSession.CurrentProfile != null && !string.IsNullOrWhiteSpace(talrarelSession.CurrentProfile.RoleName))
                {
                    clientHttp.DefaultRequestHeaders.Add("role", talrarelSession.CurrentProfile.RoleName);
                }
                
                if (!string.IsNullOrWhiteSpace(ResponseType))
                {
                    clientHttp.DefaultRequestHeaders.Add("responseType", ResponseType);
                }
            }

            try
            {
                // Request choice, in order: DoGet sends a GET; an "oauth2/token" URL gets a form
                // POST of data; additionalFilters pick among the following cases; with no filters,
                // data is POSTed as JSON.
                if (DoGet)
                {
                    responseMessage = await clientHttp.GetAsync(Url.ToString());
                    // The handler may have followed redirects. When a 401 or 500 came back and the
                    // final request URI differs from Url, the GET is repeated once against that
                    // final URI.
                    if (responseMessage.StatusCode == HttpStatusCode.Unauthorized || responseMessage.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        Uri urlRedirected = responseMessage.RequestMessage.RequestUri;

                        if (urlRedirected != Url)
                        {
                            // This resend waits on the task synchronously through Result, inside
                            // an async method.
                            responseMessage = clientHttp.GetAsync(urlRedirected).Result;
                        }
                    }

                }
                else if (Url.ToString().Contains("oauth2/token"))
                {
                    // The token endpoint expects form fields, so data is sent URL-encoded instead
                    // of as JSON.
                    HttpContent content = new FormUrlEncodedContent(data);
                    responseMessage = await clientHttp.PostAsync(Url.ToString(), content);
                }
                else if (additionalFilters != null)
                {
                    // Any of these three keys turns the call into a GET with the matching entries
                    // copied into headers; entries that are absent are simply not added.
                    if (additionalFilters.ContainsKey("CompanyUUID") || additionalFilters.ContainsKey("operatoruser") || additionalFilters.ContainsKey("ProductToken"))
                    {
                        if (additionalFilters.ContainsKey("CompanyUUID"))
                        {
                            clientHttp.DefaultRequestHeaders.Add("CompanyUUID", additionalFilters.GetValueOrDefault("CompanyUUID"));
                        }

                        if (additionalFilters.ContainsKey("operatoruser"))
                        {
                            clientHttp.DefaultRequestHeaders.Add("operatoruser", additionalFilters.GetValueOrDefault("operatoruser"));
                        }

                        if (additionalFilters.ContainsKey("ProductToken"))
                        {
                            clientHttp.DefaultRequestHeaders.Add("ProductToken", additionalFilters.GetValueOrDefault("ProductToken"));
                        }

                        responseMessage = await clientHttp.GetAsync(Url.ToString());
                    }
                    else if (additionalFilters.ContainsKey("HTTPParams"))
                    {
                        // The whole filter dictionary becomes the form body, including the
                        // "HTTPParams" marker key itself and any token entry.
                        var request = new HttpRequestMessage(HttpMethod.Post, Url.ToString())
                        {
                            Content = new FormUrlEncodedContent(additionalFilters),
                        };
                        responseMessage = await clientHttp.SendAsync(request);
                    }
                    else if (additionalFilters.ContainsKey("JSONBody"))
                    {
                        // The "JSONBody" value is posted as is, with a UTF-8 application/json
                        // content type.
                        HttpContent contentPost = new StringContent(additionalFilters.GetValueOrDefault("JSONBody"), Encoding.UTF8, "application/json");
                        responseMessage = await clientHttp.PostAsync(Url.ToString(), contentPost);
                    }
                    else
                    {
                        // Filters that match none of the keys above lead to a plain GET.
                        responseMessage = await clientHttp.GetAsync(Url.ToString());
                    }
                }
                else
                {
                    string dataValueJSON = "";
                    // The caller's serializer settings are used when given; otherwise the helper's
                    // defaults apply.
                    if (JsonSerializerSettings == null)
                    {
                        dataValueJSON = NewtonsoftUtil<Dictionary<string, string>>.SerializeObject(data);
                    }
                    else
                    {
                        dataValueJSON = NewtonsoftUtil<Dictionary<string, string>>.SerializeObject(data, JsonSerializerSettings);
                    }

                    HttpContent content = new StringContent(dataValueJSON, Encoding.UTF8, "application/json");
                    responseMessage = await clientHttp.PostAsync(Url.ToString(), content);
                }

                // The status is recorded before any branching, so later error paths can report it.
                webResponse.StatusCode = responseMessage.StatusCode;
                if (responseMessage != null && !string.IsNullOrWhiteSpace(responseMessage.ReasonPhrase))
                {
                    // These two exact reason phrases mark a forced password reset. IsSuccess is
                    // set true and the phrase goes to ErrorMessage for the caller, but the status
                    // switch below can still overwrite both.
                    if (responseMessage.ReasonPhrase == "Admin has forced a Password change. Please Reset your Password and Login again. Thank You." ||
                        responseMessage.ReasonPhrase == "Please Reset your Password and Login again. Thank You.")
                    {
                        webResponse.ErrorMessage = responseMessage.ReasonPhrase;
                        webResponse.IsSuccess = true;
                    }
                }

                // When the call row has been removed since construction, the body is discarded and
                // the call reports an expired session.
                if (!dalWebServiceCalls.HandleExists(dtHandle))
                {
                    webResponse.IsSuccess = false;
                    webResponse.ErrorMessage = "Session Expired.";
                    return webResponse;
                }
                
                // With T as object, the body is returned as a byte array in Response, and the
                // status switch below is skipped.
                if (typeof(T) == typeof(object))
                {
                    object rawResponse = await responseMessage.Content.ReadAsByteArrayAsync();

                    webResponse.IsSuccess = true;
                    webResponse.RawResponse = rawResponse.ToString();
                    webResponse.Response = (T)rawResponse;

                    return webResponse;
                }

                sWebResponse = await responseMessage.Content.ReadAsStringAsync();
                // Only the listed statuses end the call here; 2xx, 402 and any other status go on
                // to deserialization.
                switch (responseMessage.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        webResponse.IsSuccess = false;
                        webResponse.RawResponse = sWebResponse;
                        webResponse.ErrorMessage = responseMessage.ReasonPhrase;
                        return webResponse;
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                        // At most one refresh-and-resend per instance, and only when an access
                        // token is already in the session.
                        if (!string.IsNullOrWhiteSpace(talrarelSession.Access_Token) && iAccessTokenRetry < 1)
                        {
                            iAccessTokenRetry++;
                            // Success is judged by whether the session still holds a token, not by
                            // the refresh result. If the old token is still there, the resend can
                            // fail again and then stops at the retry limit with the
                            // session-expired message.
                            webResponse = await GetNewAccessTokens();
                            if (string.IsNullOrWhiteSpace(talrarelSession.Access_Token))
                            {
                                webResponse.IsSuccess = false;
                                webResponse.RawResponse = sWebResponse;
                                webResponse.ErrorMessage = "Erro while fetching Access token. Please log in again.";
                                return webResponse;
                            }
                            else
                            {
                                // Lowers the page number so the recursive call's pre-increment
                                // requests the same page again.
                                if (IsPaginationEnabled && Url.AbsoluteUri.Contains("MobileService"))
                                {
                                    PageNumber--;
                                }
                                // The recursive call reuses this instance, so Url, the retry
                                // counter and the page number all carry over.
                                return await SendWebRequestAsync(data, appName, appVersion, additionalFilters);
                            }
                        }
                        else
                        {
                            webResponse.IsSuccess = false;
                            webResponse.RawResponse = sWebResponse;
                            // A refresh already spent means the session could not be renewed;
                            // otherwise no token was available and the credentials were refused.
                            if (iAccessTokenRetry >= 1)
                            {
                                webResponse.ErrorMessage = "Session expired. Please log in again.";
                            }
                            else
                            {
                                webResponse.ErrorMessage = "Access Denied. Invalid username or password.";
                            }
                            // Resetting lets a later call on this instance try a refresh again.
                            iAccessTokenRetry = 0;
                            return webResponse;
                        }
                    case HttpStatusCode.NotFound:
                        webResponse.IsSuccess = false;
                        webResponse.RawResponse = sWebResponse;
                        webResponse.ErrorMessage = "Website not found.";
                        return webResponse;                            
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.ServiceUnavailable:
                        webResponse.IsSuccess = false;
                        webResponse.RawResponse = sWebResponse;
                        // A server message naming a missing .dll is passed through as is; other
                        // 500 and 503 bodies produce a generic message.
                        webResponse.ErrorMessage = sWebResponse.Contains(".dll does not exists.") ? sWebResponse : "Website is unavailable.";
                        return webResponse;
                    case HttpStatusCode.PaymentRequired:
                        break;
                }
            }
            catch (TaskCanceledException ex)
            {
                // When the exception's token reports cancellation, a detailed "Loc2" entry is
                // logged with the class, method, URL and any body read so far. Otherwise the
                // caller gets a generic slow-server message and nothing is logged.
                webResponse.IsSuccess = false;
                webResponse.RawResponse = sWebResponse;
                if (ex.CancellationToken.IsCancellationRequested)
                {
                    if (ex.Message != null)
                    {
                        sErrorLog = "Task Canceled Exception. Error: " + ex.Message + ". ";
                    }

                    if (ex.InnerException != null && ex.InnerException.Message != null)
                    {
                        sErrorLog += "Inner Error: " + ex.InnerException.Message + ". ";
                    }

                    if (webResponse != null)
                    {
                        sErrorLog += "HTTP Status Code: " + webResponse.StatusCode.ToString() + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(ClassName))
                    {
                        sErrorLog += "Class Name: " + ClassName + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(MethodName))
                    {
                        sErrorLog += "Method Name: " + MethodName + ". ";
                    }

                    if (Url != null)
                    {
                        sErrorLog += "Url: " + Url.AbsoluteUri + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(sWebResponse))
                    {
                        sErrorLog += "WebResponse: " + sWebResponse + ". ";
                    }

                    sErrorLog += "Loc2. ";

                    webResponse.ErrorMessage = sErrorLog;
                    talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
                }
                else
                {
                    webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
                }

                return webResponse;
            }
            catch (Exception ex)
            {
                // Classification matches lowercased substrings of the exception message or its
                // inner message. For example, "Connection refused" matches "connection refused"
                // and produces the network message, while an inner "The operation has timed out"
                // produces the timeout message.
                webResponse.IsSuccess = false;
                webResponse.RawResponse = sWebResponse;

                if (ex.Message.ToLower().Contains("nameresolutionfailure") || ex.Message.ToLower().Contains("network is unreachable") || ex.Message.ToLower().Contains("network subsystem is down") || ex.Message.ToLower().Contains("connection refused") || ex.Message.ToLower().Contains("connectfailure") || ex.Message.ToLower().Contains("unable to read data from the transport connection") || ex.Message.ToLower().Contains("connection reset by peer") || ex.Message.ToLower().Contains("network connection was lost") || ex.Message.ToLower().Contains("unable to resolve host") || ex.Message.ToLower().Contains("internet connection appears to be offline") || ex.Message.ToLower().Contains("software caused connection abort") || ex.Message.ToLower().Contains("hostname could not be found") || ex.Message.ToLower().Contains("failed to connect") || ex.Message.ToLower().Contains("socket closed") || ex.Message.ToLower().Contains("unexpected end of stream on connection") || ex.Message.ToLower().Contains("no such host is known") || ex.Message.ToLower().Contains("unable to connect to the server")
                    || (ex.InnerException != null && (ex.InnerException.Message.ToLower().Contains("nameresolutionfailure") || ex.InnerException.Message.ToLower().Contains("network is unreachable") || ex.InnerException.Message.ToLower().Contains("network subsystem is down") || ex.InnerException.Message.ToLower().Contains("connection refused") || ex.InnerException.Message.ToLower().Contains("connectfailure") || ex.InnerException.Message.ToLower().Contains("unable to read data from the transport connection") || ex.InnerException.Message.ToLower().Contains("connection reset by peer") || ex.InnerException.Message.ToLower().Contains("network connection was lost") || ex.InnerException.Message.ToLower().Contains("unable to resolve host") || ex.InnerException.Message.ToLower().Contains("internet connection appears to be offline") || ex.InnerException.Message.ToLower().Contains("software caused connection abort") || ex.InnerException.Message.ToLower().Contains("hostname could not be found") || ex.InnerException.Message.ToLower().Contains("failed to connect") || ex.InnerException.Message.ToLower().Contains("socket closed") || ex.InnerException.Message.ToLower().Contains("unexpected end of stream on connection") || ex.InnerException.Message.ToLower().Contains("no such host is known") || ex.InnerException.Message.ToLower().Contains("unable to connect to the server"))))
                {
                    webResponse.ErrorMessage = "Unable to connect to the server. Please check your network connection.";
                }
                else if (ex.Message.ToLower().Contains("operation has timed out") || ex.Message.ToLower().Contains("connection timed out") || ex.Message.ToLower().Contains("operation was canceled") || ex.Message.ToLower().Contains("timeout") || ex.Message.ToLower().Contains("task was canceled") || ex.Message.ToLower().Contains("read timed out")
                    || (ex.InnerException != null && (ex.InnerException.Message.ToLower().Contains("operation has timed out") || ex.InnerException.Message.ToLower().Contains("connection timed out") || ex.InnerException.Message.ToLower().Contains("operation was canceled") || ex.InnerException.Message.ToLower().Contains("timeout") || ex.InnerException.Message.ToLower().Contains("task was canceled") || ex.InnerException.Message.ToLower().Contains("read timed out"))))
                {
                    webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
                }
                else
                {
                    // Anything unclassified is logged in full with the "Loc3" marker; the status
                    // comes from responseMessage when one was received.
                    if (ex.Message != null)
                    {
                        sErrorLog = "Exception. Error: " + ex.Message + ". ";
                    }

                    if (ex.InnerException != null && ex.InnerException.Message != null)
                    {
                        sErrorLog += "Inner Error: " + ex.InnerException.Message + ". ";
                    }

                    if (responseMessage != null)
                    {
                        sErrorLog += "HTTP Status Code: " + responseMessage.StatusCode.ToString() + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(ClassName))
                    {
                        sErrorLog += "Class Name: " + ClassName + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(MethodName))
                    {
                        sErrorLog += "Method Name: " + MethodName + ". ";
                    }

                    if (Url != null)
                    {
                        sErrorLog += "Url: " + Url.AbsoluteUri + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(sWebResponse))
                    {
                        sErrorLog += "WebResponse: " + sWebResponse + ". ";
                    }

                    sErrorLog += "Loc3. ";

                    webResponse.ErrorMessage = sErrorLog;
                    talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
                }

                return webResponse;
            }

            try
            {
                // A body is parsed whatever the status; an error body that does not fit T throws
                // and ends up in the conversion catch below.
                if (!string.IsNullOrEmpty(sWebResponse))
                {
                    T responseData;
                    if (JsonSerializerSettings == null)
                    {
                        responseData = NewtonsoftUtil<T>.DeserializeObject(sWebResponse);
                    }
                    else
                    {
                        responseData = NewtonsoftUtil<T>.DeserializeObject(sWebResponse, JsonSerializerSettings);
                    }

                    // Only a 2xx status stores the parsed data; this branch leaves IsSuccess as it
                    // already stands.
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        webResponse.RawResponse = sWebResponse;
                        webResponse.Response = responseData;
                    }
                }
                else
                {
                    // With an empty body, ErrorMessage holds the status name, for example
                    // "NoContent", and a 2xx status still counts as success.
                    webResponse.RawResponse = sWebResponse;
                    webResponse.ErrorMessage = responseMessage.StatusCode.ToString();

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        webResponse.IsSuccess = true;
                    }
                }

                return webResponse;
            }
            catch (Exception ex)
            {
                // Deserialization failures end up here. For the default class name's "Login" call,
                // the message hints at a wrong web-share or a missing mobile plugin; other calls
                // get "Invalid Data.". The "Loc4" marker identifies this catch in the log.
                webResponse.IsSuccess = false;
                webResponse.RawResponse = sWebResponse;
                string sErrorMessagePrefix;
                if (ClassName == "talrarelCommonService" && MethodName == "Login")
                {
                    sErrorMessagePrefix = "Either web-share is invalid or is missing the mobile plugin. ";
                }
                else
                {
                    sErrorMessagePrefix = "Invalid Data. ";
                }
                if (ex.Message != null)
                {
                    sErrorLog = "Conversion Exception. " + sErrorMessagePrefix + "Error: " + ex.Message + ". ";
                }

                if (ex.InnerException != null)
                {
                    sErrorLog += "Inner Error: " + ex.InnerException.Message + ". ";
                }

                if (responseMessage != null)
                {
                    sErrorLog += "HTTP Status Code: " + responseMessage.StatusCode.ToString() + ". ";
                }

                if (!string.IsNullOrWhiteSpace(ClassName))
                {
                    sErrorLog += "Class Name: " + ClassName + ". ";
                }

                if (!string.IsNullOrWhiteSpace(MethodName))
                {
                    sErrorLog += "Method Name: " + MethodName + ". ";
                }

                if (Url != null)
                {
                    sErrorLog += "Url: " + Url.AbsoluteUri + ". ";
                }

                if (!string.IsNullOrWhiteSpace(sWebResponse))
                {
                    sErrorLog += "WebResponse: " + sWebResponse + ". ";
                }

                sErrorLog += "Loc4. ";

                webResponse.ErrorMessage = sErrorMessagePrefix + sErrorLog;
                talrarelDatabaseLogging.LogMessage(sErrorMessagePrefix + sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);


                return webResponse;
            }
        }

        /// <summary>
        /// Renews tokens through the service: an elevate login sends the company code and refresh
        /// token, and any other login requests a "refresh_token" grant for the session's domain and
        /// tenant. A response holding "refresh_token" updates the session and the stored login info
        /// and returns success. A response holding "Error" is logged and returned as a failure.
        /// </summary>
        private async Task<talrarelWebResponse<T>> GetNewAccessTokens()
        {
            talrarelWebResponse<T> webResponse = new talrarelWebResponse<T>();
            talrarelCaldanexOneService caldanexOneService = new talrarelCaldanexOneService();
            Dictionary<string, string> tokenResponse;
            if (talrarelSession.IsElevateLogin)
            {
                tokenResponse = await caldanexOneService.GetElevateRefreshToken(talrarelSession.CompanyCode, talrarelSession.Refresh_Token);
            }
            else
            {
                tokenResponse = await caldanexOneService.GetToken(talrarelSession.DomainName, talrarelSession.TenantName, talrarelConfigurations.HasShortRefreshTokenLifespan, "refresh_token", talrarelSession.Refresh_Token, "");
            }

            if (tokenResponse != null && tokenResponse.Count > 0)
            {
                // The refresh token's presence is the success signal; the id and access tokens are
                // copied only when they are also present.
                if (tokenResponse.ContainsKey("refresh_token"))
                {
                    if (tokenResponse.ContainsKey("id_token"))
                    {
                        talrarelSession.ID_Token = tokenResponse["id_token"];
                    }

                    if (tokenResponse.ContainsKey("access_token"))
                    {
                        talrarelSession.Access_Token = tokenResponse["access_token"];
                    }
                    
                    if (tokenResponse.ContainsKey("refresh_token"))
                    {
                        talrarelSession.Refresh_Token = tokenResponse["refresh_token"];
                    }

                    try
                    {
                        // Start and end times come from the JWT "nbf" and "exp" claims as Unix
                        // seconds; an exp 3600 seconds after nbf gives an end time one hour after
                        // the start. The resulting UTC values match the UtcNow comparison in
                        // SendWebRequestAsync.
                        var accessToken = new JwtSecurityTokenHandler().ReadToken(talrarelSession.Access_Token) as JwtSecurityToken;
                        talrarelSession.Access_Token_Start_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(accessToken.Claims.First(claim => claim.Type == "nbf").Value)).DateTime;
                        talrarelSession.Access_Token_End_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(accessToken.Claims.First(claim => claim.Type == "exp").Value)).DateTime;
                    }
                    catch
                    {
                    }

                    // New tokens are persisted only when a login record already exists for the
                    // session's email, so a later launch can reuse them.
                    talrarelLoginInfoDAL dalLoginInfo = new talrarelLoginInfoDAL();
                    LoginInfo loginInfo = dalLoginInfo.GetLoginInfoByUser(talrarelSession.UserEmail);
                    if (loginInfo != null)
                    {
                        loginInfo.ID_Token = talrarelSession.ID_Token;
                        loginInfo.Access_Token = talrarelSession.Access_Token;
                        loginInfo.Access_Token_Start_Time = talrarelSession.Access_Token_Start_Time;
                        loginInfo.Access_Token_End_Time = talrarelSession.Access_Token_End_Time;
                        loginInfo.Refresh_Token = talrarelSession.Refresh_Token;
                        dalLoginInfo.Save(loginInfo, true);
                    }

                    webResponse.IsSuccess = true;
                }
                else if (tokenResponse.ContainsKey("Error"))
                {
                    webResponse.IsSuccess = false;
                    webResponse.RawResponse = tokenResponse["Error"];
                    webResponse.ErrorMessage = tokenResponse["Error"];
                    talrarelDatabaseLogging.LogMessage(tokenResponse["Error"], talrarelDatabaseLogging.talrarelLogType.ERROR);
                }
            }

            return webResponse;
        }
    }
}
