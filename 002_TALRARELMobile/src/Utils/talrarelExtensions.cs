using System;
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Extension forms of the Util theme helpers and checks for strings, and the cookie text of LoginInfo.
    /// All are null-safe.
    /// </summary>
    public static class talrarelExtensions
    {
        #region Theme Values

        /// <summary>Colour of a theme string (see Util.GetColor).</summary>
        public static Color GetColor(this string colorCode) => Util.GetColor(colorCode);

        /// <summary>Thickness of a theme string (see Util.GetThickness).</summary>
        public static Thickness GetThickness(this string thickness) => Util.GetThickness(thickness);

        /// <summary>Shape of a theme string (see Util.GetShape).</summary>
        public static Shapes GetShape(this string shape) => Util.GetShape(shape);

        /// <summary>Font family of a theme font file (see Util.GetFontFamily).</summary>
        public static string GetFontFamily(this string fontFamily) => Util.GetFontFamily(fontFamily);

        /// <summary>True for an absolute http or https URL (see Util.IsURLValid).</summary>
        public static bool IsURLValid(this string url) => Util.IsURLValid(url);

        #endregion

        #region Cookies

        /// <summary>
        /// Text of the cookies (JSON) as kept in LoginInfo.CaldanexOneCookies; "" for none.
        /// </summary>
        public static string ToCookieString(this CookieCollection cookies)
        {
            // An empty result reads back through ToCookieCollection as an empty collection.
            if (cookies == null || cookies.Count == 0)
                return "";

            // Cookies are copied into StoredCookie so the JSON holds only these seven fields; any
            // other Cookie property is lost on the round trip.
            List<StoredCookie> list = new List<StoredCookie>();
            foreach (Cookie c in cookies)
            {
                list.Add(new StoredCookie { Name = c.Name, Value = c.Value, Domain = c.Domain, Path = c.Path, Expires = c.Expires, Secure = c.Secure, HttpOnly = c.HttpOnly });
            }

            return NewtonsoftUtil<List<StoredCookie>>.SerializeObject(list);
        }

        /// <summary>
        /// Cookies of a text written by ToCookieString; empty collection for null or "".
        /// </summary>
        public static CookieCollection ToCookieCollection(this string cookies)
        {
            CookieCollection collection = new CookieCollection();
            // Whitespace-only text is treated like null and gives no cookies.
            if (string.IsNullOrWhiteSpace(cookies))
                return collection;

            foreach (StoredCookie c in NewtonsoftUtil<List<StoredCookie>>.DeserializeObject(cookies))
            {
                // System.Net.Cookie takes name, value, path, domain in that order, which is not
                // the order of the StoredCookie fields.
                collection.Add(new Cookie(c.Name, c.Value, c.Path, c.Domain) { Expires = c.Expires, Secure = c.Secure, HttpOnly = c.HttpOnly });
            }

            return collection;
        }

        /// <summary>A cookie as stored in text.</summary>
        private class StoredCookie
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public string Domain { get; set; }
            public string Path { get; set; }
            public DateTime Expires { get; set; }
            public bool Secure { get; set; }
            public bool HttpOnly { get; set; }
        }

        #endregion
    }
}
