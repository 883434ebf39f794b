using Android.Content;
using Android.Graphics;
using Android.Text;
using System;
using System.ComponentModel;
using System.Reflection;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Droid.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
[assembly: ExportRenderer(typeof(talrarelLabel), typeof(TALRAREL.Mobile.Droid.talrarelLabelRenderer))]
namespace TALRAREL.Mobile.Droid
{
    /// <summary>
    /// Android renderer for talrarelLabel. It sets the accessibility description and a custom
    /// typeface loaded from an asset when the element is attached, and again after each relevant
    /// property change. For formatted text, the Xamarin font spans are swapped for the custom
    /// typeface span so each run keeps its own font. Font errors are swallowed and the label keeps
    /// its previous appearance.
    /// </summary>
    public class talrarelLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// Kept so the typeface can be loaded from this context's assets.
        /// </summary>
        private Context context;
        public talrarelLabelRenderer(Context context) : base(context)
        {
            this.context = context;
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            // The cast assumes the element is a talrarelLabel, which matches the type this
            // renderer is exported for.
            var label = (talrarelLabel)Element;
            if (label != null && Control != null)
            {
                SetAccessibilityID(label);
                SetFont(label, Control);
            }
            
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var label = (talrarelLabel)sender;
            if (label != null && Control != null)
            {
                // The accessibility ID is set on every property change, but the font is rebuilt
                // only for the text, font and colour properties listed below.
                SetAccessibilityID(label);
                if (e.PropertyName == Label.FormattedTextProperty.PropertyName ||
                    e.PropertyName == Label.TextProperty.PropertyName ||
                    e.PropertyName == Label.FontAttributesProperty.PropertyName ||
                    e.PropertyName == Label.FontProperty.PropertyName ||
                    e.PropertyName == Label.FontSizeProperty.PropertyName ||
                    e.PropertyName == Label.FontFamilyProperty.PropertyName ||
                    e.PropertyName == Label.TextColorProperty.PropertyName)
                {
                    SetFont(label, Control);
                }
            }
        }
        private void SetAccessibilityID(talrarelLabel label)
        {
            // An empty ID leaves the existing ContentDescription as it was; it is never cleared
            // here.
            if (!String.IsNullOrEmpty(label.AccessibilityID))
            {
                Control.ContentDescription = label.AccessibilityID;
            }
        }

        private void SetFont(talrarelLabel label, Android.Widget.TextView control)
        {
            try
            {
                // FontFamily is used as an asset path; if it is empty, the platform font set by
                // the base renderer stays.
                if (!string.IsNullOrEmpty(label.FontFamily))
                {
                    var myTypeFace = Typeface.CreateFromAsset(context.Assets, label.FontFamily);
                    if (myTypeFace != null)
                    {
                        control.Typeface = myTypeFace;
                        // Bold and Italic together match the combined case; any value without its
                        // own case falls back to Normal.
                        switch (label.FontAttributes)
                        {
                            case FontAttributes.Bold:
                                control.SetTypeface(myTypeFace, TypefaceStyle.Bold);
                                break;
                            case FontAttributes.Italic:
                                control.SetTypeface(myTypeFace, TypefaceStyle.Italic);
                                break;
                            case (FontAttributes.Bold | FontAttributes.Italic):
                                control.SetTypeface(myTypeFace, TypefaceStyle.BoldItalic);
                                break;
                            case FontAttributes.None:
                            default:
                                control.SetTypeface(myTypeFace, TypefaceStyle.Normal);
                                break;
                        }
                        if (label?.FormattedText != null)
                        {
                            Type typeExtension = typeof(FormattedStringExtensions);
                            // FontSpan is a non-public type nested in FormattedStringExtensions,
                            // so it can only be found by reflection; if the lookup fails, the
                            // catch below leaves the text as it was.
                            Type customeInternalSpanType = typeExtension.GetNestedType("FontSpan", BindingFlags.NonPublic);
                            var spannableString = new SpannableString(control.TextFormatted);
                            var spans = spannableString.GetSpans(0, spannableString.ToString().Length, Java.Lang.Class.FromType(customeInternalSpanType));

                            foreach (var span in spans)
                            {
                                var spanStart = spannableString.GetSpanStart(span);
                                var spanEnd = spannableString.GetSpanEnd(span);
                                var spanFlags = spannableString.GetSpanFlags(span);
                                // Each span's Font is read before the span is removed, and the new
                                // typeface span reuses the same start, end and flags, so the
                                // formatted ranges stay the same.
                                var font = (Font)customeInternalSpanType.GetProperty("Font").GetValue(span, null);
                                spannableString.RemoveSpan(span);
                                var typefaceSpan = new talrarelSpanTypeface(context, control,font);
                                spannableString.SetSpan(typefaceSpan, spanStart, spanEnd, spanFlags);
                            }
                            control.TextFormatted = spannableString;
                        }
                    }
                }
            }
            catch
            { }
        }
    }
}
