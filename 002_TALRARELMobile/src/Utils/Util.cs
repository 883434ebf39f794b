using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Shared helpers: theme string parsing (colours, thicknesses, shapes, fonts, enums), input checks,
    /// assembly/device information and the import of a connection profile file.
    /// </summary>
    public static class Util
    {
        #region Theme Values

        /// <summary>
        /// Colour of a theme string: a name ("White"), a hex code ("#RGB", "#RRGGBB", "#AARRGGBB"),
        /// optionally preceded by an opacity in percent ("40%#1A2B3C", "50%Black"). Empty gives Color.Default.
        /// </summary>
        public static Color GetColor(string colorCode)
        {
            if (string.IsNullOrWhiteSpace(colorCode))
                return Color.Default;

            string sColor = colorCode.Trim();
            double dOpacity = 1;
            int iPercent = sColor.IndexOf('%');
            // A '%' at the start is not taken as an opacity prefix, since only a percent with at
            // least one character before it counts.
            if (iPercent > 0)
            {
                // The percent becomes a factor, e.g. "40%#1A2B3C" gives 0.4; a non-numeric prefix
                // throws FormatException.
                dOpacity = double.Parse(sColor.Substring(0, iPercent), CultureInfo.InvariantCulture) / 100;
                sColor = sColor.Substring(iPercent + 1).Trim();
            }

            Color color;
            if (sColor.StartsWith("#"))
            {
                color = Color.FromHex(sColor);
            }
            else
            {
                // Names are looked up among Color's public static fields with case ignored, so
                // "white" and "White" both work; an unknown name gives Color.Default, not an
                // exception.
                FieldInfo namedColor = typeof(Color).GetField(sColor, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (namedColor == null)
                    return Color.Default;
                color = (Color)namedColor.GetValue(null);
            }

            // Only an opacity below 100% changes the colour; 100% or more leaves its alpha as it
            // is.
            return dOpacity < 1 ? color.MultiplyAlpha(dOpacity) : color;
        }

        /// <summary>
        /// Hex code "#RRGGBB" of a colour (the opacity is left out, see GetColor's percent prefix).
        /// </summary>
        public static string HexConverter(Color color)
        {
            // Each channel is 0..1, scaled to a byte, e.g. R = 0.5 gives 128, "80".
            return "#" + ((int)Math.Round(color.R * 255)).ToString("X2") + ((int)Math.Round(color.G * 255)).ToString("X2") + ((int)Math.Round(color.B * 255)).ToString("X2");
        }

        /// <summary>
        /// Thickness of a theme string, its values separated by '.' (or ','): "10" all sides,
        /// "10.5" horizontal.vertical, "10.30.10.10" left.top.right.bottom. Empty gives 0.
        /// </summary>
        public static Thickness GetThickness(string thickness)
        {
            if (string.IsNullOrWhiteSpace(thickness))
                return new Thickness(0);

            // Because '.' separates values, a value cannot carry decimals: "10.5" is two values,
            // not 10.5. Three values, or more than four, throw.
            double[] values = thickness.Split('.', ',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            switch (values.Length)
            {
                case 1:
                    return new Thickness(values[0]);
                case 2:
                    return new Thickness(values[0], values[1]);
                case 4:
                    return new Thickness(values[0], values[1], values[2], values[3]);
                default:
                    throw new FormatException("Invalid thickness: " + thickness);
            }
        }

        /// <summary>
        /// Shape of a theme string ("Circle", "Square"); anything else is Shapes.Default.
        /// </summary>
        public static Shapes GetShape(string shape)
        {
            Shapes result;
            // A null, blank or unknown name gives Shapes.Default rather than an exception.
            return !string.IsNullOrWhiteSpace(shape) && Enum.TryParse(shape.Trim(), true, out result) ? result : Shapes.Default;
        }

        /// <summary>
        /// Font family to set on a control for a theme font file ("FontAwesome.otf"): on Android the asset
        /// file itself (the renderers load it with Typeface.CreateFromAsset), on iOS the font name.
        /// Empty gives null (the platform font).
        /// </summary>
        public static string GetFontFamily(string fontFamily)
        {
            if (string.IsNullOrWhiteSpace(fontFamily))
                return null;

            fontFamily = fontFamily.Trim();
            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS "File.otf#Name" gives "Name"; without '#' the file name without extension
                // is used, e.g. "FontAwesome.otf" gives "FontAwesome".
                int iHash = fontFamily.IndexOf('#');
                return iHash >= 0 ? fontFamily.Substring(iHash + 1) : System.IO.Path.GetFileNameWithoutExtension(fontFamily);
            }

            return fontFamily;
        }

        /// <summary>
        /// Enum value of its name (case ignored); throws when the name is not a value of T.
        /// </summary>
        public static T GetEnum<T>(string value) where T : struct
        {
            // A null value throws before parsing.
            return (T)Enum.Parse(typeof(T), value.Trim(), true);
        }

        #endregion

        #region Checks

        /// <summary>
        /// True for an absolute http or https URL with a host (e.g. https://host/voyager, http://127.0.0.1:5080/voyager).
        /// </summary>
        public static bool IsURLValid(string url)
        {
            Uri uri;
            return !string.IsNullOrWhiteSpace(url)
                && Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && !string.IsNullOrEmpty(uri.Host);
        }

        /// <summary>
        /// True for an e-mail address of the form name@domain.tld.
        /// </summary>
        public static bool IsEmailValid(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
        }

        /// <summary>
        /// True for a phone number of digits, spaces, dots, dashes and brackets, with an optional leading '+'.
        /// </summary>
        public static bool IsPhoneValid(string phone)
        {
            // At least one digit is required, so "+()" or "--" fail.
            return !string.IsNullOrWhiteSpace(phone) && Regex.IsMatch(phone.Trim(), @"^\+?[0-9\s\.\-\(\)]*[0-9][0-9\s\.\-\(\)]*$");
        }

        /// <summary>
        /// True for a number (thousands separators allowed) with at most decimalPlaces decimals.
        /// </summary>
        public static bool IsDecimalNumberValid(string value, string decimalPlaces)
        {
            // decimalPlaces must be an integer string, or this throws. With "2", "1,234.56"
            // passes, "1.234" and ".5" fail, since a digit must stand before the point.
            int iPlaces = int.Parse(decimalPlaces, CultureInfo.InvariantCulture);
            return !string.IsNullOrWhiteSpace(value) && Regex.IsMatch(value.Trim(), @"^[-+]?[0-9,]*[0-9](\.[0-9]{0," + iPlaces + "})?$");
        }

        /// <summary>
        /// The value kept between min and max.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            // When min is greater than max the result is always max.
            return Math.Min(Math.Max(value, min), max);
        }

        #endregion

        #region Assembly And Device

        /// <summary>
        /// Version of the assembly that declares the type.
        /// </summary>
        public static string GetAssemblyVersion(Type type)
        {
            return type.GetTypeInfo().Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Database cipher key made from a seed (hex SHA-256 of the seed).
        /// </summary>
        public static string GetCypherKey(string seed)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // A null seed is hashed as the empty string. The key is always 64 lowercase hex
                // characters.
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(seed ?? "")).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Concrete classes assignable to the type, with a public parameterless constructor, in the type's
        /// assembly and in every loaded assembly that references it (the host app's included).
        /// </summary>
        public static IEnumerable<TypeInfo> GetAllClassesInAssembly(Type type)
        {
            Assembly baseAssembly = type.GetTypeInfo().Assembly;
            string sBaseName = baseAssembly.GetName().Name;

            // Assemblies are matched to the base by simple name only. ToList makes the scan run
            // once, at the call.
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == baseAssembly || a.GetReferencedAssemblies().Any(r => r.Name == sBaseName))
                .SelectMany(a => a.DefinedTypes)
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && type.GetTypeInfo().IsAssignableFrom(t) && t.AsType().GetConstructor(Type.EmptyTypes) != null)
                .ToList();
        }

        /// <summary>
        /// IPv4 address of the device's first active network interface (loopback when there is none).
        /// </summary>
        public static Task<string> GetIPAddressAsync()
        {
            // Only IPv4 addresses count; an interface with only IPv6 addresses is skipped. The
            // work runs synchronously and is returned as a completed task.
            IPAddress address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(u => u.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);

            return Task.FromResult((address ?? IPAddress.Loopback).ToString());
        }

        #endregion

        #region Layout

        /// <summary>
        /// Content of a "processing" popup: a running activity indicator and the message.
        /// </summary>
        public static View GetProcessingLayout(string message)
        {
            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20),
                Spacing = 15
            };

            layout.Children.Add(new ActivityIndicator
            {
                IsRunning = true,
                Color = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Primary),
                VerticalOptions = LayoutOptions.Center
            });

            layout.Children.Add(new talrarelLabel
            {
                Text = message,
                VerticalOptions = LayoutOptions.Center
            });

            return layout;
        }

        /// <summary>
        /// Adds a themed horizontal divider line to the layout.
        /// </summary>
        public static void AddDivider(Layout<View> layout)
        {
            layout.Children.Add(new talrarelBoxView
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
        }

        /// <summary>
        /// Stops a second tap on a button: the button is disabled and enabled again after delay milliseconds
        /// (at once when delay is 0, leaving the caller to disable it for the work that follows).
        /// </summary>
        public static void PreventDoubleClick(View button, int delay = 0)
        {
            button.IsEnabled = false;

            // With no delay the button is enabled again at once.
            if (delay <= 0)
            {
                button.IsEnabled = true;
                return;
            }

            Device.StartTimer(TimeSpan.FromMilliseconds(delay), () =>
            {
                button.IsEnabled = true;
                // Returning false makes the timer fire only once.
                return false;
            });
        }

        #endregion

        #region Profiles

        /// <summary>
        /// Imports the connection profiles of a profile file ({"ConnectionProfiles":[…]}, the QR code's format):
        /// each profile with a valid WebShare (and a credential name when it uses advanced security) that is not
        /// already there is saved; the first one becomes the default profile when there is none.
        /// Returns the number of profiles imported.
        /// </summary>
        public static int ImportProfiles(string profile)
        {
            // The file must have the QR code's shape; a result without a profile list imports
            // nothing.
            var importedData = NewtonsoftUtil<Views.talrarelAddProfileViaQRCode.ScannedProfiles>.DeserializeObject(profile);
            if (importedData == null || importedData.ConnectionProfiles == null)
                return 0;

            talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
            int iImported = 0;

            foreach (ConnectionProfile importedProfile in importedData.ConnectionProfiles)
            {
                if (importedProfile == null || !IsURLValid(importedProfile.WebShare))
                    continue;
                // Advanced security needs a credential name; such a profile without one is
                // skipped.
                if (importedProfile.IsAdvancedSecurity && string.IsNullOrEmpty(importedProfile.CredentialName))
                    continue;
                // The stored profiles are read again for each imported one, so a profile repeated
                // in the same file is saved only once. Duplicates match on WebShare, DatabaseName
                // and Alias, case ignored, with two nulls counting as equal.
                if (dalConnectionProfile.GetAllProfiles().Any(cp =>
                        string.Equals(cp.WebShare, importedProfile.WebShare, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(cp.DatabaseName, importedProfile.DatabaseName, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(cp.Alias, importedProfile.Alias, StringComparison.OrdinalIgnoreCase)))
                    continue;

                importedProfile.ID = 0;
                importedProfile.AuthenticationMethod = AuthenticationMethods.QRCode;
                // Any WebShare URL that holds "plus" in any case is taken as WebSharePlus.
                importedProfile.WebShareType = importedProfile.WebShare.ToLower().Contains("plus") ? WebshareTypes.WebSharePlus : WebshareTypes.WebShare;
                // Checked before each save, so only the first profile saved becomes the default
                // when none existed.
                importedProfile.IsDefault = dalConnectionProfile.GetDefaultProfile() == null;
                dalConnectionProfile.Save(importedProfile, true);
                iImported++;
            }

            return iImported;
        }

        #endregion
    }
}
