namespace TALRAREL.Mobile.BaseApp;

using System;
using System.Collections.Generic;

using Xamarin.Forms;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;

/// <summary>
/// App-wide static settings. Nullable backing fields stay null until assigned, and their getters
/// supply the default until then.
/// </summary>
public static class talrarelConfigurations
{
    /// <summary>
    /// Used to Log Import CaldanexOne Profiles
    /// </summary>
    internal static List<string> CaldanexOneLogs;

    /// <summary>
    /// Appended to the random database file names generated in talrarelBaseDAL.GetConnection.
    /// </summary>
    internal static string sDatabaseExtension = ".db3";
    /// <summary>
    /// Passed to SQLiteConnectionString each time a connection opens. Existing files were written
    /// under the value in effect then, so changing it alters how their stored DateTime columns are
    /// read.
    /// </summary>
    internal static bool IsDateTimeStoredAsTicks = false;

    /// <summary>
    /// At most one instance. It is created by StartAITask and dropped by StopAITask.
    /// </summary>
    private static talrarelAITask taskAI;

    private static bool? useTALRARELNavigationBar;
    private static bool? applyTheme;

    private static bool? isClientPINSetupEnabled = false;

    /// <summary>
    /// Null means unset; ToastDuration then reads 2.
    /// </summary>
    private static int? toastDuration;

    private static bool? isCaldanexOneSetupEnabled;
    private static bool? isQRCodeSetupEnabled;
    private static bool? isManualSetupEnabled;
    private static bool? isCafeSetupEnabled;

    private static string defaultThemeVariation = "Default";

    /// <summary>
    /// In-memory copy of the stored push setting. It is refreshed by the IsPushNotificationEnabled
    /// getter and by IsUserLoggedIn.
    /// </summary>
    private static bool isPushNotificationEnabled = false;

    internal static bool bIsAndroidFacialRecognitionAvailable = false;

    /// <summary>
    /// Gets or sets a value indicates that if there is a need to import CaldanexOne Profiles.
    /// </summary>
    /// <value>
    ///   <c>true</c> if import caldanex one profiles; otherwise, <c>false</c>.
    /// </value>
    public static bool ImportMultipleProfiles { get; set; } = false;

    /// <summary>
    /// Gets or sets a value indicates that if there is a need to create new database for every profile.
    /// </summary>
    /// <value>
    ///   <c>true</c> if create database by profile; otherwise, <c>false</c>.
    /// </value>
    public static bool CreateDatabaseByProfile { get; set; } = false;

    internal static bool DoImportCaldanexOneProfiles { get; set; }

    /// <summary>
    /// Gets or sets a value indicates that if opening the application need biometric permission.
    /// </summary>
    /// <value>
    ///   <c>true</c> if biometric enabled; otherwise, <c>false</c>.
    /// </value>
    public static bool IsBiometricEnabled { get; set; } = true;

    /// <summary>
    /// Gets or sets Show this location on UI when biometric is required to use
    /// Value Example :  "My Profile > Create PIN"
    /// </summary>
    /// <value>
    /// The biometric setup location.
    /// </value>
    public static string BiometricSetupLocation { get; set; } = "";

    /// <summary>
    /// Gets or sets Show this location on UI when biometric is required to use
    /// Value Example :  "Client PIN"
    /// </summary>
    /// <value>
    /// The biometric display message.
    /// </value>        
    public static string BiometricDisplayMessage { get; set; }

    /// <summary>
    /// Gets or sets the type of the connection profile.
    /// </summary>
    /// <value>
    /// The type of the connection profile.
    /// </value>
    public static ConnectionProfileTypes ConnectionProfileType { get; set; } = ConnectionProfileTypes.Both;

    /// <summary>
    /// Gets or sets a value indicates that use TALRAREL Navigation Bar
    /// true :talrarelNavigation right hamburger icon
    /// false : show system navigation bar if exist
    /// </summary>
    /// <value>
    ///   <c>true</c> if [use talrarel navigation bar]; otherwise, <c>false</c>.
    /// </value>
    public static bool UseTALRARELNavigationBar {
        get {
            // Unset reads as false.
            return useTALRARELNavigationBar ?? false;
        }
        set {
            useTALRARELNavigationBar = value;
        }
    }

    /// <summary>
    /// Gets or sets a value of the default all views elevation
    /// </summary>
    public static float DefaultElevation { get; set; } = 0;

    /// <summary>
    /// Gets or sets a value indicates that theme is applied on all views or not.
    /// </summary>
    /// <value>
    ///   <c>true</c> if apply theme; otherwise, <c>false</c>.
    /// </value>
    public static bool ApplyTheme {
        get {
            // Unset reads as true.
            return applyTheme ?? true;
        }
        set {
            applyTheme = value;
        }
    }

    public static string SettingsThemeFileName { get; set; } = "";

    public static string SettingsVariationThemeName { get; set; } = "";



    /// <summary>
    /// Gets or sets the culture information.
    /// </summary>
    /// <value>
    /// The culture information.
    /// </value>
    public static System.Globalization.CultureInfo CultureInfo { get; set; }

    /// <summary>
    /// Gets or sets the currently displaying page
    /// </summary>
    /// <value>The currently displaying page</value>
    public static talrarelBaseContentPage3 CurrentPage { get; internal set; }

    /// <summary>
    /// Gets or sets the login option.
    /// </summary>
    /// <value>
    /// The login option.
    /// </value>
    public static LoginOptions LoginOption { get; set; }

    /// <summary>
    /// Gets or sets the login expire in days.
    /// After # days, connection profile will be deleted, this  value determines # of days
    /// if zero, login will never expire and credentials won't be deleted
    /// </summary>
    /// <value>
    /// The login expire in days.
    /// </value>
    public static int LoginExpireInDays { get; set; }

    /// <summary>
    /// The app's deep-link scheme (the CaldanexOne sign-in redirect yardione://{client app id}/redirect).
    /// </summary>
    public const string DeepURL = "yardione";

    /// <summary>
    /// Gets or sets the application file directory.
    /// </summary>
    /// <value>
    /// The application file directory.
    /// </value>
    public static string AppFileDir { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is debug mode on.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is debug mode on; otherwise, <c>false</c>.
    /// </value>
    public static bool IsDebugModeON { get; set; }

    /// <summary>
    /// Gets or sets the name of the cafe API key.
    /// </summary>
    /// <value>
    /// The name of the cafe API key.
    /// </value>
    public static string CafeAPIKeyName { get; set; }

    /// <summary>
    /// Gets or sets the cafe API key value.
    /// </summary>
    /// <value>
    /// The cafe API key value.
    /// </value>
    public static string CafeAPIKeyValue { get; set; }

    /// <summary>
    /// Gets or sets the name of the application.
    /// </summary>
    /// <value>
    /// The name of the application.
    /// </value>
    public static string AppName { get; set; }

    /// <summary>
    /// Gets or sets the application version.
    /// </summary>
    /// <value>
    /// The application version.
    /// </value>
    public static string AppVersion { get; set; }

    /// <summary>
    /// Gets or sets the height of the status bar.
    /// Set it only if you used applied different page layout
    /// </summary>
    /// <value>
    /// The height of the status bar.
    /// </value>
    public static int StatusBarHeight { get; internal set; } = 0;

    /// <summary>
    /// Gets or sets the toast duration.
    /// </summary>
    /// <value>
    /// The toast duration.
    /// </value>
    public static int ToastDuration {
        get {
            // Unset reads as 2.
            return toastDuration ?? 2;
        }
        set {
            toastDuration = value;
        }
    }

    /// <summary>
    /// Gets or sets the default country.
    /// </summary>
    /// <value>
    /// The default country.
    /// </value>
    public static string DefaultCountry { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [is country fixed].
    /// </summary>
    /// <value>
    /// <c>true</c> if [is country fixed]; otherwise, <c>false</c>.
    /// </value>
    public static bool IsCountryFixed { get; set; }

    /// <summary>
    /// Gets or sets the records count need to show on each request for Web/Proxy & Q Call
    /// </summary>
    /// <value>
    /// The records per page.
    /// </value>
    public static int RecordsPerPage { get; set; }

    /// <summary>
    /// Gets or sets a value Show CaldanexOne Setup under Welcome page to setup CaldanexOne Profile
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is setup enable; otherwise, <c>false</c>.
    /// </value>
    public static bool IsCaldanexOneSetupEnabled {
        get {
            // Unset reads as true. The same default applies to the QR code, manual and cafe setup
            // flags below.
            return isCaldanexOneSetupEnabled ?? true;
        }
        set {
            isCaldanexOneSetupEnabled = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicates whether [URL setup enable].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [URL setup enable]; otherwise, <c>false</c>.
    /// </value>
    public static bool IsQRCodeSetupEnabled {
        get {
            return isQRCodeSetupEnabled ?? true;
        }
        set {
            isQRCodeSetupEnabled = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicates whether [manual setup enable].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [manual setup enable]; otherwise, <c>false</c>.
    /// </value>
    public static bool IsManualSetupEnabled {
        get {
            return isManualSetupEnabled ?? true;
        }
        set {
            isManualSetupEnabled = value;
        }
    }

    /// <summary>
    /// Gets or sets the is cafe setup enabled.
    /// </summary>
    /// <value>
    /// The is cafe setup enabled.
    /// </value>
    public static bool IsCafeSetupEnabled {
        get {
            return isCafeSetupEnabled ?? true;
        }
        set {
            isCafeSetupEnabled = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [push notification enabled].
    /// </summary>
    /// <value>
    /// <c>true</c> if [push notification enabled]; otherwise, <c>false</c>.
    /// </value>
    public static bool IsPushNotificationEnabled {
        // Every read reloads the stored push setting and caches it in the backing field. When no
        // setting row exists, the last cached value is returned. bool.TryParse sets its out value
        // to false on failure, so a stored value that does not parse reads as disabled.
        get {
            talrarelUserSettingsDAL dal = new();
            UserSettings setting = dal.GetUserSetting(UserSettingType.PushNotification);
            if (setting != null) {
                _ = bool.TryParse(setting.SettingValue, out isPushNotificationEnabled);
            }
            return isPushNotificationEnabled;
        }
        // The backing field is updated before the value is persisted and the page is toggled.
        // bool.ToString writes "True" or "False", which the getter's bool.TryParse reads back.
        set {
            isPushNotificationEnabled = value;

            talrarelUserSettingsDAL dal = new();
            dal.SetUserSetting(UserSettingType.PushNotification, isPushNotificationEnabled.ToString());
            // CurrentPage is null before any page is shown. In that case only the stored setting
            // changes.
            CurrentPage?.TogglePushNotification();
        }
    }

    /// <summary>
    /// Gets or sets the push notification topics.
    /// </summary>
    /// <value>
    /// The push notification topics.
    /// </value>
    public static List<string> PushNotificationTopics { get; set; }

    /// <summary>
    /// Gets or sets the certificate authority public keys.
    /// </summary>
    /// <value>
    /// The certificate authority public keys.
    /// </value>
    public static List<String> CertificateAuthorityPublicKeys { get; set; } = new() { "MIIBCgKCAQEA2uafMzeIrwXUv0xYsMplZbLgO/3+61aqrgZQlzku6MI6d6pZH+fP2VKP5q3j1JIHFCQgVd4ak87kK+Ijgr9M1LmBldby6M5fqeilU61QgdtXlyWItf67XvaJzJgu6kI25p64D4ax1b+PRcDwsXvA7ftrthdi+E3g8S0ViyTTI9YvhMLZnMTk+2iHnq21kpPtItiaxWA3hJHZcF/pLxxn+lw8lGLhB9c6X/cqV1ws/ivt3YQlUC7Tr0Z8GCfYtflyK+njVx0sysAp+0sFLHyhI9c/M4XP6m0QQe0ZEtcgD1/M4RpLtdfTZHQTPbknDNDPHSA6dmQCXN5uLg3dY08HEMWRAAFP", "MIIBCgKCAQEAowS7IqaFANdaUhSehGrMXjWe3FLAdqBsR86iUVbw24Yl7vWWBH6tMN2MAiSq/fZQ4gNsTTdqlpCRKgUKm6n55nyKa0n1aRNlQlge7SQYx2VFrvIPUcBPS4JY1ziWqhcd4oukz5homiikG9w/WEA1+SRSM0Kh8QCq0X/VKspEx5nz2tvgryiK+Jv66MiBDtcY0yTPwY3lFG43nvL0wX7HBZHBFWgYM/WoN+CVAD5vzwW856Lk57UNwl7DRj//Wt8jyTz3DwY0w5aWThBYnEs0VjXAW0W/EfYQJLoQgQl2gjwz104LPgnNzGZgpLjVEyK2cYq//T0ODJtFg27B6ZejTSXUDGFJ", "MIIBCgKCAQEA4jvhEXMlkVZTu8dhYTGPP2iPthEe5yOIkcfOAHNLLBSbVpG8O/oOyPhGF31dnXZfrcEVZUMHcp1kk7/avNlaGpYYYurRn8OiEl61dh2Gfu98EUZT0ecmutj9EnF/Va7ugQk7q31jDDh1p7i2bGoWsC1eQdTNr20U3Pro44G/txQ//DM5effpVSLZCyf5QBNXhy4Y8eic1Znx+OdWPEqQR9H8qF+xvsmCyA0AB65ybz7qDrfOubqk3a5RSVmZurs+mhPDBTmEGpqeHg/o6svLW2RRt9bQPlrC7N/1ojL1rQb/lHpoRLsyzSxuDV15bxggEQoBN0nzPu6heV+pnCVeXxLNBILE", "MIIBCgKCAQEA2g7mmY9Gu+FWbx270FuVZJjfTO/sYuY3jZYBikHo3kTmHp0l8w7mDQgeoSdKdg2xuPIg7gmkBvwmFJrqD5S2PqUORF3J+P5NkBBKYJ4M2kUr2/gwVfBBvuSn2NNjgn8Fd/NB0fBq24DZRdF8GH4HJEyuNmwNtrdLgQnKrQz8PQxq/Xe7OzwUtWvK6YFvn0Ei5B9XQtI2AatmBHmZbLrCcWbPemlHIqbo7mDXE0ZLkzJTMup5RhM2txQMvHwMwimlVMOmUONskI91K3T7jLkGOlSlMhukgc0IEqiCAWhFCjqM9mZm69P2/ujnqBzWH4cYxskOmGTvfW/t1hDnf2WHiuGPSSDN", "MIIBCAKCAQEA3p3X6ldHTiNv03waJZpmpd8/1F9yMSDznFFDmyLns6aag7zpeYU5ZoyxSC/n6poPL65UQVIOFRrrkeELpX6Hu8g0tl76mrmAuQPuE2zgqoZGprZ9IjXK8WJng5o6JHoMUzyELozwM6zqneLWrcn/NDkY0edyMtD+tIAQ6x/jqFOj59c30lGKnoJr7U2gVkC1wSiZWAXuhCD4ZCFZVgBrMYMCApNnStaaxK2bAzzEkoXFCxnrLmtc/EpUzB5/sOU3v5h3cSDubbsE/rFP840zAd63jMy4jXt0gLdphoCP7nYDglO0Xb9bVD+1QDcYOO4Leym5kgx/jVqEu2Z33qffmgXXAo==", "MIIBCgKCAQEAvkCd9G8g2wyZJL2HBD8+VmxAWo0HGx0YA99rTvpvv92RefAaV2eR8UCfAs3FSLSryEXhgGXDJ+aNDFOSePSK4rKSqtSNvgXSu6uwA4Zz2cvX7wYS014zy++XzvSIbL+wsHFHsYyTP7s0d+FVOTlSJzykHMRHAAUtqllsa2FrRAvGl1v393lcK8usnbwN5lHdQyAC/Ql58bftGS6S1Dg2+jDvi8mnnIHbE4QJ9hPZqUkkswi4JaDl9T70yCoRtj/IOkLJPSkqaf8G5w+dtMkoAz+kbR0ozOGKwbIk0czJGHabwZ7KwoZ4Vwmsf0NqrpE7hSJpnO/F6tVAeLxFTwvfmKHPCUVK", "MIICCgKCAgEAkehUktIKVrGsDSTdxc9EZ3SIWhqkcRSwWSM9A8/Z+uaPn8n/SId4k6Ltk3J/mGdGN2s576KULw8/TYqU5AZ+Vic+WDrV5nM26PXu06urjaAMtzxgeSYK9T8G+auw+l+knmRZkzm+oFBwL7+Nf0I9A1ZfdAeX8gmgsqoH3D+HCHRdmzUiojnWgDDQLBvOg2V6Ly8dpgnepcoeIx8i2OxcwPz0aMlvRtXj8A81JQV3GfBGL3cvi3vsqmxiUcaBJMIdM7CtUEv5bE9i6gEIB4Kx5HgYGMDmEfOqj5a4YFddlzims2OlgOux4LZMacbMWg2+xmkHV5x4F4gEHC3Q2Nk3ML1jOzuuP3r/aEcxeUazOBalh7qknQbmHt1Ij0k/FKm+0Yo/8Jie8Hs5bbs5Lza20SBEZheYoEeH3qg44VuvgHtvBsaPICbI75Crln2uTfsLlBi2XGwozP7nWEBOizgJP/kTdbAgb6YIVuBCiUHf9A8DAxHJSi0mfGAgd4zEWIwYQjnO13YxBSo/kRFqIZ7o3OKkcavbqpvPKXuDTZp/gaeytGXkbXyN4jl5NFMeERqs4dhT1Xx/CV370NPPo1QzKv6zVgIFpKERIIGoR+jejfpgQZkfU+UCtVaGYKwg7eiTvpC0N9hXB781HSacDKNe6L02TcmkhJa/g1Btz9qksKIZYqSPKV==", "MIICCgKCAgEAthECix7joXebO9y/lD63ladEKKT3eva0WkvPmha8mP/04Yj7my8Oy2VPQ/ml8gK3zmCtejtVi63tiaCu4ezSzU2qtuKk+CQec6BfsGCv33r+9Fio62qq0LPkTd6CPLOdRtIJb4bZaRsw/AaP480iUJSsK1G49x2cAZDO7ncHp69O1D0NzrhJkbl9y2iN4j+MdEnwinEdmlLU2l8uoUeFZiAVeoMfUCU1gZjxuKglS13d9rwW/uarOMjSG+7WDetyYYUFdmN5cP095poey5Cyk0TVaQ34v8DFf0L1GEGZPS28x9O4yUuSUE+P5NkGmfNf9OE2CyeyXmTgudFhrPr0mfLVYDfxezDD8C1Iatr4QTqE/AV4Een6/Ryhn/v9e/jb30ASpBAMoM0g08RN1ruYBucJE0KAtRaBc7Lz5jAIMdgPkBFoOvqfIMWXGk3sifr73q30l2QYe+vWm1hho676iHE8SNM/1Q2ApeyznxzvljGPoaHiGVe6Hr+wz6N4XcLSxpMmHv9Ng+ngjx2I75KjXmb++bqp/RUaQKGg8f5JQlP3CFqk4kmd1DsPYn5O95rxzWnjAtwCIYLBy4qwEgnzvAFrtsnAZvIyo5zKCYOltk4ueFR42AkPqfeO9NoTpLB/8aEYbqXs6wR43SI1sV9m2z8SGutWqO32mB20aJaGCVUTWlCFVC==", "MIICCgKCAgEAzt79pvvs7BQ0PAcGWmxZ9xk92jeMdZPk1970uAMd0xm7hQ330VSXM2VSUx63roaqTKimh9OgAPbxuFSueN/RGa8g/uL97Tomd+EJq93nfVy3kPd6gDcZJEo0tpRaaNCUaClL/f4sGskloH+Q7fh7krSPPoUKRU0IXEYkdOrVfo1oPpAxsgg3pUDKXfnzkZnBq5akeIv6Z/Ep3VJ9JFJ8QQya2H4mCwbYwPT+sVBVsl2g2GG2aVS4bg5bCbCHa5QEq+FMM6lItwLv5fwqYmpQrDMDiOY4ELCssSsD/j3x2k1eiY/IUE1ELra/vSuqsWBTnsfg+oUA9qFxh1gQBKPF9ffLvUTGVD8thJ6XLYdShYjb6dujrWtw2QcFqQVlx32qHNXAFMEXJPeI+Ay54IZKJedu23b1AVZAJ6LzAn+sEwKO2MS4bQvwWwAA4iH1YKHASdr6Eq5KXeqXyrqrDVa0ZWtegpgqibTvFDenxh1Vh2eTIrN/fml+UBPgZeKf3OwCgUcpHrHNyPmwikyXlPS/u1ifhQ7TQOfc9tjfriWwLY2xpmt93vmddcdYCNyTQFln8Kg8j3qz+w179IsiDarJmanmapWK2q/8ZlYyHc2XkUWzgwXH7RmfJKSLH6Vq2xBXWBf0ncyEI0SuaqRplSfSWVX/9UZikUk9VBMUrwmHgLsAGzKNZN==", "BB9PM4foJYmypA4MslVYDTeoZw0bA8FWUOleqV1rDBNj3p/Qm5pNLKIJi04ozkzN8EW+M/+ekH4KnBNLQGSbN+xwm6kYKkSLKvbtVUNNBsEPrOBIlOPEjyhLKJVUFmzpRf==", "BPN0c6gdx3EzL9z2hLEwm8uImuyUJq5o8uw0t0CaYEQaKQ7o24wYAVcoJP8IwHUTtkauhxtH5XnkoeNiv+onewvdVB+epOFqOvbMGC+hsQBC3ycQefttyLcvU+GXe2Mhdi==", "BLjGedOPbCUOny45GRwDpK6a5TkHCRbKY7G5hviKV8FXzkL6c6H3ZUL/HsEAsm5zDv/HIeUYpKrZcT+o1LnOjB0=", "MIICCgKCAgEAregkc/QUN/ObnitXKByHvty27soWnH521ffxjRl5yuS+3Fos6lPCYPdaqOPsJEN5fCM2YLVdpv/T0xNiCJ1SYzb2HRDnlp+xaG9F9BRvJ9TUqkGnFpDmiP6+JPJ/pBsfJiRafYvGkuVLp9dLljWRh8YBe3aUDPPM8NtjMknqgc1QFRnYgIH87h/LJY98N6OeJ5KvPAc7o13i5kVs8gZQsd9YY41OV+d/gMci5MB3IrYGAnDQhC1ALmLtZxQcX7cgNk8Lm7mJP8kmRGYrgJhAiICvywnf1m6pfPIdqFq3xMq66cqLUpkv91ZqXsdY9UPlUk0YTC0U+4d3kDjK6JKSnA71CCYn0trNHET7uofQjgMug7tJ+IjL2GVcLaUt1vKjmNU6nPaX5K/UhFFmBM1aL7kWnRAeQAT3dlj2le2vNC9fxT8a3blLNqLcHtg+0Zg4EOnSg8xtNQBaByPYdid1II4OX560xkdMPEvO9Z7BbKNQD1+B1F8Dge96ChfBfsAQ/Brp3XJMqRDNzVIJaYbYDzOQ3BNMM0B2mKy5sHOzIHp5emoGdm2xeoAsYTOTfi9OZMrgueHGliSG0PzQsmYuaVB1TikHKpshahz3hp5flB9Jn+c037NdlFhVUcw/99zmLVYZYhAgCdY9/ungpKstEljAvirR1RgKoq+2LRMfC12YTyPVHC=="};

    /// <summary>
    /// Gets or sets a value indicating whether certificate pinning for API calls are enabled.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is certificate pinning enabled]; otherwise, <c>false</c>.
    /// </value>
    public static bool IsCertificatePinningEnabled { get; set; } = false;

    /// <summary>
    /// Gets or sets a value indicating whether the user can add certificate public keys to the safe list.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [allow user to add certificate to safe list]; otherwise, <c>false</c>.
    /// </value>
    public static bool AllowUserToAddCertificateToSafeList { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicates that if application supports short refresh token life span
    /// This value is used when multiple applications share the refresh token
    /// Token should be stored on Keychain/Keyvault to be shared and valid value is in talrarelSession Object
    /// </summary>
    /// <value>
    ///   <c>true</c> if [has short refresh token lifespan]; otherwise, <c>false</c>.
    /// </value>
    public static bool HasShortRefreshTokenLifespan { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicates that if application is an anchor application
    /// Only anchor application can login when multiple applications share same Refresh Token
    /// There should be only one anchor application
    /// </summary>
    /// <value>
    /// <c>true</c> if [is anchor application]; otherwise, <c>false</c>.
    public static bool IsAnchorApp { get; set; } = false;

    /// <summary>
    ///  Gets or sets a value indicates that if login credentials are shared between Anchor and other apps
    ///  Keychain or keyvault needs to be used to retrive the login credentials.
    ///  If App has opted to use shared login credentials, UseSharedLogin API should be called
    /// </summary>
    /// <value>
    /// <c>true</c> if [is shared elevate login]; otherwise, <c>false</c>
    /// </value>
    public static bool IsSharedElevateLogin { get; set; } = false;

    /// <summary>
    ///  Gets or sets value represents the content provider name for the application that used to 
    ///  share login credentials if Anchor and other apps are sharing login information
    /// </summary>
    /// <value>
    /// <c>string value with content provider name if provided by application</c>; otherwise, <c>string empty</c>
    public static string AndroidContentProviderName { get; set; } = "";

    /// <summary>
    /// Gates StartAITask and the AIIndex cleanup done by the talrarelBaseDAL delete methods.
    /// </summary>
    public static bool UseAssistant { get; set; } = false;

    internal static talrarelBaseContentPage3 LoginPage { get; set; }

    /// <summary>
    /// Does nothing unless UseAssistant is true. The existing task is reused, so repeated calls
    /// (one per IsUserLoggedIn read) never create a second task.
    /// </summary>
    internal static void StartAITask()
    {
        if (UseAssistant)
        {
            // TimeSpan(0, 1, 0) is one minute.
            taskAI ??= new talrarelAITask(new TimeSpan(0, 1, 0));
            taskAI.StartTask();
        }
    }

    /// <summary>
    /// Clears the reference so the next StartAITask builds a fresh task. This is harmless when no
    /// task was started.
    /// </summary>
    internal static void StopAITask()
    {
        taskAI?.CancelTask();
        taskAI = null;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [is client PIN setup enabled].
    /// </summary>
    /// <value>
    /// <c>true</c> if [is client PIN setup enabled]; otherwise, <c>false</c>.
    /// </value>
    internal static bool IsClientPINSetupEnabled {
        get {
            // The backing field starts as false rather than null, so this reads false until
            // assigned.
            return isClientPINSetupEnabled ?? true;
        }
        set {
            isClientPINSetupEnabled = value;
        }
    }

    /// <summary>
    /// Gets the CaldanexOne uri.
    /// </summary>
    /// <value>
    /// The caldanex one URI.
    /// </value>
    internal static Uri CaldanexOneURI {
        get {
            return new Uri(
                $"https://{(string.IsNullOrWhiteSpace(talrarelSession.TenantName) ? "sampletenant" : talrarelSession.TenantName)}.{(string.IsNullOrWhiteSpace(talrarelSession.DomainName) ? "login.example" : talrarelSession.DomainName)}"
            );
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is user logged in.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is user logged in; otherwise, <c>false</c>.
    /// </value>
    public static bool IsUserLoggedIn {
        // Reading this property has side effects. When both a default profile and login info
        // exist, it copies them into talrarelSession, refreshes the push-notification cache and
        // calls StartAITask, then returns true. Otherwise it returns false and leaves the session
        // untouched. Each read repeats all of this work.
        get {
            talrarelConnectionProfileDAL dalConnection = new();
            ConnectionProfile cntProfile = dalConnection.GetDefaultProfile();

            talrarelLoginInfoDAL dalLogin = new();
            LoginInfo loginInfo = dalLogin.GetLoginInfo();

            if (cntProfile != null && loginInfo != null)
            {
                // A blank stored user name leaves the session's existing UserName in place. Every
                // other field below is overwritten, even with null.
                if (!string.IsNullOrWhiteSpace(loginInfo.UserName))
                {
                    talrarelSession.UserName = loginInfo.UserName.Trim();
                }

                talrarelSession.UserEmail = loginInfo.UserEmail;
                talrarelSession.UserPassword = loginInfo.Password;
                talrarelSession.IsLoginValid = true;
                talrarelSession.CurrentProfile = cntProfile;
                talrarelSession.IsCaldanexOneLogin = loginInfo.IsCaldanexOneLogin;
                talrarelSession.IsElevateLogin = loginInfo.IsElevateLogin;
                talrarelSession.CompanyCode = loginInfo.CompanyCode;
                talrarelSession.DomainName = loginInfo.DomainName;
                talrarelSession.TenantName = loginInfo.TenantName;
                talrarelSession.ID_Token = loginInfo.ID_Token;
                talrarelSession.Access_Token = loginInfo.Access_Token;
                talrarelSession.Access_Token_Start_Time = loginInfo.Access_Token_Start_Time;
                talrarelSession.Access_Token_End_Time = loginInfo.Access_Token_End_Time;
                talrarelSession.Refresh_Token = loginInfo.Refresh_Token;
                talrarelSession.CaldanexOneURL = loginInfo.CaldanexOneURL;
                talrarelSession.CaldanexOneCookies = loginInfo.CaldanexOneCookies.ToCookieCollection();

                talrarelUserSettingsDAL dal = new();
                UserSettings setting = dal.GetUserSetting(UserSettingType.PushNotification);
                if (setting != null) { _ = bool.TryParse(setting.SettingValue, out isPushNotificationEnabled); }

                // Runs only after the session is filled in, so the task starts with the logged-in
                // user's state.
                StartAITask();
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Gets or sets the default theme variation.
    /// </summary>
    /// <value>
    /// The default theme variation.
    /// </value>
    public static string DefaultThemeVariation {
        get {
            return defaultThemeVariation;
        }
        set {
            // The new variation is stored before SetTheme is called, so that call sees it.
            Theme.IsInitialized = false;
            defaultThemeVariation = value;
            Theme.SetTheme(0, "", "");
        }
    }



    /// <summary>
    /// Gets or sets the height of the keyboard. Only for Android, in sliding pages
    /// </summary>
    /// <value>
    /// The height of the keyboard.
    /// </value>
    public static double KeyboardHeight { get; set; }

    /// <summary>
    /// Initializes the application.
    /// </summary>
    public static void InitializeApp()
    {
        // Database tables will be created here
        talrarelDatabaseUtils.MigrateDB();
    }

}
