/*
 * Checks whether a server presents a certificate chain containing one of a given list of Base64
 * public keys, and leaves the outcome in static properties that the next check overwrites.
 * IsCertificateValid clears that state. On Android it then sends a TLS 1.2 request whose
 * validation callback gathers every chain key, records the root and leaf keys and compares them
 * with the expected list. On iOS it stores the expected keys and flags in internal properties,
 * sends a request through a client from an IHttpClientFactory found with DependencyService, and
 * returns whatever IsLastCertificateValid holds afterwards. Two helpers produce Base64 keys from a
 * live URL or from a certificate file.
 */
namespace TALRAREL.Mobile.Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;

    using Xamarin.Forms;

    using TALRAREL.Mobile.Interfaces;

    public static class talrarelCertificatePinning
    {
        /// <summary>
        /// True if IsCertificateValid last returned true
        /// </summary>
        public static bool IsLastCertificateValid { get; internal set; }

        /// <summary>
        /// Error Message to last IsCertificateValid call
        /// </summary>
        public static string ErrorMessage { get; internal set; }

        /// <summary>
        /// List of all certificate chain public keys if connection was established to web server
        /// </summary>
        public static List<string> AllCertificatePublicKeys { get; internal set; }
         
        /// <summary>
        /// Root Certificate Public Key of web server certificate
        /// </summary>
        public static string RootCertificatePublicKey { get; internal set; }

        /// <summary>
        /// Leaf Certificate Public Key of web server certificate
        /// </summary>
        public static string LeafCertificatePublicKey { get; internal set; }

        /// <summary>
        /// Certificate authority public keys
        /// </summary>
        internal static List<string> CertificateAuthorityPublicKeys { get; set; }

        /// <summary>
        /// Only root comparison.
        /// </summary>
        internal static bool OnlyRootComparison { get; set; }

        /// <summary>
        /// Always trust web server
        /// </summary>
        internal static bool AlwaysTrustServer { get; set; }

        /// <summary>
        /// To be called to validate certificate pinning. 
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="certificateAuthorityPublicKeys"></param>
        /// <param name="onlyRootComparison"></param>
        /// <param name="alwaysTrustServer"></param>
        /// <returns></returns>
        public static async Task<bool> IsCertificateValid(string requestUri, List<string> certificateAuthorityPublicKeys, bool onlyRootComparison = false, bool alwaysTrustServer = false)
        {
            // Declared outside the try so the Android callback can set it and both catch blocks
            // can read it to pick an error message; nothing on the iOS path sets it, so there it
            // stays false.
            bool bIsCertificateValid = false;

            string sHost = string.Empty;

            try
            {
                // Clear every result first, so each early return below reports false with empty
                // keys and an empty ErrorMessage instead of values left from an earlier call.
                IsLastCertificateValid = false;
                ErrorMessage = string.Empty;
                AllCertificatePublicKeys = new List<string>();
                RootCertificatePublicKey = string.Empty;
                LeafCertificatePublicKey = string.Empty;

                // An empty URI, or a null or empty key list, ends the check with false before any
                // network request is made.
                if (string.IsNullOrWhiteSpace(requestUri))
                {
                    IsLastCertificateValid = false;
                    return IsLastCertificateValid;
                }

                if (certificateAuthorityPublicKeys == null || certificateAuthorityPublicKeys.Count == 0)
                {
                    IsLastCertificateValid = false;
                    return IsLastCertificateValid;
                }

                Uri webURL = new Uri(requestUri);
                // Keeps only scheme, host and port and drops path and query, so the request only
                // has to reach the server for its handshake to be checked. A malformed URI throws
                // in the Uri constructor and ends in the general catch.
                sHost = webURL.GetLeftPart(UriPartial.Authority);
                
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // The iOS path compares nothing in this method; it only publishes the expected
                    // keys and flags through internal properties before sending the request.
                    CertificateAuthorityPublicKeys = certificateAuthorityPublicKeys;
                    OnlyRootComparison = onlyRootComparison;
                    AlwaysTrustServer = alwaysTrustServer;

                    IHttpClientFactory httpfactory = Xamarin.Forms.DependencyService.Get<IHttpClientFactory>();
                    
                    if (httpfactory != null)
                    {
                        using (HttpClient http = httpfactory.GetClient())
                        {
                            // The response is ignored; the request exists only to make the client
                            // validate the server certificate.
                            await http.GetAsync(sHost);

                            // This method never sets IsLastCertificateValid to true on iOS, so a
                            // true result here can only come from code that runs during the
                            // request.
                            return IsLastCertificateValid;
                        }
                    }
                    else
                    {
                        // Without a registered factory no request is made and the result is false.
                        IsLastCertificateValid = false;
                        return IsLastCertificateValid;
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    // The callback replaces the default validation, so its return value alone
                    // decides whether the TLS 1.2 connection goes on. It captures the method's
                    // parameters and writes the static result properties.
                    var handler = new HttpClientHandler()
                    {
                        SslProtocols = System.Security.Authentication.SslProtocols.Tls12,
                        ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                        {
                            // Trusting the server skips the policy check and key collection, so
                            // the key properties stay empty while the result is true.
                            if (alwaysTrustServer == true)
                            {
                                IsLastCertificateValid = true;
                                return IsLastCertificateValid;
                            }

                            // Any policy error reported by the platform, such as a name mismatch
                            // or an untrusted chain, rejects the server before pinning, so a
                            // matching key cannot override it.
                            if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
                            {
                                IsLastCertificateValid = false;
                                return IsLastCertificateValid;
                            }

                            if (chain != null)
                            {
                                // If the chain has no elements, try to build it from the server
                                // certificate; a build failure is ignored, the loop below then
                                // runs no times, and only the leaf comparison further down can
                                // still succeed.
                                if (chain.ChainElements == null || chain.ChainElements.Count == 0)
                                {
                                    try
                                    {
                                        chain.Build(certificate);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            
                            // Starts false and turns true at the first element that matches; after
                            // that, later elements are still collected but no longer compared.
                            bIsCertificateValid = false;
                            X509ChainElementEnumerator x509ChainElements = chain.ChainElements.GetEnumerator();
                            
                            while (x509ChainElements.MoveNext())
                            {
                                X509ChainElement x509ChainElement = x509ChainElements.Current;
                                
                                // A key is the Base64 of the certificate's encoded public key
                                // bytes, the same form GetPublicKeyFromPath returns, so expected
                                // entries must use that form.
                                string CertificatePublicKey = Convert.ToBase64String(x509ChainElement.Certificate.PublicKey.EncodedKeyValue.RawData);

                                if (!string.IsNullOrWhiteSpace(CertificatePublicKey))
                                {
                                    // Each key is kept once even if it appears in several
                                    // elements.
                                    if (!AllCertificatePublicKeys.Contains(CertificatePublicKey))
                                    {
                                        AllCertificatePublicKeys.Add(CertificatePublicKey);
                                    }

                                    // An element whose subject equals its issuer is self-signed
                                    // and taken as the root; if several are, the last one wins.
                                    if (x509ChainElement.Certificate.SubjectName.Name == x509ChainElement.Certificate.IssuerName.Name)
                                    {
                                        RootCertificatePublicKey = CertificatePublicKey;
                                    }

                                    if (!bIsCertificateValid)
                                    {
                                        // Root-only mode tests the root key found so far, so it
                                        // can succeed only once a self-signed element has been
                                        // reached. Example: for a chain of leaf, intermediate and
                                        // root, with only the intermediate key expected, this mode
                                        // gives false while the default mode gives true.
                                        if (onlyRootComparison)
                                        {
                                            bIsCertificateValid = certificateAuthorityPublicKeys.Contains(RootCertificatePublicKey);
                                        }
                                        else
                                        {
                                            // Default mode pins to any element of the chain: leaf,
                                            // intermediate or root.
                                            bIsCertificateValid = certificateAuthorityPublicKeys.Contains(CertificatePublicKey);
                                        }
                                    }
                                }
                            }

                            // The leaf key comes from the presented certificate itself rather than
                            // the chain, and is added to the list once.
                            LeafCertificatePublicKey = Convert.ToBase64String(certificate.PublicKey.EncodedKeyValue.RawData);
                            if (!AllCertificatePublicKeys.Contains(LeafCertificatePublicKey))
                            {
                                AllCertificatePublicKeys.Add(LeafCertificatePublicKey);
                            }

                            // The leaf gets a last comparison when no chain element matched, which
                            // covers an empty or unbuilt chain; root-only mode skips it.
                            if (!bIsCertificateValid && !onlyRootComparison && !string.IsNullOrWhiteSpace(LeafCertificatePublicKey))
                            {
                                bIsCertificateValid = certificateAuthorityPublicKeys.Contains(LeafCertificatePublicKey);
                            }

                            // Stored in the static property because the outer method ignores the
                            // HTTP response and returns this value after the request.
                            IsLastCertificateValid = bIsCertificateValid;
                            return IsLastCertificateValid;
                        }
                    };

                    using (HttpClient http = new HttpClient(handler))
                    {
                        // When the callback returns false, GetAsync throws HttpRequestException
                        // and the first catch runs; an accepted handshake returns here even if the
                        // server answers with an error status.
                        await http.GetAsync(sHost);

                        return IsLastCertificateValid;
                    }
                }
                else
                {
                    // Platforms other than iOS and Android get false without a request.
                    IsLastCertificateValid = false;
                    return IsLastCertificateValid;
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                // The local flag tells whether the Android callback accepted the certificate. If
                // it did, the failure came later and is reported as a network issue; otherwise,
                // including every iOS failure, it is reported as failed validation.
                if (!bIsCertificateValid)
                {
                    ErrorMessage = "The server certificate validation failed: potential attack. Exception: " + httpRequestException.Message + ". Inner Exception: " + httpRequestException.InnerException;
                }
                else
                {
                    ErrorMessage = "Other network issues. Exception: " + httpRequestException.Message + ". Inner Exception: " + httpRequestException.InnerException;
                }

                // Returns the stored result rather than the flag used for the message, so a
                // certificate accepted before a later network failure still yields true with
                // ErrorMessage set.
                return IsLastCertificateValid;
            }
            catch (Exception Exception)
            {
                // Catches everything else, including a malformed URI, and uses the same rule to
                // pick the message.
                if (!bIsCertificateValid)
                {
                    ErrorMessage = "The server certificate validation failed: potential attack. Exception: " + Exception.Message + ". Inner Exception: " + Exception.InnerException;
                }
                else
                {
                    ErrorMessage = "Other Exception. Exception: " + Exception.Message + ". Inner Exception: " + Exception.InnerException;
                }

                return IsLastCertificateValid;
            }
        }

        /// <summary>
        /// Gets Base64 encoded Public Key from URL
        /// Throws an exception if connection to server cannot be made
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetPublicKeyFromURL(string url)
        {
            // Tries the full URL first and, on any failure, repeats the same steps against scheme,
            // host and port only; an exception from that second attempt reaches the caller. A new
            // GUID connection group makes the request open its own connection, and closing the
            // group afterwards releases it.
            Uri webURL;
            string ret;
            try
            {
                webURL = new Uri(url);
                ServicePoint objServicePoint = ServicePointManager.FindServicePoint(webURL);
                string connectionGroup = Guid.NewGuid().ToString();

                HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(webURL);
                wreq.ConnectionGroupName = connectionGroup;

                // The body is discarded; only a completed request matters. GetResponse throws
                // WebException for error statuses, so a 404 on the full path sends control to the
                // retry at the site root.
                using (var resp = wreq.GetResponse()) { }

                objServicePoint.CloseConnectionGroup(connectionGroup);

                // Reads the raw key bytes with X509Certificate.GetPublicKey from the certificate
                // the service point holds after the request.
                ret = Convert.ToBase64String(objServicePoint.Certificate.GetPublicKey());
            }
            catch
            {
                // Same steps as above, against the authority part of the URL only.
                webURL = new Uri(url);
                webURL = new Uri(webURL.GetLeftPart(UriPartial.Authority));

                ServicePoint objServicePoint = ServicePointManager.FindServicePoint(webURL);
                string connectionGroup = Guid.NewGuid().ToString();

                HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(webURL);
                wreq.ConnectionGroupName = connectionGroup;

                using (var resp = wreq.GetResponse()) { }

                objServicePoint.CloseConnectionGroup(connectionGroup);

                ret = Convert.ToBase64String(objServicePoint.Certificate.GetPublicKey());
            }
            return ret;
        }

        /// <summary>
        /// Gets Base64 encoded Public Key from file path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetPublicKeyFromPath(string path)
        {
            // Returns an empty string when the file is missing or is not a readable certificate,
            // because every exception is swallowed.
            string ret = "";

            try
            {
                X509Certificate2 x509Certificate2 = new X509Certificate2(File.ReadAllBytes(path));
                // Same key form as the chain comparison in IsCertificateValid, so the result can
                // go straight into an expected key list.
                ret = Convert.ToBase64String(x509Certificate2.PublicKey.EncodedKeyValue.RawData);
            }
            catch
            {

            }
            return ret;
        }
    }
}
