// Stand-in for Mono.Android: Android.Graphics (Color, Typeface, Bitmap), Android.Graphics.Drawables, Android.Text (SpannableString with real spans, input types), Android.Text.Method and
// Android.Util (DisplayMetrics of the device: density 2.625 by default, settable; TypedValue unit conversion).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object { }

    /// <summary>An ARGB colour; converts to its packed int as in Xamarin.Android.</summary>
    public struct Color
    {
        readonly int argb;
        public Color(byte r, byte g, byte b, byte a = 255) { argb = (a << 24) | (r << 16) | (g << 8) | b; }

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Red => new Color(255, 0, 0);
        public static Color LightGray => new Color(211, 211, 211);

        public static implicit operator int(Color color) => color.argb;
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public class Paint : Java.Lang.Object
    {
        public float TextSize { get; set; }
        public Typeface SetTypeface(Typeface typeface) => typeface;
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    /// <summary>A font loaded from an asset.</summary>
    public class Typeface : Java.Lang.Object
    {
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            var file = mgr.PathOf(path);
            if (file == null || !System.IO.File.Exists(file)) throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface();
        }

        /// <summary>
        /// The family and style are ignored and a fresh Typeface comes back, whereas Android
        /// derives a typeface of that style from the family.
        /// </summary>
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface();
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }

    /// <summary>The theme's state-dependent background of fields and buttons (the underline of an EditText).</summary>
    public class StateListDrawable : Drawable { }

    public class ColorDrawable : Drawable
    {
        /// <summary>
        /// The colour is dropped, whereas Android's ColorDrawable keeps and draws it.
        /// </summary>
        public ColorDrawable(Color color) { }
    }

    /// <summary>A shape drawable; nothing reads its fill, stroke or corner radius back, so they are not kept.</summary>
    public class GradientDrawable : Drawable
    {
        public void SetColor(int argb) { }
        public void SetStroke(int width, Color color) { }
        public void SetStroke(int width, Color color, float dashWidth, float dashGap) { }
        public void SetCornerRadius(float radius) { }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, TextVariationPassword = 128, TextFlagMultiLine = 131072 }

    [Flags]
    public enum SpanTypes { InclusiveExclusive = 17 }

    public class TextChangedEventArgs : EventArgs { }

    /// <summary>Text with markup objects (spans) over ranges of it.</summary>
    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        sealed class Span { public Java.Lang.Object What; public int Start, End; public SpanTypes Flags; }
        readonly string text;
        readonly List<Span> spans = new List<Span>();

        public SpannableString(string source) { text = source ?? ""; }
        public SpannableString(Java.Lang.ICharSequence source)
        {
            text = source?.ToString() ?? "";
            if (source is SpannableString s)
                spans.AddRange(s.spans.Select(x => new Span { What = x.What, Start = x.Start, End = x.End, Flags = x.Flags }));
        }

        Span Find(Java.Lang.Object what) => spans.FirstOrDefault(s => ReferenceEquals(s.What, what));
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // Android throws Java.Lang.IndexOutOfBoundsException for a bad range; this stub throws
            // the .NET IndexOutOfRangeException.
            if (start < 0 || end > text.Length || start > end) throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") beyond length " + text.Length);
            var span = Find(what);
            if (span == null) spans.Add(span = new Span { What = what });
            span.Start = start; span.End = end; span.Flags = flags;
        }
        public void RemoveSpan(Java.Lang.Object what) { var s = Find(what); if (s != null) spans.Remove(s); }
        public int GetSpanStart(Java.Lang.Object what) => Find(what)?.Start ?? -1;
        public int GetSpanEnd(Java.Lang.Object what) => Find(what)?.End ?? -1;
        public SpanTypes GetSpanFlags(Java.Lang.Object what) => Find(what)?.Flags ?? 0;
        /// <summary>
        /// A span that only touches the range at one end is returned here, while Android leaves it
        /// out when neither the span nor the range is empty.
        /// </summary>
        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class kind) =>
            spans.Where(s => s.Start <= end && s.End >= start && (kind == null || kind.Type.IsInstanceOfType(s.What))).Select(s => s.What).ToArray();

        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => text;
    }
}

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint { }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
        public abstract void UpdateDrawState(TextPaint tp);
    }

    public abstract class MetricAffectingSpan : CharacterStyle
    {
        public abstract void UpdateMeasureState(TextPaint textPaint);
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener { }

    /// <summary>The key listener of an editable text field (an EditText without one can't be typed into).</summary>
    public class TextKeyListener : Java.Lang.Object, IKeyListener { }
}

namespace Android.Util
{
    public enum ComplexUnitType { Dip = 1, Sp = 2, Pt = 3 }

    public enum DisplayMetricsDensity { D420 = 420 }

    /// <summary>The display of the device (device side: all settable). Defaults: 1080x1920 px at 420 dpi (density 2.625).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.D420;
        public float ScaledDensity { get; set; } = 2.625f;
        public float Xdpi { get; set; } = 420f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt: return value * metrics.Xdpi / 72f;
                // Any other unit gives the value back unchanged, while Android does that only for
                // pixels, converts inches and millimetres through Xdpi, and gives 0 for an unknown
                // unit.
                default: return value;
            }
        }
    }
}
