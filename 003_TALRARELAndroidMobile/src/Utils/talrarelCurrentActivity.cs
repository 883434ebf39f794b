using Android.App;
using Android.OS;

namespace TALRAREL.Mobile.Droid.Utils
{
    /// <summary>
    /// Keeps the activity the app currently runs in.
    /// </summary>
    public class talrarelCurrentActivity
    {
        /// <summary>
        /// The single instance.
        /// </summary>
        public static talrarelCurrentActivity Current { get; } = new talrarelCurrentActivity();

        /// <summary>
        /// Gets the current activity.
        /// </summary>
        public Activity Activity { get; private set; }

        /// <summary>
        /// Records the activity being created.
        /// </summary>
        /// <param name="activity">Activity.</param>
        /// <param name="bundle">Saved state.</param>
        public void Init(Activity activity, Bundle bundle)
        {
            // Only the latest activity is kept and the bundle is ignored, so a recreated activity
            // that calls Init replaces the old reference.
            Activity = activity;
        }
    }
}
