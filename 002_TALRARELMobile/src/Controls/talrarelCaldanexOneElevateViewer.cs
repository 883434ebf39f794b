/*
 * Exposes a Xamarin.Forms sign-in view that turns public commands into internal events, and turns
 * results handed back through its internal callbacks into public Completed or Error events.
 * Authorize, ShowProgress, HideProgress and ClearCache each raise a matching internal event with
 * null arguments for subscribers inside the assembly. Those subscribers set RedirectUrl and Url,
 * then report back through OnCompleted, OnCancelled or OnError.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelCaldanexOneElevateViewer : View
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        /// <summary>
        /// These events are raised with null EventArgs, so subscribers must not read the argument.
        /// </summary>
        internal event EventHandler AuthorizeEvent;
        internal event EventHandler ShowProgressEvent;
        internal event EventHandler HideProgressEvent;
        internal event EventHandler ClearCacheEvent;

        #region Bindable properties
		public static readonly BindableProperty AuthorityProperty = BindableProperty.Create(propertyName: nameof(Authority), returnType: typeof(string), declaringType: typeof(talrarelCaldanexOneElevateViewer), defaultValue: "");
		public static readonly BindableProperty RedirectUrlProperty = BindableProperty.Create(propertyName: nameof(RedirectUrl), returnType: typeof(string), declaringType: typeof(talrarelCaldanexOneElevateViewer), defaultValue: "");
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(propertyName: nameof(Url), returnType: typeof(string), declaringType: typeof(talrarelCaldanexOneElevateViewer), defaultValue: "");
		#endregion

		#region Normal properties
		public string Authority
        {
            get { return (string)GetValue(AuthorityProperty); }
            private set { SetValue(AuthorityProperty, value); }
		}

		public string RedirectUrl
        {
            get { return (string)GetValue(RedirectUrlProperty); }
            // Set only from inside the assembly; this view does not derive these URLs itself.
            internal set { SetValue(RedirectUrlProperty, value); }
        }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            internal set { SetValue(UrlProperty, value); }
        }

    	/// <summary>
    	/// Authorize sets this before raising its event, so it is already true when AuthorizeEvent
    	/// handlers run, and it stays set even if no handler is attached.
    	/// </summary>
    	internal bool DoAuthorize { get; set; }

        public string AccessibilityID { get; set; }

		#endregion

		public talrarelCaldanexOneElevateViewer()
		{
		}

        #region Methods
        public void Authorize()
        {
            DoAuthorize = true;
            AuthorizeEvent?.Invoke(this, null);
        }
        public void ShowProgress()
        {
            ShowProgressEvent?.Invoke(this, null);
        }
        public void HideProgress()
        {
            HideProgressEvent?.Invoke(this, null);
        }
        public void ClearCache()
        {
            ClearCacheEvent?.Invoke(this, null);
        }

        internal void OnCompleted(Dictionary<string, string> accountProperties)
        {
            // Nothing is raised, not even Error, unless a Completed handler is attached.
            if (Completed != null)
            {
                if (accountProperties != null && accountProperties.Count > 0)
                {
                    // A dictionary with an "error" key goes to Error with that value, e.g.
                    // error=access_denied raises Error with the message access_denied.
                    if (accountProperties.ContainsKey("error"))
                    {
                        Error?.Invoke(this, new AuthenticatorErrorEventArgs(accountProperties["error"]));
                    }
                    else
                    {
                        Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(accountProperties));
                    }
                }
                else
                {
                    // A null or empty result is reported as a cancellation, the same as
                    // OnCancelled.
                    Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(true));
                }
            }
        }

        internal void OnCancelled()
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(true));
        }

        internal void OnError(string message)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
		}
		#endregion
	}
}
