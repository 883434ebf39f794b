/*
 * Sends one HTTP GET or POST to a configured address, with the caller's parameters appended as a
 * query string, and reports the outcome through a talrarelWebResponse<T> rather than by throwing.
 * Before any network traffic it saves a call record through talrarelWebServiceCallsDAL and keeps
 * that record's handle. If pinning is enabled, it checks the server certificate. If the session's
 * access token is missing an end time or is within five minutes of expiry, it refreshes the token
 * and saves the new tokens to the stored login. After the response arrives, the handle is checked
 * again. Status codes, deserialization results and exception messages are then mapped onto the
 * response object.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Claims;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Generic over the type the response body is deserialized into; when T is exactly object, the
    /// body is returned as raw bytes instead of being deserialized.
    /// </summary>
    public class talrarelElevateWebService<T>
    {
        /// <summary>
        /// Detail text built in the catch blocks. It is copied into ErrorMessage when an exception
        /// is not classified as a network or timeout failure.
        /// </summary>
        string sErrorLog = string.Empty;
        /// <summary>
        /// Base address without parameters; the certificate pinning check is run against this
        /// rather than the full request URL.
        /// </summary>
        string sRawURL = string.Empty;
        /// <summary>
        /// Handle read back for the call record saved before the request; if it no longer exists
        /// once the response arrives, the call reports "Session Expired." instead of the server's
        /// answer.
        /// </summary>
        DateTime dtHandle;
        /// <summary>
        /// Created on first use and then reused by later calls on the same instance.
        /// </summary>
        talrarelWebServiceCallsDAL dalWebServiceCalls;

        #region Properties

        /// <summary>
        /// Public keys handed to the pinning check; defaults to the configured certificate
        /// authority keys.
        /// </summary>
        public List<string> ServerCertificatePublicKey { get; set; } = talrarelConfigurations.CertificateAuthorityPublicKeys;
        public string Url { get; set; }
        /// <summary>
        /// Extra headers added after the Authorization and database headers; a null dictionary is
        /// allowed and simply skipped.
        /// </summary>
        public Dictionary<string, string> AdditionalRequestHeaders { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Passed straight to the pinning check as its last argument; it has no effect when pinning
        /// is disabled in configuration.
        /// </summary>
        public bool AlwaysTrust { get; set; }
        /// <summary>
        /// True sends GET, false sends POST with an empty string body; in both cases the parameters
        /// travel only in the query string.
        /// </summary>
        public bool DoGet { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Params must not be null, because its Count is read first; a null dictionary ends up in
        /// the generic exception branch with an "Exception. Error:" message. The method returns
        /// early at the first failure: blank URL, pinning, token refresh error, expired handle,
        /// then status code.
        /// </summary>
        public async Task<talrarelWebResponse<T>> SendWebRequestAsync(Dictionary<string, string> Params)
        {
            talrarelWebResponse<T> webResponse = new talrarelWebResponse<T>();
            string sWebResponse = string.Empty;
            // Same query string as the request, minus any "password" parameter, so that error text
            // built from it never carries that value; it stays blank when Params is empty.
            string sURLWithoutPassword = string.Empty;

            try
            {
                // A null, empty or whitespace Url skips all work and falls through to the "Invalid
                // URL." result at the end.
                if (!string.IsNullOrWhiteSpace(Url))
                {
                    sRawURL = Url;
                    string sRequestUrl = Url;

                    // With no parameters the Url is used exactly as given, untrimmed; with
                    // parameters it is trimmed and "?" is appended.
                    if (Params.Count > 0)
                    {
                        sRequestUrl = Url.Trim() + "?";
                        sURLWithoutPassword = sRequestUrl;
                    }

                    foreach (var item in Params)
                    {
                        sRequestUrl = sRequestUrl + "&" + item.Key + "=" + Uri.EscapeDataString(item.Value ?? string.Empty);

                        // Compared lower-cased, so "Password" or "PASSWORD" are left out of the
                        // logged URL too, though they are still sent.
                        if (item.Key.ToLower() != "password")
                        {
                            sURLWithoutPassword = sURLWithoutPassword + "&" + item.Key + "=" + Uri.EscapeDataString(item.Value ?? string.Empty);
                        }
                    }

                    if (dalWebServiceCalls == null)
                    {
                        dalWebServiceCalls = new talrarelWebServiceCallsDAL();
                    }

                    // A fresh empty record is saved and its handle taken before any network work,
                    // so the later HandleExists check compares against a state captured before the
                    // request.
                    WebServiceCalls oModel = new WebServiceCalls();
                    long insertId = dalWebServiceCalls.Save(oModel, true);
                    dtHandle = dalWebServiceCalls.GetHandle(insertId);

                    // Pinning runs before the token refresh and the request. On failure nothing is
                    // sent, and the pinning class's error text becomes both the raw response and
                    // the error message.
                    if (talrarelConfigurations.IsCertificatePinningEnabled)
                    {
                        bool isValidCertificate = await talrarelCertificatePinning.IsCertificateValid(sRawURL, ServerCertificatePublicKey, false, AlwaysTrust);

                        if (!isValidCertificate)
                        {
                            webResponse.IsSuccess = false;
                            webResponse.RawResponse = talrarelCertificatePinning.ErrorMessage;
                            webResponse.ErrorMessage = talrarelCertificatePinning.ErrorMessage;
                            return webResponse;
                        }
                    }

                    // Refresh is only attempted for this login kind and only when a refresh token
                    // is held; otherwise the current access token, if any, is sent as is.
                    if (talrarelSession.IsCaldanexOneLogin && !string.IsNullOrWhiteSpace(talrarelSession.Refresh_Token))
                    {
                        // A missing end time forces a refresh. Example: at 10:00 UTC an end time
                        // of 10:04 is within the five-minute margin and refreshes, while 10:06
                        // does not. End times are compared against UtcNow, which matches how they
                        // are derived below.
                        if (talrarelSession.Access_Token_End_Time == null || talrarelSession.Access_Token_End_Time <= DateTime.UtcNow.AddMinutes(5))
                        {
                            talrarelCaldanexOneService caldanexOneService = new talrarelCaldanexOneService();
                            Dictionary<string, string> tokenResponse;
                            // Elevate logins refresh through the company code; other logins go
                            // through the domain and tenant with the "refresh_token" grant type.
                            if (talrarelSession.IsElevateLogin)
                            {
                                tokenResponse = await caldanexOneService.GetElevateRefreshToken(talrarelSession.CompanyCode, talrarelSession.Refresh_Token);
                            }
                            else
                            {
                                tokenResponse = await caldanexOneService.GetToken(talrarelSession.DomainName, 
                                    talrarelSession.TenantName, 
                                    talrarelConfigurations.HasShortRefreshTokenLifespan,
                                    "refresh_token", 
                                    talrarelSession.Refresh_Token);
                            }

                            // A null or empty token response leaves the session untouched and the
                            // request proceeds with the old token. So does a response holding
                            // neither "refresh_token" nor "Error".
                            if (tokenResponse != null && tokenResponse.Count > 0)
                            {
                                // Session values are replaced only when the response carries a new
                                // refresh token; id and access tokens are updated only if present.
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

                                    // Any failure here leaves the previous start and end times in
                                    // the session. Such failures include a token that is not a JWT
                                    // or a missing "nbf" or "exp" claim, where First throws. The
                                    // next call may then refresh again.
                                    try
                                    {
                                        JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
                                        JwtSecurityToken jwtSecurityToken = tokenHandler.ReadToken(talrarelSession.Access_Token) as JwtSecurityToken;

                                        // "nbf" and "exp" hold Unix seconds. FromUnixTimeSeconds
                                        // yields a zero offset, so DateTime holds UTC clock time;
                                        // for example, 3600 gives one hour after the epoch.
                                        DateTimeOffset notBeforeDate = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(jwtSecurityToken.Claims.First(claim => claim.Type == "nbf").Value));
                                        talrarelSession.Access_Token_Start_Time = notBeforeDate.DateTime;

                                        DateTimeOffset expiryDate = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(jwtSecurityToken.Claims.First(claim => claim.Type == "exp").Value));
                                        talrarelSession.Access_Token_End_Time = expiryDate.DateTime;
                                    }
                                    catch { }

                                    // Copies all five token values onto the stored login for the
                                    // session's user email and saves it. If no login row exists
                                    // for that email, the new tokens live only in the session.
                                    talrarelLoginInfoDAL logininfoDAL = new talrarelLoginInfoDAL();
                                    LoginInfo login = logininfoDAL.GetLoginInfoByUser(talrarelSession.UserEmail);

                                    if (login != null)
                                    {
                                        login.ID_Token = talrarelSession.ID_Token;
                                        login.Access_Token = talrarelSession.Access_Token;
                                        login.Access_Token_Start_Time = talrarelSession.Access_Token_Start_Time;
                                        login.Access_Token_End_Time = talrarelSession.Access_Token_End_Time;
                                        login.Refresh_Token = talrarelSession.Refresh_Token;

                                        logininfoDAL.Save(login, true);
                                    }
                                }
                                else if (tokenResponse.ContainsKey("Error"))
                                {
                                    // A refresh error is logged to the database and returned
                                    // before any request is sent.
                                    webResponse.IsSuccess = false;
                                    webResponse.RawResponse = tokenResponse["Error"];
                                    webResponse.ErrorMessage = tokenResponse["Error"];
                                    talrarelDatabaseLogging.LogMessage(tokenResponse["Error"], talrarelDatabaseLogging.talrarelLogType.ERROR);
                                    return webResponse;
                                }
                            }
                        }
                    }
                    // A new handler restricted to TLS 1.2 and a new client are created for each
                    // call and disposed when these using blocks end.
                    using (var httpClientHandler = new HttpClientHandler() { SslProtocols = SslProtocols.Tls12 })
                    {
                        using (HttpClient clientHttp = new HttpClient(httpClientHandler))
                        {
                            // Adds this client to the shared talrarelWebUtils.HttpClients list
                            // when that list exists and does not already hold it.
                            if (talrarelWebUtils.HttpClients != null && !talrarelWebUtils.HttpClients.Contains(clientHttp))
                            {
                                talrarelWebUtils.HttpClients.Add(clientHttp);
                            }

                            // Uses the access token as it stands after the refresh step above,
                            // which is why the refresh must come before the headers are built.
                            if (!string.IsNullOrWhiteSpace(talrarelSession.Access_Token))
                            {
                                clientHttp.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", talrarelSession.Access_Token));
                            }

                            // The current profile's alias is sent as a "database" header when a
                            // profile with a non-blank alias is set.
                            if (talrarelSession.CurrentProfile != null && !string.IsNullOrWhiteSpace(talrarelSession.CurrentProfile.Alias))
                            {
                                clientHttp.DefaultRequestHeaders.Add("database", talrarelSession.CurrentProfile.Alias);
                            }

                            if (AdditionalRequestHeaders != null && AdditionalRequestHeaders.Count > 0)
                            {
                                foreach (var header in AdditionalRequestHeaders)
                                {
                                    clientHttp.DefaultRequestHeaders.Add(header.Key, header.Value);
                                }
                            }

                            HttpResponseMessage response;

                            if (this.DoGet)
                            {
                                response = await clientHttp.GetAsync(sRequestUrl);
                            }
                            else
                            {
                                // POST carries an empty string body; all parameters are in the URL
                                // built above.
                                response = await clientHttp.PostAsync(sRequestUrl, new StringContent(""));
                            }

                            // The status is stored before any early return, so it is also
                            // available to the error text built in the catch blocks.
                            webResponse.StatusCode = response.StatusCode;

                            // Checked after the response arrives but before its body is read. If
                            // the handle is gone, the result is "Session Expired." whatever the
                            // status code was.
                            if (!dalWebServiceCalls.HandleExists(dtHandle))
                            {
                                webResponse.IsSuccess = false;
                                webResponse.ErrorMessage = "Session Expired.";
                                return webResponse;
                            }

                            // For T of object the body is read as a byte array and returned with
                            // IsSuccess true, whatever the status code. RawResponse then holds the
                            // array's type name from ToString, not its content.
                            if (typeof(T) == typeof(object))
                            {
                                object oResponse = await response.Content.ReadAsByteArrayAsync();
                                webResponse.IsSuccess = true;
                                webResponse.RawResponse = oResponse.ToString();
                                webResponse.Response = (T)oResponse;

                                return webResponse;
                            }


                            // All other T read the body as text, which is kept as RawResponse on
                            // every branch below.
                            sWebResponse = await response.Content.ReadAsStringAsync();

                            switch (response.StatusCode)
                            {
                                // A 400 reports the server's reason phrase rather than a fixed
                                // message.
                                case HttpStatusCode.BadRequest:
                                    {
                                        webResponse.IsSuccess = false;
                                        webResponse.RawResponse = sWebResponse;
                                        webResponse.ErrorMessage = response.ReasonPhrase;

                                        return webResponse;
                                    }

                                // 401 and 403 share one credentials message.
                                case HttpStatusCode.Unauthorized:
                                case HttpStatusCode.Forbidden:
                                    {
                                        webResponse.IsSuccess = false;
                                        webResponse.RawResponse = sWebResponse;
                                        webResponse.ErrorMessage = "Access Denied. Invalid username or password.";

                                        return webResponse;
                                    }

                                case HttpStatusCode.NotFound:
                                    {
                                        webResponse.IsSuccess = false;
                                        webResponse.RawResponse = sWebResponse;
                                        webResponse.ErrorMessage = "Website not found.";

                                        return webResponse;
                                    }

                                // 500 and 503 share one availability message.
                                case HttpStatusCode.InternalServerError:
                                case HttpStatusCode.ServiceUnavailable:
                                    {
                                        webResponse.IsSuccess = false;
                                        webResponse.RawResponse = sWebResponse;
                                        webResponse.ErrorMessage = "Website is unavailable.";

                                        return webResponse;
                                    }

                                default:
                                    {
                                        // Statuses not matched above fall here. Any 2xx is
                                        // deserialized into T; others report the enum name of the
                                        // status, for example "BadGateway" for 502.
                                        if (response.IsSuccessStatusCode)
                                        {
                                            try
                                            {
                                                // A body that fails to deserialize gives an
                                                // unsuccessful result carrying the exception
                                                // message, with the raw text still kept.
                                                T oResponse = NewtonsoftUtil<T>.DeserializeObject(sWebResponse);

                                                webResponse.IsSuccess = true;
                                                webResponse.RawResponse = sWebResponse;
                                                webResponse.Response = oResponse;

                                                return webResponse;
                                            }
                                            catch (Exception ex)
                                            {
                                                webResponse.IsSuccess = false;
                                                webResponse.RawResponse = sWebResponse;
                                                webResponse.ErrorMessage = ex.Message;

                                                return webResponse;
                                            }
                                        }
                                        else
                                        {
                                            webResponse.IsSuccess = false;
                                            webResponse.RawResponse = sWebResponse;
                                            webResponse.ErrorMessage = response.StatusCode.ToString();

                                            return webResponse;
                                        }
                                    }
                            }
                        }
                    }
                }
                // Reached only when Url is blank, since every path inside the Url check returns.
                webResponse.IsSuccess = false;
                webResponse.ErrorMessage = "Invalid URL.";
                return webResponse;
            }
            catch (TaskCanceledException taskEx)
            {
                webResponse.IsSuccess = false;
                webResponse.RawResponse = sWebResponse;

                // A cancellation whose token was not requested gets the timeout message. One whose
                // token was requested gets the detailed text built below.
                if (!taskEx.CancellationToken.IsCancellationRequested)
                {
                    webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
                }
                else
                {
                    if (taskEx.Message != null)
                    {
                        sErrorLog = "Task Canceled Exception. Error: " + taskEx.Message + ". ";
                    }

                    if (taskEx.InnerException != null && taskEx.InnerException.Message != null)
                    {
                        sErrorLog = sErrorLog + "Inner Error: " + taskEx.InnerException.Message + ". ";
                    }

                    if (webResponse != null)
                    {
                        // webResponse is never null here, so whatever status code was stored so
                        // far is always appended.
                        sErrorLog = sErrorLog + "HTTP Status Code: " + webResponse.StatusCode.ToString() + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(sURLWithoutPassword))
                    {
                        // The password-free URL is appended only when parameters were given,
                        // because it stays blank otherwise.
                        sErrorLog = sErrorLog + "URL: " + sURLWithoutPassword + ". ";
                    }
                    webResponse.ErrorMessage = sErrorLog;
                }
                return webResponse;
            }
            catch (Exception ex)
            {
                webResponse.IsSuccess = false;
                webResponse.RawResponse = sWebResponse;

                //When network is not available for ios/WAN behvaiour 
                if (ex.Message.ToLower().Contains("nameresolutionfailure")
                    || ex.Message.ToLower().Contains("network is unreachable")
                    || ex.Message.ToLower().Contains("network subsystem is down")
                    || ex.Message.ToLower().Contains("connection refused")
                    || ex.Message.ToLower().Contains("connectfailure")
                    || ex.Message.ToLower().Contains("unable to read data from the transport connection")
                    || ex.Message.ToLower().Contains("connection reset by peer")
                    || ex.Message.ToLower().Contains("network connection was lost")
                    || ex.Message.ToLower().Contains("unable to resolve host")
                    || ex.Message.ToLower().Contains("internet connection appears to be offline")
                    || ex.Message.ToLower().Contains("software caused connection abort")
                    || ex.Message.ToLower().Contains("hostname could not be found")
                    || ex.Message.ToLower().Contains("failed to connect")
                    || ex.Message.ToLower().Contains("socket closed")
                    || ex.Message.ToLower().Contains("unexpected end of stream on connection")
                    || ex.Message.ToLower().Contains("no such host is known")
                    || ex.Message.ToLower().Contains("unable to connect to the server")
                    || (ex.InnerException != null
                        && (ex.InnerException.Message.ToLower().Contains("nameresolutionfailure")
                            || ex.InnerException.Message.ToLower().Contains("network is unreachable")
                            || ex.InnerException.Message.ToLower().Contains("network subsystem is down")
                            || ex.InnerException.Message.ToLower().Contains("connection refused")
                            || ex.InnerException.Message.ToLower().Contains("connectfailure")
                            || ex.InnerException.Message.ToLower().Contains("unable to read data from the transport connection")
                            || ex.InnerException.Message.ToLower().Contains("connection reset by peer")
                            || ex.InnerException.Message.ToLower().Contains("network connection was lost")
                            || ex.InnerException.Message.ToLower().Contains("unable to resolve host")
                            || ex.InnerException.Message.ToLower().Contains("internet connection appears to be offline")
                            || ex.InnerException.Message.ToLower().Contains("software caused connection abort")
                            || ex.InnerException.Message.ToLower().Contains("hostname could not be found")
                            || ex.InnerException.Message.ToLower().Contains("failed to connect")
                            || ex.InnerException.Message.ToLower().Contains("socket closed")
                            || ex.InnerException.Message.ToLower().Contains("unexpected end of stream on connection")
                            || ex.InnerException.Message.ToLower().Contains("no such host is known")
                            || ex.InnerException.Message.ToLower().Contains("unable to connect to the server"))))
                {
                    // Matching is on the lower-cased message of the exception and its direct inner
                    // exception only. This network list is checked before the timeout list, so a
                    // message matching both reports a connection problem.
                    webResponse.ErrorMessage = "Unable to connect to the server. Please check your network connection.";
                }
                //Timeout exception behviour for ios/WAN
                else if (ex.Message.ToLower().Contains("operation has timed out")
                    || ex.Message.ToLower().Contains("connection timed out")
                    || ex.Message.ToLower().Contains("operation was canceled")
                    || ex.Message.ToLower().Contains("timeout")
                    || ex.Message.ToLower().Contains("task was canceled")
                    || ex.Message.ToLower().Contains("read timed out")
                    || (ex.InnerException != null
                        && (ex.InnerException.Message.ToLower().Contains("operation has timed out")
                            || ex.InnerException.Message.ToLower().Contains("connection timed out")
                            || ex.InnerException.Message.ToLower().Contains("operation was canceled")
                            || ex.InnerException.Message.ToLower().Contains("timeout")
                            || ex.InnerException.Message.ToLower().Contains("task was canceled")
                            || ex.InnerException.Message.ToLower().Contains("read timed out"))))
                {
                    // The broad "timeout" and "operation was canceled" substrings also land here,
                    // so many differently worded timeouts share this message.
                    webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
                }
                else
                {
                    // Unclassified exceptions get a detail string such as "Exception. Error: X.
                    // Inner Error: Y. HTTP Status Code: ... URL: ...". Each part is included only
                    // when its value is present.
                    if (ex.Message != null)
                    {
                        sErrorLog = "Exception. Error: " + ex.Message + ". ";
                    }

                    if (ex.InnerException != null && ex.InnerException.Message != null)
                    {
                        sErrorLog = sErrorLog + "Inner Error: " + ex.InnerException.Message + ". ";
                    }

                    if (webResponse != null)
                    {
                        sErrorLog = sErrorLog + "HTTP Status Code: " + webResponse.StatusCode.ToString() + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(sURLWithoutPassword))
                    {
                        sErrorLog = sErrorLog + "URL: " + sURLWithoutPassword + ". ";
                    }

                    webResponse.ErrorMessage = sErrorLog;
                }

                return webResponse;
            }
        }
        #endregion

    }
}
