/*
 * Carries an error message to Error handlers; the constructor sets only the message.
 */
using System;

namespace TALRAREL.Mobile.Controls
{
    public class AuthenticatorErrorEventArgs : System.EventArgs
    {
        public string Message { get; private set; }
        public Exception Exception { get; private set; }

        public AuthenticatorErrorEventArgs(string message)
        {
            Message = message;
        }
    }
}
