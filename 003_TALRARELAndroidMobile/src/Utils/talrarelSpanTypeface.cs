/*
 * Draws and measures formatted text with a Xamarin.Forms Font: both paint callbacks call Apply,
 * which sets a typeface and a size on the TextPaint; the typeface is loaded from an asset font
 * file or taken from the view.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Widget;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Droid.Utils
{
    /// <summary>
    /// Span of a formatted text drawn with a font file from the assets (replaces the Forms font span).
    /// </summary>
    public class talrarelSpanTypeface : MetricAffectingSpan
    {
        readonly Context context;
        readonly TextView textView;
        readonly Font font;

        public talrarelSpanTypeface(Context context, TextView textView, Font font)
        {
            this.context = context;
            this.textView = textView;
            this.font = font;
        }

        public override void UpdateDrawState(TextPaint tp)
        {
            Apply(tp);
        }

        /// <summary>
        /// Measuring with the same settings as drawing keeps the layout matched to the drawn
        /// glyphs.
        /// </summary>
        public override void UpdateMeasureState(TextPaint textPaint)
        {
            Apply(textPaint);
        }

        void Apply(TextPaint paint)
        {
            TypefaceStyle style = TypefaceStyle.Normal;
            // Each test compares the whole flag value, so Bold with Italic maps only to
            // BoldItalic, and None stays Normal.
            if (font.FontAttributes == (FontAttributes.Bold | FontAttributes.Italic))
                style = TypefaceStyle.BoldItalic;
            else if (font.FontAttributes == FontAttributes.Bold)
                style = TypefaceStyle.Bold;
            else if (font.FontAttributes == FontAttributes.Italic)
                style = TypefaceStyle.Italic;

            Typeface typeface = !string.IsNullOrEmpty(font.FontFamily) ? Typeface.CreateFromAsset(context.Assets, font.FontFamily) : textView.Typeface;
            paint.SetTypeface(Typeface.Create(typeface, style));
            // A size of zero or less keeps the paint's size; otherwise 14 sp at a scaled density
            // of 2 gives 28 px.
            if (font.FontSize > 0)
                paint.TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, (float)font.FontSize, textView.Resources.DisplayMetrics);
        }
    }
}
