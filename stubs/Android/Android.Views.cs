// Stand-in for Mono.Android: Android.Views (View and ViewGroup holding their state and children, touch dispatch with
// interception, focus, clicks, layout bounds; MotionEvent; Window; InputMethodManager). Device side: View.PerformClick(), View.RequestFocus().
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80,
        Start = 8388611, End = 8388613
    }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum SoftInput { StateHidden = 2, StateVisible = 4 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Mask = 255 }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class MotionEvent : Java.Lang.Object
    {
        float x, y;
        public MotionEventActions Action { get; private set; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public float RawX { get; private set; }
        public float RawY { get; private set; }
        public float GetX() => x;
        public float GetY() => y;
        public void OffsetLocation(float deltaX, float deltaY) { x += deltaX; y += deltaY; }
        internal MotionEvent Copy() => new MotionEvent { Action = Action, x = x, y = y, RawX = RawX, RawY = RawY };
    }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 1024 }

    /// <summary>A window; nothing reads back its soft-input mode, flags or status bar colour, so they are not kept.</summary>
    public class Window : Java.Lang.Object
    {
        public void SetSoftInputMode(SoftInput mode) { }
        public void AddFlags(WindowManagerFlags flags) { }
        public void ClearFlags(WindowManagerFlags flags) { }
        public void SetStatusBarColor(Color color) { }
        public View DecorView { get; } = new View(null);
    }

    /// <summary>A view: its properties, bounds, focus, clicks and touches.</summary>
    public class View : Java.Lang.Object
    {
        /// <summary>
        /// One focused view for the whole process here; Android tracks focus per window.
        /// </summary>
        static View focused;
        internal static View Focused => focused;
        EventHandler click;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Resources Resources => Context?.Resources ?? Android.App.DeviceHost.Resources;
        public IViewParent Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1f;
        public float Elevation { get; set; }
        public string ContentDescription { get; set; }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int ScrollY { get; set; }
        public bool Clickable { get; set; }
        /// <summary>No window manager here, so no view has a window token.</summary>
        public Android.OS.IBinder WindowToken => null;

        public void SetBackground(Drawable background) => Background = background;
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        /// <summary>
        /// Minimum height, foreground gravity and padding are ignored here; Android keeps them.
        /// </summary>
        public void SetMinimumHeight(int minHeight) { }
        public void SetForegroundGravity(GravityFlags gravity) { }
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void ScrollBy(int x, int y) => ScrollY += y;

        #region Position and layout
        float translationX, translationY;
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public float GetX() => Left + translationX;
        public float GetY() => Top + translationY;
        public void SetX(float x) => translationX = x - Left;
        public void SetY(float y) => translationY = y - Top;

        /// <summary>Places the view at the given bounds (px, relative to the parent): OnSizeChanged when the size changes, then OnLayout.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldW = Width, oldH = Height;
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l; Top = t; Right = r; Bottom = b;
            if (Width != oldW || Height != oldH) OnSizeChanged(Width, Height, oldW, oldH);
            OnLayout(changed, l, t, r, b);
        }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        #endregion

        #region Clicks, focus, touches
        public event EventHandler Click { add { click += value; Clickable = true; } remove { click -= value; } }
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public bool PerformClick()
        {
            if (click == null) return false;
            click(this, EventArgs.Empty);
            return true;
        }

        public bool RequestFocus()
        {
            // Focusability is not checked here; Android refuses focus to a view that is not
            // focusable.
            if (!Enabled || Visibility != ViewStates.Visible) return false;
            if (focused == this) return true;
            var old = focused;
            focused = this;
            old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            if (focused != this) return;
            focused = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        public void CancelPendingInputEvents() { }

        public virtual bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);

        /// <summary>A clickable, enabled view is clicked when the touch ends on it.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (Clickable && Enabled && e.ActionMasked == MotionEventActions.Up) PerformClick();
            return Clickable;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (focused == this) focused = null;
            base.Dispose(disposing);
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    /// <summary>A view holding child views.</summary>
    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();
        bool disallowIntercept;

        public ViewGroup(Context context) : base(context) { }

        public void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            // An index past the end appends here; Android throws IndexOutOfBoundsException.
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view)) view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children) child.Parent = null;
            children.Clear();
        }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            this.disallowIntercept = disallowIntercept;
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>Offers the touch to this group (OnInterceptTouchEvent), then to the topmost visible child under it, then handles it itself.</summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.ActionMasked == MotionEventActions.Down) disallowIntercept = false;
            if (disallowIntercept || !OnInterceptTouchEvent(e))
            {
                // Every event is hit-tested afresh here; Android sends Move and Up to the child
                // that took the Down.
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    var child = children[i];
                    if (child.Visibility != ViewStates.Visible || e.GetX() < child.GetX() || e.GetY() < child.GetY()
                        || e.GetX() >= child.GetX() + child.Width || e.GetY() >= child.GetY() + child.Height) continue;
                    var local = e.Copy();
                    local.OffsetLocation(-child.GetX(), -child.GetY());
                    if (child.DispatchTouchEvent(local)) return true;
                }
            }
            return OnTouchEvent(e);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            /// <summary>
            /// Width and height are not kept here; Android stores them on the params.
            /// </summary>
            public LayoutParams(int width, int height) { }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public void SetMargins(int left, int top, int right, int bottom) { }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    /// <summary>The soft keyboard service; the phone has no soft keyboard, so there is nothing to hide.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}
