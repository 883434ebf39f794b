/*
 * Event arguments carrying a settable error message to event handlers.
 */
using System;

namespace TALRAREL.Mobile.Views
{
    public class AuthEventArgs: EventArgs
    {
        /// <summary>
        /// Stays null unless the code raising the event assigns it.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
