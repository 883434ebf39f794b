/*
 * Button renderer that copies the button control's AccessibilityID into the native Android
 * button's ContentDescription. It does this when the renderer first attaches to an element and
 * again after every property change of that element.
 */
using Android.Content;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelButton), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelButtonRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelButtonRenderer : ButtonRenderer
    {
        public talrarelButtonRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            // The cast throws for any other Button subtype, so this renderer relies on being
            // registered only for the custom button.
            var btn = (Mobile.Controls.talrarelButton)e.NewElement;

            if (e.OldElement == null && btn != null && Control != null && !string.IsNullOrEmpty(btn.AccessibilityID))
            {
                Control.ContentDescription = btn.AccessibilityID;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var btn = (Mobile.Controls.talrarelButton)sender;

            // This runs for every property, not just AccessibilityID, so an ID changed at runtime
            // reaches the native view on the next notification. An empty ID keeps the old
            // description.
            if (btn != null && Control != null && !string.IsNullOrEmpty(btn.AccessibilityID))
            {
                Control.ContentDescription = btn.AccessibilityID;
            }
        }
    }
}
