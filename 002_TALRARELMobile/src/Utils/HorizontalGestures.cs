/*
 * Keeps the slide panel's rectangle in pixels and moves it between a shown and a hidden position.
 * DragBegin records the touch point. DragMoving shifts the panel by the change in x, held between
 * those two positions. DragFinished snaps the panel to one side or the other. Each move goes
 * through SetPosition, which stores the rectangle in the base fields and raises RequestLayout.
 * NeedShowBackgroundView receives a flag and how far the panel is shown, from 0 to 1.
 */
using System;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Drag gesture of a panel that slides in from the left (LeftToRight) or the right (RightToLeft) edge.
    /// Positions are in pixels (dp * density); the panel spans the screen height.
    /// </summary>
    class talrarelHorizontalGestures : talrarelGestureBase, IDragGesture
    {
        private bool _fromLeft;
        private double _width, _height, _screenWidth;

        /// <summary>
        /// The size is worked out here and is not recomputed until UpdateLayoutSize is called
        /// again.
        /// </summary>
        internal talrarelHorizontalGestures(talrarelSlideMenuView view, double density) : base(view, density)
        {
            UpdateLayoutSize(view);
        }

        #region Drag
        public void DragBegin(double x, double y)
        {
            _oldX = x;
            _oldY = y;
        }

        public void DragMoving(double x, double y)
        {
            double show = GetShowPosition().left, hide = GetHidePosition().left;
            // Holds the new left edge between the show and hide positions, whichever of the two is
            // smaller, so this line works for both sides. For example, from the left with a width
            // of 600, left stays within -600 to 0.
            double left = Math.Max(Math.Min(show, hide), Math.Min(Math.Max(show, hide), _left + x - _oldX));
            _oldX = x;
            _oldY = y;
            SetPosition(new Rect { left = left, top = 0, right = left + _width, bottom = _height });
            // The fraction is 1 at the show position and 0 at the hide position. For example, left
            // -150 with width 600 gives 1 - 150/600 = 0.75. A zero width gives 0 instead of
            // dividing by zero.
            NeedShowBackgroundView?.Invoke(true, _width > 0 ? 1 - Math.Abs(left - show) / _width : 0);
        }

        public void DragFinished()
        {
            // Hides the panel when it has moved more than half its width from the show position.
            // For example, with width 600 from the left, left -301 hides it and -300 shows it
            // again.
            if (Math.Abs(_left - GetShowPosition().left) > _width / 2)
                LayoutHideStatus();
            else
                LayoutShowStatus();
        }
        #endregion

        #region Layout
        public void LayoutShowStatus()
        {
            // _willShown is true only while the panel is hidden; UpdateLayoutSize reads it to keep
            // the panel on the same side after a resize.
            _willShown = false;
            SetPosition(GetShowPosition());
            NeedShowBackgroundView?.Invoke(true, 1);
        }

        public void LayoutHideStatus()
        {
            _willShown = true;
            SetPosition(GetHidePosition());
            NeedShowBackgroundView?.Invoke(false, 0);
        }

        public Rect GetShowPosition()
        {
            double left = _fromLeft ? 0 : _screenWidth - _width;
            return new Rect { left = left, top = 0, right = left + _width, bottom = _height };
        }

        public Rect GetHidePosition()
        {
            // The hidden position lies just off screen: fully past the left edge, or starting at
            // the right edge.
            double left = _fromLeft ? -_width : _screenWidth;
            return new Rect { left = left, top = 0, right = left + _width, bottom = _height };
        }

        /// <summary>
        /// Takes the size from the view: full screen, its WidthRequest, or the screen less its LeftMargin.
        /// </summary>
        public void UpdateLayoutSize(talrarelSlideMenuView view)
        {
            _fromLeft = view.SliderOrientations == SliderOrientation.LeftToRight;
            _screenWidth = ScreenSizeHelper.ScreenWidth * _density;
            _height = ScreenSizeHelper.ScreenHeight * _density;
            // The width in dp is the screen width when the view is full screen, else WidthRequest
            // when it is above 0, else the screen width less LeftMargin. It is then scaled by the
            // density and held between 0 and the screen width. For example, a 400 dp screen with
            // LeftMargin 80 and density 2 gives 640 px.
            double width = view.IsFullScreen ? ScreenSizeHelper.ScreenWidth : view.WidthRequest > 0 ? view.WidthRequest : ScreenSizeHelper.ScreenWidth - view.LeftMargin;
            _width = Math.Max(0, Math.Min(width * _density, _screenWidth));
            Rect r = _willShown ? GetHidePosition() : GetShowPosition();
            _left = r.left; _top = r.top; _right = r.right; _bottom = r.bottom;
        }
        #endregion

        private void SetPosition(Rect r)
        {
            _left = r.left; _top = r.top; _right = r.right; _bottom = r.bottom;
            RequestLayout?.Invoke(_left, _top, _right, _bottom, _density);
        }
    }
}
