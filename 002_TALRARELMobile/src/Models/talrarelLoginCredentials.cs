/*
 * A bindable username and password holder that raises PropertyChanged when either value changes.
 * Each setter ignores values that are ordinally equal to the current one, stores null as an empty
 * string, notifies listeners and then reruns CanLogin. CanLogin reads the default connection
 * profile through the data layer on every call.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using TALRAREL.Mobile.BaseData;

using Xamarin.Forms;

namespace TALRAREL.Mobile.Models
{
    class talrarelLoginCredentials : INotifyPropertyChanged
    {
        #region Public Methods

        public event PropertyChangedEventHandler PropertyChanged;

        public string Username
        {
            get => username;
            set
            {
                // The field starts empty and is only assigned value ?? empty, so it is never null
                // and this call cannot throw. Assigning null while the field is already empty
                // still passes this check and raises a notification.
                if (username.Equals(value, StringComparison.Ordinal))
                    return; // Avoid unnecessary updates;

                username = value ?? string.Empty;
                OnPropertyChanged();
                CanLogin();
            }
        }

        public string Password
        {
            get => password;
            set
            {
                if (password.Equals(value, StringComparison.Ordinal))
                    return;
                password = value ?? string.Empty;
                OnPropertyChanged();
                CanLogin();
            }
        }

        #endregion Public Methods      
        #region Internal Methods

        /// <summary>
        /// Returns 0 when a login can proceed, 1 when the username or password is blank, and 2 when
        /// there is no default connection profile. The profile check runs last, so 2 overrides 1.
        /// For example, a blank password with no profile returns 2. The default profile is fetched
        /// even when the fields are blank.
        /// </summary>
        internal int CanLogin()
        {
            ConnectionProfile cp = new talrarelConnectionProfileDAL().GetDefaultProfile();
            int iReturn = 0;
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                iReturn = 1;
            if (cp == null)
                iReturn = 2;
            return iReturn;
        }

        #endregion Internal Methods

        /// <summary>
        /// CallerMemberName fills in "Username" or "Password" when this is called from those
        /// setters.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        string username = string.Empty;
        string password = string.Empty;
    }
}
