/*
 * Renders the shared multi-line editor on Android, adding alignment, text colour, font and a drawn
 * border to the stock EditText. OnElementChanged applies all of these once on first attach,
 * choosing either no background or a GradientDrawable border. OnElementPropertyChanged reapplies
 * alignment, colour and font when those properties change, but the border is built only at attach
 * time.
 */
using Android.Content;
using Android.Graphics.Drawables;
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

[assembly: ExportRendererAttribute(typeof(talrarelBaseEditor), typeof(talrarelEditorRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// Kept so font files can be read from the app's assets.
        /// </summary>
        Context context;
        public talrarelEditorRenderer(Context context) : base(context)
        {
            this.context = context;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            var editor = (talrarelBaseEditor)e.NewElement;

            // Setup runs only on the first attach, after the base class has created the native
            // control.
            if (e.OldElement == null && editor != null && Control != null)
            {
                SetHorizontalTextAlignment(editor);
                // A borderless editor loses the EditText background entirely. Otherwise the border
                // drawable goes on the renderer view itself, around the control.
                if (editor.IsBorderLess)
                {
                    Control.Background = null;
                }
                else
                {
                    this.SetBorder(editor);
                }

                this.SetTextColor(editor);
                this.SetFontFamily(editor);
                if (!string.IsNullOrEmpty(editor.AccessibilityID))
                {
                    this.Control.ContentDescription = editor.AccessibilityID;
                }
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The sender is the element raising the change, cast to the shared editor type.
            var editor = (talrarelBaseEditor)sender;
            if (editor != null && Control != null)
            {
                if (e.PropertyName == "HorizontalTextAlignment")
                {
                    SetHorizontalTextAlignment(editor);
                }
                if (e.PropertyName == "TextColor")
                {
                    SetTextColor(editor);
                }
                if (e.PropertyName == "FontFamily")
                {
                    SetFontFamily(editor);
                }
                if(!string.IsNullOrEmpty(editor.AccessibilityID))
                {
                    this.Control.ContentDescription = editor.AccessibilityID;
                }
            }
        }
        /// <summary>
        /// Builds a background filled with BackgroundColor and stroked with BorderColor. The width
        /// is cast to int, so 1.5 draws as 1 pixel. Dashed draws 10-pixel dashes with 5-pixel gaps,
        /// Dot draws 5 and 5, and any other style a solid line. Any exception is swallowed, leaving
        /// the previous background.
        /// </summary>
        private void SetBorder(talrarelBaseEditor editor)
        {
            try
            {
                GradientDrawable border = new GradientDrawable();
                border.SetColor((int)editor.BackgroundColor.ToAndroid());
                if (editor.BorderStyle == LineStyles.Dashed)
                {
                    border.SetStroke((int)editor.BorderThickness, editor.BorderColor.ToAndroid(), 10F, 5F);
                }
                else if (editor.BorderStyle == LineStyles.Dot)
                {
                    border.SetStroke((int)editor.BorderThickness, editor.BorderColor.ToAndroid(), 5F, 5F);
                }
                else
                {
                    border.SetStroke((int)editor.BorderThickness, editor.BorderColor.ToAndroid());
                }
                border.SetCornerRadius(editor.CornerRadius);
                this.SetBackground(border);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Left and Right are absolute, so unlike Start and End they do not flip in right-to-left
        /// layouts; Center also centres the text vertically.
        /// </summary>
        private void SetHorizontalTextAlignment(talrarelBaseEditor element)
        {
            if (element.HorizontalTextAlignment == Xamarin.Forms.TextAlignment.Center)
            {
                Control.Gravity = GravityFlags.Center;
            }
            if (element.HorizontalTextAlignment == Xamarin.Forms.TextAlignment.Start)
            {
                Control.Gravity = GravityFlags.Left;
            }
            if (element.HorizontalTextAlignment == Xamarin.Forms.TextAlignment.End)
            {
                Control.Gravity = GravityFlags.Right;
            }
        }

        /// <summary>
        /// Disabled editors take the theme's DisabledText colour, and an empty theme value leaves
        /// the current colour.
        /// </summary>
        void SetTextColor(talrarelBaseEditor element)
        {
            if (element.IsEnabled == true)
            {
                this.Control.SetTextColor(element.TextColor.ToAndroid());
            }
            else
            {
                if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                {
                    this.Control.SetTextColor(Theme.talrarelStyle.Variables.Colors.DisabledText.GetColor().ToAndroid());
                }
            }
        }
        /// <summary>
        /// The font name is an asset path. Failures are swallowed and the typeface stays unchanged.
        /// </summary>
        void SetFontFamily(talrarelBaseEditor element)
        {
            var font = element.FontFamily;

            if (!String.IsNullOrEmpty(font))
            {
                try
                {
                    Android.Graphics.Typeface tf = Android.Graphics.Typeface.CreateFromAsset(context.Assets, font);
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
    }
}
