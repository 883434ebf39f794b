/*
 * Holds a web call's typed result, raw text and status code, plus a success flag that starts true.
 */
using System.Net;

namespace TALRAREL.Mobile.Utils
{
    public class talrarelWebResponse<T>
    {
        string errorMessage = string.Empty;

        public talrarelWebResponse()
        {
            IsSuccess = true;
        }

        public bool IsSuccess { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public T Response { get; set; }
        public string RawResponse { get; set; }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                // Any assignment, even an empty string, marks the call failed; only setting
                // IsSuccess directly restores true.
                IsSuccess = false;
                errorMessage = value;
            }
        }

    }
}
