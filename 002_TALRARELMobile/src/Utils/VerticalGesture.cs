/*
 * Drives a vertically sliding panel as a rectangle in pixels. The drag methods move the panel's
 * top edge within the range between its shown and hidden positions, and when the drag ends they
 * snap the panel to one of the two. Every move goes through SetPosition, which updates the
 * rectangle fields inherited from talrarelGestureBase and raises RequestLayout for the renderer.
 * NeedShowBackgroundView reports whether the background shows and how strongly. UpdateLayoutSize
 * sets the sizes that every position depends on; the constructor calls it first.
 */
using System;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Drag gesture of a panel that slides in from the top (TopToBottom) or the bottom (BottomToTop) edge.
    /// Positions are in pixels (dp * density); the panel spans the screen width.
    /// </summary>
    class talrarelVerticalGesture : talrarelGestureBase, IDragGesture
    {
        /// <summary>
        /// True when the panel slides from the top edge; it decides which side of the screen the
        /// hidden position lies on.
        /// </summary>
        private bool _fromTop;
        /// <summary>
        /// Panel width, panel height and screen height, all in pixels.
        /// </summary>
        private double _width, _height, _screenHeight;

        internal talrarelVerticalGesture(talrarelSlideMenuView view, double density) : base(view, density)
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
            double show = GetShowPosition().top, hide = GetHidePosition().top;
            // Example for a bottom panel with screen height 2000 and panel height 1000: the shown
            // top is 1000 and the hidden top 2000, so a drag that would put the top at 2300 is
            // held at 2000.
            double top = Math.Max(Math.Min(show, hide), Math.Min(Math.Max(show, hide), _top + y - _oldY));
            _oldX = x;
            _oldY = y;
            SetPosition(new Rect { left = 0, top = top, right = _width, bottom = top + _height });
            // Background strength falls linearly from 1 at the shown position to 0 a full panel
            // height away; e.g. a top of 1250 gives 1 - 250/1000 = 0.75.
            NeedShowBackgroundView?.Invoke(true, _height > 0 ? 1 - Math.Abs(top - show) / _height : 0);
        }

        public void DragFinished()
        {
            // Dragged more than half its height away from the shown position, the panel hides;
            // otherwise it springs back.
            if (Math.Abs(_top - GetShowPosition().top) > _height / 2)
                LayoutHideStatus();
            else
                LayoutShowStatus();
        }
        #endregion

        #region Layout
        public void LayoutShowStatus()
        {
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
            double top = _fromTop ? 0 : _screenHeight - _height;
            return new Rect { left = 0, top = top, right = _width, bottom = top + _height };
        }

        public Rect GetHidePosition()
        {
            double top = _fromTop ? -_height : _screenHeight;
            return new Rect { left = 0, top = top, right = _width, bottom = top + _height };
        }

        /// <summary>
        /// Takes the size from the view: full screen, its HeightRequest, or half the screen.
        /// </summary>
        public void UpdateLayoutSize(talrarelSlideMenuView view)
        {
            _fromTop = view.SliderOrientations == SliderOrientation.TopToBottom;
            _screenHeight = ScreenSizeHelper.ScreenHeight * _density;
            _width = ScreenSizeHelper.ScreenWidth * _density;
            // Example with density 2, a screen height of 800 dp, no HeightRequest and not full
            // screen: 400 dp, so 800 px; the height is capped at the screen height.
            double height = view.IsFullScreen || view.HeightRequest <= 0 ? ScreenSizeHelper.ScreenHeight / (view.IsFullScreen ? 1 : 2) : view.HeightRequest;
            _height = Math.Min(height * _density, _screenHeight);
            // The rectangle is stored without raising RequestLayout, so the panel keeps its shown
            // or hidden state under the new sizes.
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
