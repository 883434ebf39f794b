/*
 * Generic HTTP caller that builds a query-string URL, records the call through a DAL handle and,
 * if enabled, checks certificate pinning. When the access token is near expiry, it refreshes the
 * session tokens first, then sends a GET or an empty-body POST over TLS 1.2. The reply becomes a
 * talrarelWebResponse<T>: raw bytes when T is object, otherwise the body deserialized from XML,
 * with known status codes and an <Error> element turned into error messages. Each instance keeps
 * the raw URL and call handle of its latest request in fields, and failures are returned in the
 * response rather than thrown.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Authentication;
using System.Net;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using static TALRAREL.Mobile.Utils.talrarelDatabaseLogging;
using TALRAREL.Mobile.Views;
using System.Linq.Expressions;
using Xamarin.Forms;
using Microsoft.CSharp;

namespace TALRAREL.Mobile.Utils
{
    public class talrarelWebXMLService<T>
    {
        /// <summary>
        /// The Url without its query string, passed to the pinning check.
        /// </summary>
        private string sRawURL = string.Empty;
        /// <summary>
        /// Handle of the call record saved at the start of a request, checked again after the
        /// response arrives.
        /// </summary>
        DateTime dtHandle;
        /// <summary>
        /// Created on the first request and reused by later requests on the same instance.
        /// </summary>
        private BaseData.talrarelWebServiceCallsDAL dalWebServiceCalls = null;
        public string Url { get; set; }
        /// <summary>
        /// Passed straight to the pinning check as its trust override.
        /// </summary>
        public bool AlwaysTrust { get; set; }
        /// <summary>
        /// True sends a GET; false sends a POST with an empty body. Parameters go in the query
        /// string either way.
        /// </summary>
        public bool DoGet { get; set; }
        /// <summary>
        /// Defaults to the configured public keys when the instance is created; callers can replace
        /// the list per instance.
        /// </summary>
        public List<string> ServerCertificatePublicKey { get; set; } = TALRAREL.Mobile.BaseApp.talrarelConfigurations.CertificateAuthorityPublicKeys;

        /// <summary>
        /// Params must not be null because its Count is read first, while a null value is sent as
        /// an empty string.
        /// </summary>
        public async Task<talrarelWebResponse<T>> SendWebRequestAsync(Dictionary<string, string> Params)
        {
            talrarelWebResponse<T> xmlResponse = new talrarelWebResponse<T>();
            string sXMLResponse = string.Empty;
            HttpResponseMessage responseMessage;
            try
            {
                if (!string.IsNullOrWhiteSpace(Url))
                {
                    sRawURL = Url;
                    string sRequestUrl = Url;
                    // Add the query string to the url 
                    if (Params.Count > 0)
                    {
                        sRequestUrl = Url.Trim() + "?";
                    }
                    foreach (KeyValuePair<string, string> item in Params)
                    {
                        sRequestUrl = sRequestUrl + "&" + item.Key + "=" + Uri.EscapeDataString(item.Value ?? string.Empty);
                    }

                    if (dalWebServiceCalls == null)
                    {
                        dalWebServiceCalls = new BaseData.talrarelWebServiceCallsDAL();
                    }
                    WebServiceCalls webServiceCalls = new WebServiceCalls();
                    // An empty call record is saved only so its ID can yield the handle checked
                    // after the response.
                    long ID = dalWebServiceCalls.Save(webServiceCalls);
                    dtHandle = dalWebServiceCalls.GetHandle(ID);

                    // Check for certificate pinning
                    if (talrarelConfigurations.IsCertificatePinningEnabled)
                    {
                        // A failed pin check returns before any token refresh or request is made.
                        if (!await talrarelCertificatePinning.IsCertificateValid(sRawURL, ServerCertificatePublicKey, false, AlwaysTrust))
                        {
                            xmlResponse.IsSuccess = false;
                            xmlResponse.RawResponse = talrarelCertificatePinning.ErrorMessage;
                            xmlResponse.ErrorMessage = talrarelCertificatePinning.ErrorMessage;
                            return xmlResponse;
                        }
                    }

                    // Check if the access token is missing or will expire in less than 5 minutes
                    if (talrarelSession.IsCaldanexOneLogin && !string.IsNullOrWhiteSpace(talrarelSession.Refresh_Token))
                    {
                        // A refresh happens when the end time is missing or within five minutes;
                        // for example, with now at 10:00 UTC, an end of 10:04 triggers one and an
                        // end of 10:06 does not.
                        if (talrarelSession.Access_Token_End_Time == null || talrarelSession.Access_Token_End_Time <= DateTime.UtcNow.AddMinutes(5) || talrarelSession.Access_Token_End_Time == null)
                        {
                            Utils.talrarelCaldanexOneService caldanexOneService = new talrarelCaldanexOneService();
                            Dictionary<string, string> dictResponse;
                            // Elevate logins refresh against the company code's host; other logins
                            // use the tenant token endpoint with the refresh grant.
                            if (talrarelSession.IsElevateLogin)
                            {
                                dictResponse = await caldanexOneService.GetElevateRefreshToken(talrarelSession.CompanyCode, talrarelSession.Refresh_Token);
                            }
                            else
                            {
                                dictResponse = await caldanexOneService.GetToken(talrarelSession.DomainName, talrarelSession.TenantName, talrarelConfigurations.HasShortRefreshTokenLifespan, "refresh_token", talrarelSession.Refresh_Token);
                            }

                            if (dictResponse != null && dictResponse.Count > 0)
                            {
                                // Success is recognised by a refresh_token key, and each token is
                                // copied only if it is present.
                                if (dictResponse.ContainsKey("refresh_token"))
                                {
                                    if (dictResponse.ContainsKey("id_token"))
                                        talrarelSession.ID_Token = dictResponse["id_token"];
                                    if (dictResponse.ContainsKey("access_token"))
                                        talrarelSession.Access_Token = dictResponse["access_token"];
                                    if (dictResponse.ContainsKey("refresh_token"))
                                        talrarelSession.Refresh_Token = dictResponse["refresh_token"];

                                    try
                                    {
                                        // Set the start and end time of the access token
                                        JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
                                        // nbf and exp are Unix seconds read as UTC. If the token
                                        // is not a JWT or lacks a claim, the old times stay, so a
                                        // refresh is tried again on the next call if they are near
                                        // expiry.
                                        JwtSecurityToken jsonToken = tokenHandler.ReadToken(talrarelSession.Access_Token) as JwtSecurityToken;
                                        talrarelSession.Access_Token_Start_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(jsonToken.Claims.First(claim => claim.Type == "nbf").Value)).DateTime;
                                        talrarelSession.Access_Token_End_Time = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(jsonToken.Claims.First(claim => claim.Type == "exp").Value)).DateTime;
                                    }
                                    catch { }

                                    // Update the database
                                    BaseData.talrarelLoginInfoDAL loginInfoDAL = new BaseData.talrarelLoginInfoDAL();
                                    // The new tokens are saved to the stored login for the session
                                    // email; nothing is saved if no record exists.
                                    LoginInfo model = loginInfoDAL.GetLoginInfoByUser(talrarelSession.UserEmail);
                                    if (model != null)
                                    {
                                        model.ID_Token = talrarelSession.ID_Token;
                                        model.Access_Token = talrarelSession.Access_Token;
                                        model.Access_Token_Start_Time = talrarelSession.Access_Token_Start_Time;
                                        model.Access_Token_End_Time = talrarelSession.Access_Token_End_Time;
                                        model.Refresh_Token = talrarelSession.Refresh_Token;
                                        loginInfoDAL.Save(model);
                                    }
                                }
                                else if (dictResponse.ContainsKey("Error"))
                                {
                                    // A refresh error ends the call before any request is sent. A
                                    // reply holding neither refresh_token nor Error lets the
                                    // request go ahead with the existing tokens.
                                    xmlResponse.IsSuccess = false;
                                    xmlResponse.RawResponse = dictResponse["Error"];
                                    xmlResponse.ErrorMessage = dictResponse["Error"];

                                    talrarelDatabaseLogging.LogMessage(dictResponse["Error"], talrarelDatabaseLogging.talrarelLogType.ERROR, "", "", "", "");
                                    return xmlResponse;
                                }
                            }
                        }
                    }


                    using HttpClientHandler httpClientHandler = new HttpClientHandler
                    {
                        SslProtocols = SslProtocols.Tls12
                    };

                    using HttpClient clientHttp = new HttpClient(httpClientHandler);
                    // The client is added to the shared list only when that list exists and does
                    // not already hold it.
                    if (talrarelWebUtils.HttpClients != null && !talrarelWebUtils.HttpClients.Contains(clientHttp))
                    {
                        talrarelWebUtils.HttpClients.Add(clientHttp);
                    }
                    if (DoGet)
                    {
                        responseMessage = await clientHttp.GetAsync(sRequestUrl);
                    }
                    else
                    {
                        responseMessage = await clientHttp.PostAsync(sRequestUrl, new StringContent(""));
                    }
                    
                    // The status is stored before the checks below, so even a session-expired
                    // result carries it.
                    xmlResponse.StatusCode = responseMessage.StatusCode;

                    // Check if the call handle still exists
                    if (!dalWebServiceCalls.HandleExists(dtHandle))
                    {
                        xmlResponse.IsSuccess = false;
                        xmlResponse.ErrorMessage = "Session Expired.";
                        return xmlResponse;
                    }
                    else if (typeof(T) == typeof(object))
                    {
                        // The status is not checked in this branch, so IsSuccess is true for any
                        // reply. RawResponse becomes "System.Byte[]", the array's type name, not
                        // the content.
                        var bytes = await responseMessage.Content.ReadAsByteArrayAsync();
                        xmlResponse.IsSuccess = true;
                        xmlResponse.RawResponse = bytes.ToString();
                        xmlResponse.Response = (T)(object)(bytes);
                        return xmlResponse;
                    }
                    else
                    {
                        sXMLResponse = await responseMessage.Content.ReadAsStringAsync();

                        // Statuses 400, 401, 403, 404, 500 and 503 map to fixed results, with only
                        // 400 using the body as its message; all others go to the default case.
                        switch (responseMessage.StatusCode)
                        {
                            case HttpStatusCode.BadRequest: // 400 
                            {
                                xmlResponse.IsSuccess = false;
                                xmlResponse.RawResponse = sXMLResponse;
                                xmlResponse.ErrorMessage = sXMLResponse;
                                break;
                            }
                            case HttpStatusCode.Unauthorized: // 401
                            case HttpStatusCode.Forbidden: // 403
                            {
                                xmlResponse.IsSuccess = false;
                                xmlResponse.RawResponse = sXMLResponse;
                                xmlResponse.ErrorMessage = "Access Denied. Invalid username or password.";
                                break;
                            }
                            case HttpStatusCode.NotFound: // 404
                            {
                                xmlResponse.IsSuccess = false;
                                xmlResponse.RawResponse = sXMLResponse;
                                xmlResponse.ErrorMessage = "Website not found.";
                                break;
                            }
                            case HttpStatusCode.InternalServerError: // 500
                            case HttpStatusCode.ServiceUnavailable: // 503
                            {
                                xmlResponse.IsSuccess = false;
                                xmlResponse.RawResponse = sXMLResponse;
                                xmlResponse.ErrorMessage = "Website is unavailable.";
                                break;
                            }
                            default:
                            {
                                // An <Error> element means failure even with status 200; for
                                // example, "<R><Error>Bad id</Error></R>" gives "Bad id". If
                                // "</Error>" is absent, Substring gets -1 and throws into the
                                // outer catch.
                                if (sXMLResponse.Contains("<Error>"))
                                {
                                    string sErrorMessage = sXMLResponse;
                                    int iErrorIndex = sXMLResponse.IndexOf("<Error>") + "<Error>".Length;
                                    sErrorMessage = sErrorMessage.Substring(iErrorIndex, sErrorMessage.Length - iErrorIndex);
                                    sErrorMessage = sErrorMessage.Substring(0, sErrorMessage.IndexOf("</Error>"));

                                    xmlResponse.IsSuccess = false;
                                    xmlResponse.RawResponse = sXMLResponse;
                                    xmlResponse.ErrorMessage = sErrorMessage;
                                    break;
                                }


                                // Deserialization runs before the status check, so a non-success
                                // body is parsed too. Any other failing status, such as 409,
                                // reports its enum name, here "Conflict".
                                T clsReturn = XMLSerializer<T>.DeserializeObject(sXMLResponse);
                                if (responseMessage.IsSuccessStatusCode)
                                {
                                    xmlResponse.IsSuccess = true;
                                    xmlResponse.RawResponse = sXMLResponse;
                                    xmlResponse.Response = clsReturn;
                                }
                                else
                                {
                                    xmlResponse.IsSuccess = false;
                                    xmlResponse.RawResponse = sXMLResponse;
                                    xmlResponse.ErrorMessage = responseMessage.StatusCode.ToString();
                                }

                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A blank Url creates no call record and sends nothing.
                    xmlResponse.IsSuccess = false;
                    xmlResponse.ErrorMessage = "Invalid URL.";
                }
            }
            catch (Exception ex)
            {
                // RawResponse keeps the body only if it was read before the exception; otherwise
                // it stays empty.
                xmlResponse.IsSuccess = false;
                xmlResponse.ErrorMessage = ex.Message;
                xmlResponse.RawResponse = sXMLResponse;
            }

            return xmlResponse;
        }
    }
}
