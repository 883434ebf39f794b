using Xamarin.Forms;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// The slide panel that talrarelBaseContentPage.DisplayPageSlider shows: a view, the edge it comes from and its size.
    /// </summary>
    public class talrarelSliderPage : talrarelSlideMenuView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="talrarelSliderPage"/> class.
        /// </summary>
        /// <param name="view">The content of the panel.</param>
        /// <param name="orientation">The edge the panel slides in from.</param>
        /// <param name="height">Height in dp; 0 lets the gesture choose.</param>
        /// <param name="width">Width in dp; 0 lets the gesture choose.</param>
        /// <param name="isFullScreen">Cover the whole screen.</param>
        /// <param name="leftMargin">Uncovered part on the left of a horizontal panel.</param>
        public talrarelSliderPage(View view, SliderOrientation orientation, double height, double width, bool isFullScreen, double leftMargin)
        {
            SliderOrientations = orientation;
            IsFullScreen = isFullScreen;
            LeftMargin = leftMargin;
            // Zero or negative sizes leave the size request unset, so the gesture chooses that
            // size. For example, height 0 with width 300 sets only WidthRequest = 300.
            if (height > 0)
                HeightRequest = height;
            if (width > 0)
                WidthRequest = width;
            // The view is placed as given, with no copy or wrapper, so it can belong to only this
            // one panel.
            Content = view;
        }
    }
}
