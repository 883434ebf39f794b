/*
 * Renderer for talrarelSlideMenuView that lets the user drag the menu closed. Once an element is
 * attached it caches the screen size in density-independent units, gets a drag gesture from
 * talrarelDragGestureFactory, and moves the native view whenever the gesture requests a layout.
 * Touch events feed that gesture only while the element allows swipe-to-close.
 */
using Android.Content;
using Android.Views;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;

[assembly: ExportRenderer(typeof(talrarelSlideMenuView), typeof(TALRAREL.Mobile.Droid.talrarelSlideMenuViewRenderer))]
namespace TALRAREL.Mobile.Droid
{
    /// <summary>
    /// Slide menu view renderer.
    /// </summary>
	public class talrarelSlideMenuViewRenderer : ViewRenderer<talrarelSlideMenuView, Android.Views.View>
    {
        //Draggesture;
        internal IDragGesture DragGesture { get; private set; }
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="TALRAREL.Mobile.Droid.talrarelSlideMenuViewRenderer"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public talrarelSlideMenuViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<talrarelSlideMenuView> e)
        {
            base.OnElementChanged(e);

            // Runs on every element change; with an element present, a new gesture replaces any
            // earlier one.
            InitDragGesture();
        }

        /// <summary>
        /// Inits the drag gesture.
        /// </summary>
        private void InitDragGesture()
        {
            if (Element != null)
            {

                // The shared size is cached only while both values are still 0, so the first
                // renderer to get here sets it in dp, for example 1080 px at density 3.0 gives
                // 360.
                if(ScreenSizeHelper.ScreenHeight==0 && ScreenSizeHelper.ScreenWidth == 0)
                {
                    ScreenSizeHelper.ScreenWidth = Resources.DisplayMetrics.WidthPixels / (Resources.DisplayMetrics.Density);
                    ScreenSizeHelper.ScreenHeight= Resources.DisplayMetrics.HeightPixels / (Resources.DisplayMetrics.Density);
                }
                
                DragGesture = talrarelDragGestureFactory.GetGestureByView(Element, Resources.DisplayMetrics.Density);

                // Only left and top are used; the view is moved with SetX and SetY, and its size
                // is not changed.
                DragGesture.RequestLayout = (double l, double t, double r, double b, double density) =>
                {
                    SetX((float)l);
                    SetY((float)t);

                };

            }
        }

        /// <summary>
        /// Raises the touch event event.
        /// </summary>
        /// <returns>The touch event.</returns>
        /// <param name="e">E.</param>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (Element != null && DragGesture != null)
            {
                if(Element.SwipeToClose){
                    // The mask strips the pointer-index bits so Down, Move and Up match for any
                    // pointer. Raw screen coordinates are passed, and other actions are not sent
                    // to the gesture.
                    MotionEventActions motionEventActions = e.Action & MotionEventActions.Mask;
                        switch (motionEventActions)
                        {
                        case MotionEventActions.Down:
                                DragGesture.DragBegin(e.RawX, e.RawY);
                                break;
                        case MotionEventActions.Move:
                                DragGesture.DragMoving(e.RawX, e.RawY);
                                break;
                        case MotionEventActions.Up:
                                DragGesture.DragFinished();
                                break;
                        }
                }
            }
            // The base result is returned whether or not the gesture received the event.
            return base.OnTouchEvent(e);
        }
    }
}
