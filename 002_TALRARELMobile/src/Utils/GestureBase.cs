/*
 * Holds the state a drag gesture shares with its subclasses: last pointer position, edge bounds,
 * density and whether the next gesture will show the menu, plus the layout and background
 * callbacks.
 */
using System;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Utils
{
    class talrarelGestureBase
    {
        protected double _oldX = 0;
        protected double _oldY = 0;
        protected double _left = 0;
        protected double _right = 0;
        protected double _top = 0;
        protected double _bottom = 0;
        protected double _density = 1;
        protected bool _willShown = true;
        public Action<double, double, double, double, double> RequestLayout { get; set; }
        public Action<bool, double> NeedShowBackgroundView { get; set; }

        internal talrarelGestureBase(talrarelSlideMenuView view, double density)
        {
            _density = density;
            // The view reports itself as shown exactly when _willShown is false, so the view's
            // state follows this gesture's flag.
            view.GetIsShown = () => { return !_willShown; };
        }
    }
}
