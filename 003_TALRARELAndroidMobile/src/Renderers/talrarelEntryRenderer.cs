/*
 * Renders the shared single-line entry on Android, applying border removal, font size, font, text
 * colour and alignment on first attach. It applies each of these again when the matching property
 * changes. Every setter reads the element's current value and writes it straight to the native
 * EditText.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

using System;
using System.ComponentModel;

using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Droid.Renderers;
using TALRAREL.Mobile.Utils;
using Theme = TALRAREL.Mobile.Utils.Theme;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRendererAttribute(typeof(talrarelBaseEntry), typeof(talrarelEntryRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Kept so font files can be read from the app's assets.
        /// </summary>
        readonly Context context;
        public talrarelEntryRenderer(Context context) : base(context)
        {
            this.context = context;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            talrarelBaseEntry element = (talrarelBaseEntry)e.NewElement;

            // Runs once, on the first attach, after the base class has created the native
            // EditText.
            if (e.OldElement == null && element != null && Control != null)
            {
                // Clearing the background also removes the EditText's default underline.
                if (element.IsBorderLess)
                {
                    Control.Background = null;
                }

                SetFontSize(element);
                SetFontFamily(element);
                SetTextColor(element);

                this.SetControlGravity(element);

                if (!string.IsNullOrEmpty(element.AccessibilityID))
                {
                    this.Control.ContentDescription = element.AccessibilityID;
                }
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The sender is the element raising the change, cast to the shared entry type.
            var element = (talrarelBaseEntry)sender;
            if (element != null && Control != null)
            {
                if (e.PropertyName == "FontSize")
                {
                    SetFontSize(element);
                }
                if (e.PropertyName == "FontFamily")
                {
                    SetFontFamily(element);
                }
                if (e.PropertyName == "TextColor")
                {
                    SetTextColor(element);
                }

                if (e.PropertyName == "HorizontalTextAlignment")
                    SetControlGravity(element);
                // The content description is reapplied on every property change.
                if (Control != null && !string.IsNullOrEmpty(element.AccessibilityID))
                {
                    this.Control.ContentDescription = element.AccessibilityID;
                }
            }
        }

        /// <summary>
        /// Alignment is read from this.Element rather than the parameter. Start and End keep the
        /// text vertically centred, and Center centres it both ways.
        /// </summary>
        private void SetControlGravity(talrarelBaseEntry element)
        {
            if (this.Element.HorizontalTextAlignment == Xamarin.Forms.TextAlignment.Start)
            {
                Control.Gravity = GravityFlags.Start | GravityFlags.CenterVertical;

            }
            else if (this.Element.HorizontalTextAlignment == Xamarin.Forms.TextAlignment.Center)
            {
                Control.Gravity = GravityFlags.Center;
            }
            else if (this.Element.HorizontalTextAlignment == Xamarin.Forms.TextAlignment.End)
            {
                Control.Gravity = GravityFlags.End | GravityFlags.CenterVertical;
            }
        }
        /// <summary>
        /// The size is in device-independent pixels, so 16 means 16 dp whatever the user's font
        /// scale; a size of zero or less keeps the current size.
        /// </summary>
        void SetFontSize(talrarelBaseEntry element)
        {
            if (element.FontSize > 0)
            {
                Control.SetTextSize(ComplexUnitType.Dip, (float)element.FontSize);
            }
        }
        /// <summary>
        /// FontFamily is an asset path. Load failures are swallowed and the current typeface stays.
        /// </summary>
        void SetFontFamily(talrarelBaseEntry element)
        {
            var font = element.FontFamily;

            if (!String.IsNullOrEmpty(font))
            {
                try
                {
                    Typeface tf = Typeface.CreateFromAsset(context.Assets, font);
                    if (tf != null)
                    {
                        Control.Typeface = tf;
                    }
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Disabled entries take the theme's DisabledText colour, and an empty theme value leaves
        /// the colour unchanged.
        /// </summary>
        void SetTextColor(talrarelBaseEntry element)
        {
            if (element.IsEnabled == true)
            {
                Control.SetTextColor(element.TextColor.ToAndroid());
            }
            else
            {
                if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                {
                    Control.SetTextColor(Theme.talrarelStyle.Variables.Colors.DisabledText.GetColor().ToAndroid());
                }
            }
        }
    }
}
