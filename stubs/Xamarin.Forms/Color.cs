// Stand-in for Xamarin.Forms: Color (RGBA/HSL arithmetic, hex parsing, named colours).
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
            ToHsl(R, G, B, out double h, out double s, out double l);
            Hue = h; Saturation = s; Luminosity = l;
        }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }
        Color(bool isDefault) { this = default; _isDefault = isDefault; R = G = B = A = Hue = Saturation = Luminosity = -1; }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public double Hue { get; }
        public double Saturation { get; }
        public double Luminosity { get; }
        public bool IsDefault => _isDefault;

        public static Color Default => new Color(true);
        public static Color Accent { get; set; } = FromRgb(0x33, 0xB5, 0xE5);

        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromUint(uint argb) => FromRgba((int)((argb >> 16) & 0xff), (int)((argb >> 8) & 0xff), (int)(argb & 0xff), (int)(argb >> 24));
        public static Color FromHsla(double h, double s, double l, double a = 1)
        {
            FromHsl(Clamp(h), Clamp(s), Clamp(l), out double r, out double g, out double b);
            return new Color(r, g, b, a);
        }

        public static Color FromHex(string hex)
        {
            if (hex == null || hex.Length < 3) return Default;
            hex = hex.Trim().TrimStart('#');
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

        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#")) return FromHex(s);
            var f = typeof(Color).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null) return (Color)f.GetValue(null);
            if (s.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Default;
            throw new FormatException($"Cannot convert \"{s}\" into Xamarin.Forms.Color");
        }

        public string ToHex()
        {
            int C(double v) => (int)Math.Round(v * 255);
            return $"#{C(A):X2}{C(R):X2}{C(G):X2}{C(B):X2}";
        }

        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);
        public Color AddLuminosity(double delta) => FromHsla(Hue, Saturation, Luminosity + delta, A);
        public Color WithHue(double hue) => FromHsla(hue, Saturation, Luminosity, A);
        public Color WithSaturation(double saturation) => FromHsla(Hue, saturation, Luminosity, A);
        public Color WithLuminosity(double luminosity) => FromHsla(Hue, Saturation, luminosity, A);

        public bool Equals(Color other) => _isDefault == other._isDefault && (_isDefault || (R == other.R && G == other.G && B == other.B && A == other.A));
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}, Hue={4}, Saturation={5}, Luminosity={6}]", A, R, G, B, Hue, Saturation, Luminosity);

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        static void ToHsl(double r, double g, double b, out double h, out double s, out double l)
        {
            double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            l = (max + min) / 2; h = s = 0;
            if (max == min) return;
            double d = max - min;
            s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
            if (max == r) h = (g - b) / d + (g < b ? 6 : 0);
            else if (max == g) h = (b - r) / d + 2;
            else h = (r - g) / d + 4;
            h /= 6;
        }

        static void FromHsl(double h, double s, double l, out double r, out double g, out double b)
        {
            if (s == 0) { r = g = b = l; return; }
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s, p = 2 * l - q;
            double T(double t) { if (t < 0) t += 1; if (t > 1) t -= 1; return t < 1 / 6.0 ? p + (q - p) * 6 * t : t < 0.5 ? q : t < 2 / 3.0 ? p + (q - p) * (2 / 3.0 - t) * 6 : p; }
            r = T(h + 1 / 3.0); g = T(h); b = T(h - 1 / 3.0);
        }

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
