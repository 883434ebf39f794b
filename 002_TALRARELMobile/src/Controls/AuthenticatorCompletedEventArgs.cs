/*
 * Carries the outcome of a sign-in to Completed handlers: either the returned property dictionary
 * or a cancellation flag.
 */
using System.Collections.Generic;
using System;

namespace TALRAREL.Mobile.Controls
{
    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public bool IsAuthenticated
        {
            get
            {
                // A cancellation instance leaves Properties null, so it reports false, and an
                // empty dictionary also counts as not authenticated.
                return Properties != null && Properties.Count > 0;
            }
        }

        public bool IsCancelled { get; private set; }

        public Dictionary<string, string> Properties { get; private set; }

        public AuthenticatorCompletedEventArgs(Dictionary<string, string> properties)
        {
            Properties = properties;
        }

        public AuthenticatorCompletedEventArgs(bool isCancelled)
        {
            IsCancelled = isCancelled;
        }
    }
}
