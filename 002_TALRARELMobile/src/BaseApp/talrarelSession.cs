namespace TALRAREL.Mobile.BaseApp;

using System;
using System.Collections.Generic;
using System.Net;
using TALRAREL.Mobile.Models;

/// <summary>
/// All members are static, so one set of values is shared by every page and service for the life of
/// the process, and nothing here synchronizes access. Until assigned, the strings, CurrentProfile
/// and Properties are null and the flags are false, so readers must handle an unset session. The
/// two token times are nullable so that "no token window recorded" can be told apart from a real
/// time. CaldanexOneCookies is the only member given a starting value, an empty CookieCollection,
/// so it can be added to without a null check unless something assigns null to it. Clearing the
/// session means resetting each property one by one, because this class has no single reset member.
/// </summary>
public static class talrarelSession
{
    /// <summary>
    /// Gets or sets the name of the user.
    /// </summary>
    /// <value>
    /// The name of the user.
    /// </value>
    public static string UserName { get; set; }

    /// <summary>
    /// Gets or sets the user email.
    /// </summary>
    /// <value>
    /// The user email.
    /// </value>
    public static string UserEmail { get; set; }

    /// <summary>
    /// Gets or sets the user password.
    /// </summary>
    /// <value>
    /// The user password.
    /// </value>
    public static string UserPassword { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is login valid.
    /// Valid means, user has entered login credentials one time and didn't chave
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is login valid; otherwise, <c>false</c>.
    /// </value>
    public static bool IsLoginValid { get; set; }

    /// <summary>
    /// Gets or sets the current profile.
    /// </summary>
    /// <value>
    /// The current profile.
    /// </value>
    public static ConnectionProfile CurrentProfile { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is caldanex one login.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is caldanex one login; otherwise, <c>false</c>.
    /// </value>
    public static bool IsCaldanexOneLogin { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is elevate login.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is elevate login; otherwise, <c>false</c>.
    /// </value>
    public static bool IsElevateLogin { get; set; }

    /// <summary>
    /// Gets or sets the company code.
    /// </summary>
    /// <value>
    /// The company code.
    /// </value>
    public static string CompanyCode { get; set; }

    /// <summary>
    /// Gets or sets the properties.
    /// </summary>
    /// <value>
    /// The properties.
    /// </value>
    public static List<Property> Properties { get; set; }

    /// <summary>
    /// Gets or sets the name of the domain.
    /// </summary>
    /// <value>
    /// The name of the domain.
    /// </value>
    public static string DomainName { get; set; }

    /// <summary>
    /// Gets or sets the name of the tenant.
    /// </summary>
    /// <value>
    /// The name of the tenant.
    /// </value>
    public static string TenantName { get; set; }

    /// <summary>
    /// Gets or sets the ID_ token.
    /// </summary>
    /// <value>
    /// The ID_ token.
    /// </value>
    public static string ID_Token { get; set; }

    /// <summary>
    /// Gets or sets the access token.
    /// </summary>
    /// <value>
    /// The access token.
    /// </value>
    public static string Access_Token { get; set; }

    /// <summary>
    /// Gets or sets the access token start time.
    /// </summary>
    /// <value>
    /// The access token start time.
    /// </value>
    public static DateTime? Access_Token_Start_Time { get; set; }

    /// <summary>
    /// Gets or sets the access token end time.
    /// </summary>
    /// <value>
    /// The access token end time.
    /// </value>
    public static DateTime? Access_Token_End_Time { get; set; }

    /// <summary>
    /// Gets or sets the refresh token.
    /// </summary>
    /// <value>
    /// The refresh token.
    /// </value>
    public static string Refresh_Token { get; set; }

    /// <summary>
    /// Gets or sets the ip address.
    /// </summary>
    /// <value>
    /// The ip address.
    /// </value>
    public static string IPAddress { get; set; }

    /// <summary>
    /// Gets or sets the CaldanexOne URL.
    /// </summary>
    /// <value>
    /// The CaldanexOne URL.
    /// </value>
    public static string CaldanexOneURL { get; set; }
    /// <summary>
    /// Gets or sets the CaldanexOne cookies.
    /// </summary>
    /// <value>
    /// The CaldanexOne cookies.
    /// </value>
    public static CookieCollection CaldanexOneCookies { get; set; } = new CookieCollection();

}
