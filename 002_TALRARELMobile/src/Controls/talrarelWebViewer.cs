using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Web page view drawn by the platform's own web view: loads <see cref="Uri"/>, or else <see cref="HTMLSource"/>,
    /// runs <see cref="JavaScript"/> after each page and reports navigation and closed pop-up windows.
    /// </summary>
    public class talrarelWebViewer : View
    {
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;
        public event EventHandler PopupClosed;

        /// <summary>
        /// GoBack only raises this. With no subscriber, GoBack does nothing.
        /// </summary>
        internal event EventHandler GoBackEventHandler;

        #region Bindable properties
        /// <summary>
        /// Neither property has a change callback, so setting Uri or HTMLSource does nothing by
        /// itself in this class. Both default to an empty string, not null.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: nameof(Uri), returnType: typeof(string), declaringType: typeof(talrarelWebViewer), defaultValue: "");
        public static readonly BindableProperty HTMLSourceProperty = BindableProperty.Create(propertyName: nameof(HTMLSource), returnType: typeof(string), declaringType: typeof(talrarelWebViewer), defaultValue: "");
        #endregion
        #region Normal properties
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public string HTMLSource
        {
            get { return (string)GetValue(HTMLSourceProperty); }
            set { SetValue(HTMLSourceProperty, value); }
        }

        /// <summary>
        /// Load <see cref="HTMLSource"/> with a base URL (so relative links and scripts work).
        /// </summary>
        public bool LoadDataWithBaseURL { get; set; }

        /// <summary>
        /// Script run after each page has loaded.
        /// </summary>
        public string JavaScript { get; set; }

        /// <summary>
        /// A plain property, not a bindable one like talrarelWebView.AccessibilityID, so it cannot
        /// be the target of a binding.
        /// </summary>
        public string AccessibilityID { get; set; }
        #endregion

        #region Methods
        public void GoBack()
        {
            GoBackEventHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// These internal methods are the only places in this class that raise Navigating,
        /// Navigated and PopupClosed.
        /// </summary>
        internal void OnNavigating(WebNavigatingEventArgs args)
        {
            Navigating?.Invoke(this, args);
        }

        internal void OnNavigated(WebNavigatedEventArgs args)
        {
            Navigated?.Invoke(this, args);
        }

        /// <summary>
        /// The caller's sender is passed on rather than this, so PopupClosed handlers may receive
        /// an object other than the viewer.
        /// </summary>
        internal void InitiatePopupClosedEventHandler(object sender)
        {
            PopupClosed?.Invoke(sender, EventArgs.Empty);
        }
        #endregion
    }
}
