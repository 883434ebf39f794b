/*
 * Moves an Elevate login between this app's local store and a platform-provided shared store, as a
 * SharedLoginProfile serialized to JSON. GetSharedLoginInfo reads the shared text and keeps the
 * profile on talrarelApp.sharedLoginProfile. When that profile names a company domain and a
 * database, it also finds or builds a connection profile, makes it the default, and replaces the
 * saved logins with one built from the shared tokens. SaveSharedLoginInfo goes the other way: it
 * fills that same talrarelApp.sharedLoginProfile object from the current session and default
 * profile, then writes it back. Because both methods use that object, any of its values that the
 * save does not assign are written back unchanged after a read.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// The Elevate login shared between the apps of a device (talrarelConfigurations.IsSharedElevateLogin),
    /// read and written through the platform's ISharedLogin as a SharedLoginProfile (JSON).
    /// </summary>
    public static class StorageService
    {
        #region Public Methods

        /// <summary>
        /// Reads the shared login into talrarelApp.sharedLoginProfile and, when it names a company and a database,
        /// makes its profile the default connection profile and its tokens the saved login.
        /// </summary>
        public static async Task GetSharedLoginInfo()
        {
            ISharedLogin sharedLogin = DependencyService.Get<ISharedLogin>();
            // When no ISharedLogin is registered on the platform, the data stays null and the
            // method returns without touching local state.
            string sSharedData = sharedLogin == null ? null : await sharedLogin.ReadSharedElevateLogin();
            if (string.IsNullOrWhiteSpace(sSharedData))
                return;

            SharedLoginProfile shared = NewtonsoftUtil<SharedLoginProfile>.DeserializeObject(sSharedData);
            // The profile is kept even when it lacks a company or a database, so a later
            // SaveSharedLoginInfo starts from this object.
            talrarelApp.sharedLoginProfile = shared;
            if (string.IsNullOrWhiteSpace(shared.ClientDomain) || string.IsNullOrWhiteSpace(shared.UserDatabase))
                return;

            talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
            // An existing profile for the company and database pair is reused as it is; a new
            // Elevate profile is built from the shared values only when none matches.
            ConnectionProfile profile = dalConnectionProfile.GetProfileByCompanyAndDB(shared.ClientDomain, shared.UserDatabase);
            if (profile == null)
            {
                profile = new ConnectionProfile
                {
                    AuthenticationMethod = AuthenticationMethods.CaldanexOne,
                    CompanyCode = shared.ClientDomain,
                    Alias = shared.UserDatabase,
                    DatabaseName = shared.UserDatabase,
                    CredentialName = shared.UserDatabase,
                    RoleName = shared.UserRole,
                    WebShare = string.IsNullOrWhiteSpace(shared.ProductUrl) ? talrarelWebUtils.GetElevateURL(shared.ClientDomain) : shared.ProductUrl,
                    ServerCertificatePublicKey = shared.ProductUrlServerCertificatePublicKey,
                    IsCaldanexOne = shared.IsCaldanexOne,
                    IsElevate = true
                };
            }
            // The profile, new or existing, is saved and then marked as the default, so the next
            // connection uses the shared company.
            dalConnectionProfile.Save(profile, true);
            dalConnectionProfile.SetDefaultProfile(profile);

            talrarelLoginInfoDAL dalLoginInfo = new talrarelLoginInfoDAL();
            // Every saved login is removed first, so the shared login is the only one left
            // afterwards.
            dalLoginInfo.DeleteAll();
            LoginInfo loginInfo = new LoginInfo
            {
                UserName = shared.UserName,
                UserEmail = shared.UserEmail,
                Password = shared.UserPassword,
                RememberMe = true,
                IsCaldanexOneLogin = shared.IsCaldanexOne,
                IsElevateLogin = true,
                CompanyCode = shared.ClientDomain,
                ID_Token = shared.Product_IdToken,
                Access_Token = shared.Product_AccessToken,
                Access_Token_Start_Time = shared.Product_TokenGeneratedOn,
                Refresh_Token = shared.Product_RefreshToken,
                CaldanexOneURL = shared.CaldanexOneUrl,
                ModifiedOn = DateTime.Now
            };
            // The server timestamp is the same local time as ModifiedOn.
            loginInfo.ServerTimeStamp = loginInfo.ModifiedOn;
            dalLoginInfo.Save(loginInfo, true);
        }

        /// <summary>
        /// Writes the current login (session and default profile) as the shared login.
        /// </summary>
        public static Task SaveSharedLoginInfo()
        {
            // Starting from the object loaded by GetSharedLoginInfo keeps whichever of its values
            // this method does not set; without one, a new empty profile is filled.
            SharedLoginProfile shared = talrarelApp.sharedLoginProfile ?? new SharedLoginProfile();
            ConnectionProfile profile = talrarelSession.CurrentProfile;

            shared.ClientDomain = talrarelSession.CompanyCode;
            // The profile-based fields become null when the session has no current profile.
            shared.ProductUrl = profile?.WebShare;
            shared.ProductUrlServerCertificatePublicKey = profile?.ServerCertificatePublicKey;
            shared.IsCaldanexOne = talrarelSession.IsCaldanexOneLogin;
            shared.CaldanexOneUrl = talrarelSession.CaldanexOneURL;
            shared.HasShortRefreshTokenLifespan = talrarelConfigurations.HasShortRefreshTokenLifespan;
            shared.UserEmail = talrarelSession.UserEmail;
            shared.UserName = talrarelSession.UserName;
            shared.UserPassword = talrarelSession.UserPassword;
            shared.UserRole = profile?.RoleName;
            shared.UserDatabase = profile?.DatabaseName;
            // When the session has no token start time, the current UTC time is written instead.
            shared.Product_TokenGeneratedOn = talrarelSession.Access_Token_Start_Time ?? DateTime.UtcNow;
            shared.Product_IdToken = talrarelSession.ID_Token;
            shared.Product_AccessToken = talrarelSession.Access_Token;
            shared.Product_RefreshToken = talrarelSession.Refresh_Token;
            talrarelApp.sharedLoginProfile = shared;

            // The text is written only when an ISharedLogin is registered; the write is not
            // awaited, and the method returns an already completed task.
            DependencyService.Get<ISharedLogin>()?.WriteSharedLoginInfo(NewtonsoftUtil<SharedLoginProfile>.SerializeObject(shared));
            return Task.CompletedTask;
        }

        #endregion
    }
}
