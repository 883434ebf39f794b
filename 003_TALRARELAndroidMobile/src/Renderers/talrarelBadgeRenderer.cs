/*
 * Custom renderer that applies the shared badge control's AccessibilityID to the native Android
 * view's ContentDescription and copies the badge's positive Elevation onto the renderer. The ID is
 * set once when the renderer first attaches to an element. It is then set again on every later
 * property change, so the description follows the element.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelBadge), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelBadgeRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelBadgeRenderer : ViewRenderer
    {
        public talrarelBadgeRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            var badge = (Mobile.Controls.talrarelBadge)e.NewElement;

            // The OldElement check limits this to the first attach. A null badge or a missing
            // native Control skips it, and so does an empty ID, which leaves any earlier
            // description in place.
            if (e.OldElement == null && badge != null && Control != null && !string.IsNullOrEmpty(badge.AccessibilityID))
            {
                Control.ContentDescription = badge.AccessibilityID;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // This direct cast throws if any other element type raises the event, so the renderer
            // must stay registered only for the badge control.
            var badge = (Mobile.Controls.talrarelBadge)sender;

            if (badge != null && Control != null)
            {
                // Zero or negative values are ignored, so a badge never lowers the renderer's
                // current elevation through this path.
                if (badge.Elevation > 0)
                {
                    Elevation = badge.Elevation;
                }

                if (!string.IsNullOrEmpty(badge.AccessibilityID))
                {
                    Control.ContentDescription = badge.AccessibilityID;
                }
            }
        }
    }
}
