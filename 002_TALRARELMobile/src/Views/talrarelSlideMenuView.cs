using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// A panel that slides over the page from one of its edges (a menu, a lookup, an action alert, a popup).
    /// The platform renderer places it and moves it through the drag gesture that
    /// talrarelDragGestureFactory makes for its <see cref="SliderOrientations"/>.
    /// </summary>
    public class talrarelSlideMenuView : ContentView
    {
        #region Properties

        /// <summary>
        /// The edge the panel slides in from.
        /// </summary>
        public SliderOrientation SliderOrientations { get; set; }

        /// <summary>
        /// When true, the user can drag the panel back out of the screen.
        /// </summary>
        public bool SwipeToClose { get; set; }

        /// <summary>
        /// When true, the panel covers the whole screen whatever its requested size.
        /// </summary>
        public bool IsFullScreen { get; set; }

        /// <summary>
        /// The part of the screen (in dp) left uncovered on the left by a horizontal panel without a width.
        /// </summary>
        public double LeftMargin { get; set; }

        /// <summary>
        /// Tells whether the panel is shown. The drag gesture of the panel replaces it;
        /// until a gesture exists the panel cannot be on screen.
        /// </summary>
        public Func<bool> GetIsShown { get; set; }

        #endregion

        /// <summary>
        /// The panel starts white and reported as hidden. Both stay that way until a caller or the
        /// drag gesture sets them otherwise.
        /// </summary>
        public talrarelSlideMenuView()
        {
            // a panel without a colour would not be seen over the page
            BackgroundColor = Color.White;
            // Until the drag gesture replaces this delegate, the panel always reports itself
            // hidden, so callers never get a null delegate.
            GetIsShown = () => false;
        }
    }
}
