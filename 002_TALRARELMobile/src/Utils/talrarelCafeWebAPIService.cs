/*
 * Fetches a collection of T from a URL by handing the request to talrarelWebAPIService, typed to a
 * private envelope whose Response carries the items. The pinning keys and the AlwaysTrust flag are
 * copied onto that inner service. Each call overwrites IsSuccess and ErrorMessage, and a failure
 * or any exception yields null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseApp;
namespace TALRAREL.Mobile.Utils
{
    public class talrarelCafeWebAPIService<T>
    {
        private class talrarelCafeWebResponse
        {
            public ErrorCodeEnum ErrorCode { get; set; }
            public string ErrorMessage { get; set; }
            public string ErrorTrace { get; set; }
            public IEnumerable<T> Response { get; set; }

            public talrarelCafeWebResponse()
            {
                // Defaults to ApplicationError, so an envelope that is never filled in does not
                // read as OK.
                ErrorCode = ErrorCodeEnum.ApplicationError;
                ErrorMessage = "";
                ErrorTrace = "";
                Response = null;
            }
        }

        private enum ErrorCodeEnum
        {
            OK = 0,
            LoginError = 100,
            ApplicationError = 200,
            ParserError = 300,
            ValidationError = 400,
            InvalidParameterError = 500,
            GalmeBexError = 1000,
            EmailError = 1001
        }

        public bool IsSuccess { get; private set; }
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// Starts as the key list held in talrarelConfigurations.
        /// </summary>
        public List<string> ServerCertificatePublicKey { get; set; } = talrarelConfigurations.CertificateAuthorityPublicKeys;
        public bool AlwaysTrust { get; set; } = false;

        public async Task<IEnumerable<T>> SendWebRequestAsync(string URL)
        {
            try
            {
                var cHeaderDict = new Dictionary<string, string>();
                var myService = new talrarelWebAPIService<talrarelCafeWebResponse>("", 0)
                {
                    Url = new Uri(URL),
                    ServerCertificatePublicKey = ServerCertificatePublicKey,
                    AlwaysTrust = AlwaysTrust
                };
                var serviceResponse = await myService.SendWebRequestAsync(cHeaderDict, "", "", null);

                // Success is decided only by the inner service's flag; the envelope's ErrorCode is
                // not checked here.
                if (serviceResponse.IsSuccess)
                {
                    IsSuccess = true;
                    ErrorMessage = "";
                    return serviceResponse.Response.Response;
                }
                else
                {
                    IsSuccess = false;
                    // The inner service's own error detail is replaced by this fixed message.
                    ErrorMessage = "Unknown Error";
                    return null;
                }
            }
            catch (Exception ex)
            {
                IsSuccess = false;
                ErrorMessage = ex.Message;
                return null;
            }
        }
    }
}
