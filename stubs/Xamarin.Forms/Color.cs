// Stand-in for Xamarin.Forms: Color (RGBA, hex parsing, named colours, Default, equality).
using System;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    public readonly struct Color : IEquatable<Color>
    {
        readonly bool _isDefault;

        public Color(double r, double g, double b, double a)
        {
            _isDefault = false;
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
        }
        Color(bool isDefault) { _isDefault = isDefault; R = G = B = A = -1; }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => _isDefault;

        public static Color Default => new Color(true);

        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        // #RGB, #ARGB, #RRGGBB, #AARRGGBB (the # is optional); anything else is Default.
        public static Color FromHex(string hex)
        {
            if (hex == null) return Default;
            hex = hex.Trim().TrimStart('#');
            if (hex.Length < 3 || !int.TryParse(hex.Length > 8 ? "x" : hex.PadLeft(8, '0'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _)) return Default;
            int V(int i, int n) => int.Parse(hex.Substring(i, n), NumberStyles.HexNumber, CultureInfo.InvariantCulture) * (n == 1 ? 17 : 1);
            switch (hex.Length)
            {
                case 3: return FromRgb(V(0, 1), V(1, 1), V(2, 1));
                case 4: return FromRgba(V(1, 1), V(2, 1), V(3, 1), V(0, 1));
                case 6: return FromRgb(V(0, 2), V(2, 2), V(4, 2));
                case 8: return FromRgba(V(2, 2), V(4, 2), V(6, 2), V(0, 2));
                default: return Default;
            }
        }

        // A style setter's text: a hex value or a colour name.
        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#")) return FromHex(s);
            var f = typeof(Color).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null) return (Color)f.GetValue(null);
            if (s.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Default;
            throw new FormatException($"Cannot convert \"{s}\" into Xamarin.Forms.Color");
        }

        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);

        public bool Equals(Color other) => _isDefault == other._isDefault && (_isDefault || (R == other.R && G == other.G && B == other.B && A == other.A));
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(_isDefault, R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        /// <summary>
        /// Xamarin.Forms Color.ToString also appends Hue, Saturation and Luminosity after B, but
        /// this stub prints only A, R, G and B.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}]", A, R, G, B);

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Navy = FromRgb(0, 0, 128);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color DarkGray = FromRgb(169, 169, 169);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color Silver = FromRgb(192, 192, 192);
        public static readonly Color DarkSlateGray = FromRgb(47, 79, 79);
        public static readonly Color CornflowerBlue = FromRgb(100, 149, 237);
    }
}
