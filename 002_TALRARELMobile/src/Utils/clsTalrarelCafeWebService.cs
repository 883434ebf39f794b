/*
 * Sends one request to a configured URL with query parameters and turns the reply into a
 * talrarelWebResponse<T>. SendWebRequestAsync saves a call record to obtain a handle time,
 * optionally pins the server certificate, and refreshes one-login tokens near expiry, saving them
 * to the session and stored login info. It then sends a GET or an empty POST over TLS 1.2, checks
 * that the handle still exists, maps status codes and JSON error bodies to messages, and otherwise
 * deserializes a Status and Message body and returns Message as T. Exceptions become user-facing
 * messages by matching their text.
 */
namespace TALRAREL.Mobile.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using Newtonsoft.Json;

    using System.IdentityModel.Tokens.Jwt;

    using TALRAREL.Mobile.BaseApp;
    using TALRAREL.Mobile.BaseData;
    using TALRAREL.Mobile.Models;

    /// <summary>
    /// T is the type the body's Message field is deserialized into; with T set to object, the raw
    /// response bytes are returned instead.
    /// </summary>
    public class talrarelCafeWebService<T>
    {
        /// <summary>
        /// call will be considered as expired if it has not completed before end of this day/time
        /// </summary>
        private DateTime dtHandle;

        /// <summary>
        /// web service calls DAL
        /// </summary>
        private talrarelWebServiceCallsDAL dalWebServiceCalls;

        /// <summary>
        /// call URL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// always trust web server
        /// </summary>
        public bool AlwaysTrust { get; set; }

        /// <summary>
        /// set if using HTTP GET
        /// </summary>
        public bool DoGet { get; set; }

        /// <summary>
        /// List of public keys used to certify trusted servers.
        /// </summary>
        public List<string> ServerCertificatePublicKey { get; set; }

        /// <summary>
        /// Accepted Certificate,Intermediate Certificate, or Root Certificate public keys for a server
        /// </summary>
        public talrarelCafeWebService()
        {
            // Stores a reference to the configured list, so changes made to that list are seen
            // here.
            ServerCertificatePublicKey = talrarelConfigurations.CertificateAuthorityPublicKeys;
        }

        /// <summary>
        /// Error log message
        /// </summary>
        private string sErrorLog = string.Empty;

        /// <summary>
        /// URL before appending parameters
        /// </summary>
        private string sRawURL = string.Empty;

        /// <summary>
        /// Send web request async
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<talrarelWebResponse<T>> SendWebRequestAsync(System.Collections.Generic.Dictionary<string, string> Params)
        {
            // Every return path, including both catch blocks, hands back this object; failures
            // carry IsSuccess false and usually an ErrorMessage.
            talrarelWebResponse<T> webResponse = new talrarelWebResponse<T>();

            string sWebResponse = string.Empty;
            // A copy of the request URL without the password parameter, used only in error text.
            string sURLWithoutPassword = string.Empty;

            HttpResponseMessage responseMessage;
            WebServiceCalls webServiceCalls;

            long lHandle;

            talrarelCafeWebResponse talrarelCafeWebResponse = null;
            
            try
            {
                if (!string.IsNullOrWhiteSpace(Url))
                {
                    // sRawURL keeps the URL before parameters are added; the pinning check
                    // receives it and reduces it to scheme, host and port.
                    sRawURL = Url;
                    string sRequestURL = Url;

                    // The query is built by hand, each pair prefixed by an ampersand and its value
                    // added unchanged. Example: Params user=a and password=p give
                    // Url?&user=a&password=p and the masked copy Url?&user=a; the password key
                    // matches in any letter case. With no parameters the URL is used untrimmed. A
                    // null Params throws here and ends in the general catch.
                    if (Params.Count > 0)
                    {
                        sRequestURL = Url.Trim() + "?";
                        sURLWithoutPassword = sRequestURL;
                    }
                    foreach (var item in Params)
                    {
                        sRequestURL += "&" + item.Key + "=" + item.Value;
                        if (item.Key.ToLower() != "password")
                        {
                            sURLWithoutPassword += "&" + item.Key + "=" + item.Value;
                        }
                    }

                    // Created on first use and reused by later calls on the same instance.
                    if (dalWebServiceCalls == null)
                    {
                        dalWebServiceCalls = new talrarelWebServiceCallsDAL();
                    }

                    webServiceCalls = new WebServiceCalls();

                    // An empty WebServiceCalls row is saved and its id is resolved to a handle
                    // time kept in dtHandle. After the response arrives, the call only counts if
                    // HandleExists still finds that handle; otherwise it returns Session Expired.
                    lHandle = dalWebServiceCalls.Save(webServiceCalls,true);

                    dtHandle = dalWebServiceCalls.GetHandle(lHandle);

                    // With pinning enabled, the certificate is checked before any token work or
                    // request. Root-only comparison is off, so any key in the chain can match, and
                    // AlwaysTrust makes the Android check accept the server.
                    if (talrarelConfigurations.IsCertificatePinningEnabled)
                    {
                        if (!(await talrarelCertificatePinning.IsCertificateValid(sRawURL, ServerCertificatePublicKey, false, AlwaysTrust)))
                        {
                            webResponse.IsSuccess = false;
                            // On failure the pinning ErrorMessage is returned, which is empty when
                            // the check stopped early, for instance on an empty key list.
                            webResponse.RawResponse = talrarelCertificatePinning.ErrorMessage;
                            webResponse.ErrorMessage = talrarelCertificatePinning.ErrorMessage;
                            return webResponse;
                        }
                    }

                    // Token refresh applies only to one-login sessions that hold a refresh token.
                    if (talrarelSession.IsCaldanexOneLogin && !string.IsNullOrWhiteSpace(talrarelSession.Refresh_Token))
                    {
                        // Refreshes when no end time is known or when it is at most five minutes
                        // from now in UTC. Example: an end time of 10:03 at 10:00 gives 10:03 <=
                        // 10:05, so the token is refreshed.
                        if (talrarelSession.Access_Token_End_Time == null || talrarelSession.Access_Token_End_Time != null && talrarelSession.Access_Token_End_Time <= DateTime.UtcNow.AddMinutes(5) || talrarelSession.Access_Token_End_Time == null)
                        {
                            talrarelCaldanexOneService talrarelCaldanexOneService = new talrarelCaldanexOneService();

                            Dictionary<string, string> retDict;
                            
                            // Elevate logins use their own refresh call keyed by company code;
                            // other logins request a new token with grant type refresh_token for
                            // the session's domain and tenant.
                            if (talrarelSession.IsElevateLogin)
                            {
                                retDict = await talrarelCaldanexOneService.GetElevateRefreshToken(talrarelSession.CompanyCode, talrarelSession.Refresh_Token);
                            }
                            else
                            {
                                retDict = await talrarelCaldanexOneService.GetToken(talrarelSession.DomainName, talrarelSession.TenantName, talrarelConfigurations.HasShortRefreshTokenLifespan, "refresh_token", talrarelSession.Refresh_Token, "");
                            }

                            if (retDict != null && retDict.Count > 0)
                            {
                                // Success is recognized by a refresh_token key; the id and access
                                // tokens are replaced only when present, so missing ones keep
                                // their old values.
                                if (retDict.ContainsKey("refresh_token"))
                                {
                                    if (retDict.ContainsKey("id_token"))
                                    {
                                        talrarelSession.ID_Token = retDict["id_token"];
                                    }

                                    if (retDict.ContainsKey("access_token"))
                                    {
                                        talrarelSession.Access_Token = retDict["access_token"];
                                    }

                                    if (retDict.ContainsKey("refresh_token"))
                                    {
                                        talrarelSession.Refresh_Token = retDict["refresh_token"];
                                    }

                                    // nbf and exp are Unix seconds, turned into DateTime values on
                                    // the UTC clock to match the UtcNow comparison above. Parsing
                                    // failures, such as an access token that is not a JWT or that
                                    // lacks those claims, are ignored and the previous times stay,
                                    // so the next call may refresh again.
                                    try
                                    {
                                        JwtSecurityToken accessToken;

                                        accessToken = (JwtSecurityToken)new JwtSecurityTokenHandler().ReadToken(talrarelSession.Access_Token);

                                        talrarelSession.Access_Token_Start_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(accessToken.Claims.First(claim => claim.Type == "nbf").Value)).DateTime;
                                        talrarelSession.Access_Token_End_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(accessToken.Claims.First(claim => claim.Type == "exp").Value)).DateTime;
                                    }
                                    catch
                                    {
                                    }

                                    talrarelLoginInfoDAL talrarelLoginInfoDAL = new talrarelLoginInfoDAL();

                                    // The refreshed tokens and times are also written to the
                                    // stored login record for the session's email; nothing is
                                    // saved when no record exists.
                                    LoginInfo loginInfo = talrarelLoginInfoDAL.GetLoginInfoByUser(talrarelSession.UserEmail);
                                    if (loginInfo != null)
                                    {
                                        loginInfo.ID_Token = talrarelSession.ID_Token;
                                        loginInfo.Access_Token = talrarelSession.Access_Token;
                                        loginInfo.Access_Token_Start_Time = talrarelSession.Access_Token_Start_Time;
                                        loginInfo.Access_Token_End_Time = talrarelSession.Access_Token_End_Time;
                                        loginInfo.Refresh_Token = talrarelSession.Refresh_Token;

                                        talrarelLoginInfoDAL.Save(loginInfo, true);
                                    }
                                }
                                else if (retDict.ContainsKey("Error"))
                                {
                                    webResponse.IsSuccess = false;
                                    webResponse.RawResponse = retDict["Error"];
                                    webResponse.ErrorMessage = retDict["Error"];
                                    talrarelDatabaseLogging.LogMessage(retDict["Error"], talrarelDatabaseLogging.talrarelLogType.ERROR);
                                    return webResponse;
                                }
                            }
                        }
                    }

                    // A fresh handler and client are created for each call and disposed when it
                    // ends; the handler is limited to TLS 1.2.
                    using (var clientHandler = new HttpClientHandler { SslProtocols = System.Security.Authentication.SslProtocols.Tls12})
                    {
                        using (HttpClient clientHttp = new HttpClient(clientHandler))
                        {
                            // The client is registered in the shared talrarelWebUtils.HttpClients
                            // list when that list exists, without duplicates.
                            if (talrarelWebUtils.HttpClients != null && !talrarelWebUtils.HttpClients.Contains(clientHttp))
                            {
                                talrarelWebUtils.HttpClients.Add(clientHttp);
                            }

                            // Parameters always travel in the query string; POST sends an empty
                            // string body.
                            if (DoGet)
                            {
                                responseMessage = await clientHttp.GetAsync(sRequestURL);
                            }
                            else
                            {
                                responseMessage = await clientHttp.PostAsync(sRequestURL, new StringContent(""));
                            }

                            // Saved before any early return so later error text can include the
                            // status.
                            webResponse.StatusCode = responseMessage.StatusCode;

                            // Checked after the response arrives, so a handle that disappeared
                            // during the call discards the reply, whatever its status.
                            if (!dalWebServiceCalls.HandleExists(dtHandle))
                            {
                                webResponse.IsSuccess = false;
                                webResponse.ErrorMessage = "Session Expired.";
                                return webResponse;
                            }

                            // Return byte[] if type is object
                            if (typeof(T) == typeof(object))
                            {
                                // This branch does not look at the status code: the body bytes are
                                // returned with IsSuccess true, cast through object to T.
                                byte[] Data = await responseMessage.Content.ReadAsByteArrayAsync();

                                webResponse.IsSuccess = true;
                                webResponse.RawResponse = Data.ToString();
                                webResponse.Response = (T)(object)Data;

                                return webResponse;
                            }
                            else
                            {
                                sWebResponse = await responseMessage.Content.ReadAsStringAsync();

                                // Only these statuses get fixed messages before the body is
                                // inspected; any other status, such as 409, falls through to the
                                // JSON checks below.
                                switch (responseMessage.StatusCode)
                                {
                                    case HttpStatusCode.BadRequest:

                                        webResponse.IsSuccess = false;
                                        webResponse.RawResponse = sWebResponse;
                                        webResponse.ErrorMessage = responseMessage.ReasonPhrase;

                                        return webResponse;

                                    case HttpStatusCode.Unauthorized:
                                    case HttpStatusCode.Forbidden:

                                        webResponse.IsSuccess = false;
                                        webResponse.RawResponse = sWebResponse;
                                        webResponse.ErrorMessage = "Access Denied. Invalid username or password.";

                                        return webResponse;

                                    case HttpStatusCode.NotFound:

                                        webResponse.IsSuccess = false;
                                        webResponse.RawResponse = sWebResponse;
                                        webResponse.ErrorMessage = "Website not found.";

                                        return webResponse;

                                    case HttpStatusCode.InternalServerError:
                                    case HttpStatusCode.ServiceUnavailable:

                                        webResponse.IsSuccess = false;
                                        webResponse.RawResponse = sWebResponse;
                                        webResponse.ErrorMessage = "Website is unavailable.";

                                        return webResponse;
                                }

                                // Matched as raw text, including the single space after the colon,
                                // so only bodies formatted that way take this branch; the message
                                // comes from the body's Message field.
                                if (sWebResponse.Contains("\"status\": \"Error\""))
                                {
                                    var definitionStatusError = new { status = "" , Message = "" };
                                    var objStatusError = JsonConvert.DeserializeAnonymousType(sWebResponse, definitionStatusError);

                                    webResponse.IsSuccess = false;
                                    webResponse.RawResponse = sWebResponse;
                                    webResponse.ErrorMessage = objStatusError.Message;

                                    return webResponse;
                                }

                                // This branch expects a JSON array of objects with an Error field
                                // and takes the first one's text; an empty array leaves
                                // ErrorMessage unset. A body that is a JSON object instead makes
                                // the deserializer throw, and the general catch reports it.
                                if (sWebResponse.Contains("\"Error\":"))
                                {
                                    var definitionError = new[] { new { Error = "" } };
                                    var objError = JsonConvert.DeserializeAnonymousType(sWebResponse, definitionError);

                                    webResponse.IsSuccess = false;
                                    webResponse.RawResponse = sWebResponse;

                                    if (objError.Length > 0)
                                    {
                                        webResponse.ErrorMessage = objError[0].Error;
                                    }
                                    
                                    return webResponse;
                                }

                                // Remaining bodies must hold Status and Message. Status is
                                // compared case-insensitively, so Success passes, and any other
                                // value returns Message as the error text.
                                talrarelCafeWebResponse = NewtonsoftUtil<talrarelCafeWebResponse>.DeserializeObject(sWebResponse);

                                if (talrarelCafeWebResponse.Status.ToLower() != "success")
                                {
                                    webResponse.IsSuccess = false;
                                    webResponse.RawResponse = sWebResponse;
                                    webResponse.ErrorMessage = talrarelCafeWebResponse.Message.ToString();

                                    return webResponse;
                                }

                                // Even with a success Status, a non-2xx code fails with the status
                                // name as the message, for example Conflict for 409.
                                if (responseMessage.IsSuccessStatusCode)
                                {
                                    webResponse.IsSuccess = true;
                                    webResponse.RawResponse = sWebResponse;
                                    webResponse.Response = talrarelCafeWebResponse.Message;

                                    return webResponse;
                                }
                                else
                                {
                                    webResponse.IsSuccess = false;
                                    webResponse.RawResponse = sWebResponse;
                                    webResponse.ErrorMessage = responseMessage.StatusCode.ToString();

                                    return webResponse;
                                }
                            }
                        }
                    }
                }

                // Reached only when Url is null, empty or whitespace.
                webResponse.IsSuccess = false;
                webResponse.ErrorMessage = "Invalid URL.";
                
                return webResponse;
            }
            catch (System.Threading.Tasks.TaskCanceledException TaskCanceledException)
            {
                webResponse.IsSuccess = false;
                webResponse.RawResponse = sWebResponse;

                // When the exception's token reports no cancellation request, the user gets the
                // timeout message. Otherwise a detailed message is built from the exception texts,
                // the recorded status code and the masked URL.
                if (!TaskCanceledException.CancellationToken.IsCancellationRequested)
                {
                    webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
                }
                else
                {
                    if (TaskCanceledException.Message != null)
                    {
                        // The detail text is kept in the instance field sErrorLog, which this
                        // assignment restarts for each failure.
                        sErrorLog = "Task Canceled Exception. Error: " + TaskCanceledException.Message + ". ";
                    }

                    if (TaskCanceledException.InnerException != null && TaskCanceledException.InnerException.Message != null)
                    {
                        sErrorLog += "Inner Error: " + TaskCanceledException.InnerException.Message + ". ";
                    }

                    if (webResponse != null)
                    {
                        sErrorLog += "HTTP Status Code: " + webResponse.StatusCode.ToString() + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(sURLWithoutPassword))
                    {
                        sErrorLog += "URL: " + sURLWithoutPassword + ". ";
                    }

                    webResponse.ErrorMessage = sErrorLog;
                }
                return webResponse;
            }
            catch (System.Exception Exception)
            {
                webResponse.IsSuccess = false;
                webResponse.RawResponse = sWebResponse;

                // The messages of the exception and of its direct inner exception are lowercased
                // and searched for connectivity phrases; deeper inner exceptions are not examined.
                // This group is tested first, so a text holding both connection refused and
                // timeout gets the network message.
                if (Exception.Message.ToLower().Contains("nameresolutionfailure") ||
                    Exception.Message.ToLower().Contains("network is unreachable") ||
                    Exception.Message.ToLower().Contains("network subsystem is down") ||
                    Exception.Message.ToLower().Contains("connection refused") ||
                    Exception.Message.ToLower().Contains("connectfailure") ||
                    Exception.Message.ToLower().Contains("unable to read data from the transport connection") ||
                    Exception.Message.ToLower().Contains("connection reset by peer") ||
                    Exception.Message.ToLower().Contains("network connection was lost") ||
                    Exception.Message.ToLower().Contains("unable to resolve host") ||
                    Exception.Message.ToLower().Contains("internet connection appears to be offline") ||
                    Exception.Message.ToLower().Contains("software caused connection abort") ||
                    Exception.Message.ToLower().Contains("hostname could not be found") ||
                    Exception.Message.ToLower().Contains("failed to connect") ||
                    Exception.Message.ToLower().Contains("socket closed") ||
                    Exception.Message.ToLower().Contains("unexpected end of stream on connection") ||
                    Exception.Message.ToLower().Contains("no such host is known") ||
                    Exception.Message.ToLower().Contains("unable to connect to the server")
                    ||
                    (Exception.InnerException != null && 
                        (Exception.InnerException.Message.ToLower().Contains("nameresolutionfailure") ||
                        Exception.InnerException.Message.ToLower().Contains("network is unreachable") ||
                        Exception.InnerException.Message.ToLower().Contains("network subsystem is down") ||
                        Exception.InnerException.Message.ToLower().Contains("connection refused") ||
                        Exception.InnerException.Message.ToLower().Contains("connectfailure") ||
                        Exception.InnerException.Message.ToLower().Contains("unable to read data from the transport connection") ||
                        Exception.InnerException.Message.ToLower().Contains("connection reset by peer") ||
                        Exception.InnerException.Message.ToLower().Contains("network connection was lost") ||
                        Exception.InnerException.Message.ToLower().Contains("unable to resolve host") ||
                        Exception.InnerException.Message.ToLower().Contains("internet connection appears to be offline") ||
                        Exception.InnerException.Message.ToLower().Contains("software caused connection abort") ||
                        Exception.InnerException.Message.ToLower().Contains("hostname could not be found") ||
                        Exception.InnerException.Message.ToLower().Contains("failed to connect") ||
                        Exception.InnerException.Message.ToLower().Contains("socket closed") ||
                        Exception.InnerException.Message.ToLower().Contains("unexpected end of stream on connection") ||
                        Exception.InnerException.Message.ToLower().Contains("no such host is known") ||
                        Exception.InnerException.Message.ToLower().Contains("unable to connect to the server"))
                    ))
                {
                    webResponse.ErrorMessage = "Unable to connect to the server. Please check your network connection.";
                }
                else if (Exception.Message.ToLower().Contains("operation has timed out") ||
                    Exception.Message.ToLower().Contains("connection timed out") ||
                    Exception.Message.ToLower().Contains("operation was canceled") ||
                    Exception.Message.ToLower().Contains("timeout") ||
                    Exception.Message.ToLower().Contains("task was canceled") ||
                    Exception.Message.ToLower().Contains("read timed out")
                    ||
                    (Exception.InnerException != null && 
                        (Exception.InnerException.Message.ToLower().Contains("operation has timed out") ||
                        Exception.InnerException.Message.ToLower().Contains("connection timed out") ||
                        Exception.InnerException.Message.ToLower().Contains("operation was canceled") ||
                        Exception.InnerException.Message.ToLower().Contains("timeout") ||
                        Exception.InnerException.Message.ToLower().Contains("task was canceled") ||
                        Exception.InnerException.Message.ToLower().Contains("read timed out"))
                    ))
                {
                    // Timeout and cancellation phrases map to the same text as the
                    // TaskCanceledException branch; the bare word timeout matches any message
                    // containing it.
                    webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
                }
                else
                {
                    // Anything unmatched gets the same detailed format as the cancellation branch,
                    // starting with Exception instead of Task Canceled Exception.
                    if (Exception.Message != null)
                    {
                        sErrorLog = "Exception. Error: " + Exception.Message + ". ";
                    }

                    if (Exception.InnerException != null && Exception.InnerException.Message != null)
                    {
                        sErrorLog += "Inner Error: " + Exception.InnerException.Message + ". ";
                    }

                    if (webResponse != null)
                    {
                        sErrorLog += "HTTP Status Code: " + webResponse.StatusCode.ToString() + ". ";
                    }

                    if (!string.IsNullOrWhiteSpace(sURLWithoutPassword))
                    {
                        sErrorLog += "URL: " + sURLWithoutPassword + ". ";
                    }

                    webResponse.ErrorMessage = sErrorLog;
                }
                return webResponse;
            }
        }

        /// <summary>
        /// Content for talrarelCafe web response
        /// </summary>
        private class talrarelCafeWebResponse
        {
            /// <summary>
            /// Shape of a normal reply body: Status as text, with Message deserialized as T and
            /// returned as the response.
            /// </summary>
            public string Status { get; set; }
            public T Message { get; set; }
        }
    }
}
