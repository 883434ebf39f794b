/*
 * Chooses the drag-gesture handler for a slide menu from its slide orientation. Top-to-bottom and
 * bottom-to-top get the vertical gesture, left-to-right and right-to-left get the horizontal one,
 * and the density is passed through unchanged.
 */
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Utils
{
    class talrarelDragGestureFactory
    {
        internal static IDragGesture GetGestureByView(talrarelSlideMenuView view, double density = 1)
        {
            if (view.SliderOrientations == SliderOrientation.TopToBottom)
            {
                return new talrarelVerticalGesture(view, density);
            }
            else if (view.SliderOrientations == SliderOrientation.BottomToTop)
            {
                return new talrarelVerticalGesture(view, density);
            }
            else if (view.SliderOrientations == SliderOrientation.LeftToRight)
            {
                return new talrarelHorizontalGestures(view, density);
            }
            else if (view.SliderOrientations == SliderOrientation.RightToLeft)
            {
                return new talrarelHorizontalGestures(view, density);
            }
            else
            {
                // Any orientation value not matched above falls back to vertical handling.
                return new talrarelVerticalGesture(view, density);
            }
        }
    }
}
