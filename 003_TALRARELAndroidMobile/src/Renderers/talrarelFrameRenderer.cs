/*
 * Renders the shared frame on Android with a drawn border, rounded corners and a shadow elevation,
 * and tells the element whenever its size may have changed. The element is kept in a field so
 * OnLayout can call RaiseDimensionAppliedEvent after each layout pass. OnElementPropertyChanged
 * rebuilds the background and elevation on every property change, and raises the same event for
 * height or width changes.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

using System;
using System.ComponentModel;

using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Droid.Renderers;
using TALRAREL.Mobile.Utils;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(talrarelFrame), typeof(talrarelFrameRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelFrameRenderer : FrameRenderer
    {
        /// <summary>
        /// The element from the last OnElementChanged, read by OnLayout.
        /// </summary>
        talrarelFrame frame;
        public talrarelFrameRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            base.OnElementChanged(e);
            frame = (talrarelFrame)e.NewElement;

            if (e.OldElement == null && frame != null)
            {
                if (Element != null)
                {
                    this.SetCornerRadius(frame);
                }

                // A shadowed frame with zero elevation falls back to 10: Elevation 0 with
                // HasShadow gives 10 and Elevation 4 gives 4. Without HasShadow the raw value, 0
                // included, is used.
                this.Elevation = frame.Elevation;
                if (frame.HasShadow)
                {
                    this.Elevation = ((frame.Elevation == 0) ? 10F : frame.Elevation);//Default is 10f if elevation =0
                }                
                if (!string.IsNullOrEmpty(frame.AccessibilityID))
                {
                    base.ContentDescription = frame.AccessibilityID;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var frame = (talrarelFrame)sender;
            if (frame != null)
            {
                // The drawable is rebuilt on any property change, so a border or colour change
                // shows without its own case.
                this.SetCornerRadius(frame);

                this.Elevation = frame.Elevation;
                if (frame.HasShadow)
                {
                    base.Elevation = ((frame.Elevation == 0) ? 10F : frame.Elevation);//Default is 10f if elevation =0
                }

                // Names are compared in lower case, so "Height" and "Width" both match.
                if(e.PropertyName.ToLower() == "height" || e.PropertyName.ToLower() == "width")
                {
                    frame.RaiseDimensionAppliedEvent(frame.Height, frame.Width);
                }

                if (!string.IsNullOrEmpty(frame.AccessibilityID))
                {
                    base.ContentDescription = frame.AccessibilityID;
                }
            }
        }

        /// <summary>
        /// Raises the dimension event after every layout pass, whether or not the size changed.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            if (frame != null)
            {
                frame.RaiseDimensionAppliedEvent(frame.Height, frame.Width);
            }
        }

        /// <summary>
        /// Builds the whole background: a fill from BackgroundColor, a stroke whose width is cast
        /// to int (10/5 dashes for Dashed, 5/5 for Dot, solid otherwise) and CornerRadius.
        /// Exceptions are swallowed, leaving the previous background.
        /// </summary>
        private void SetCornerRadius(talrarelFrame frame)
        {
            try
            {
                GradientDrawable border = new GradientDrawable();
                border.SetColor((int)frame.BackgroundColor.ToAndroid());
                if (frame.BorderStyle == LineStyles.Dashed)
                {
                    border.SetStroke((int)frame.BorderThickness, frame.BorderColor.ToAndroid(), 10F, 5F);
                }
                else if (frame.BorderStyle == LineStyles.Dot)
                {
                    border.SetStroke((int)frame.BorderThickness, frame.BorderColor.ToAndroid(), 5F, 5F);
                }
                else
                {
                    border.SetStroke((int)frame.BorderThickness, frame.BorderColor.ToAndroid());
                }
                border.SetCornerRadius(frame.CornerRadius);
                this.SetBackground(border);
            }
            catch
            {
            }
        }
    }
}
