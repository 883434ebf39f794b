/*
 * Wraps a single child view so the user can zoom it by pinch or double tap and drag it with pan
 * gestures. Assigning Content attaches the three recognizers, and all gesture handlers share the
 * same scale, offset and anchor fields. At scale 1 a pan is treated as a swipe: the child follows
 * the finger, then is either classified into one of four swipe events or snapped back. Once
 * zoomed, the same pan instead moves the enlarged child inside bounds derived from ScreenWidth and
 * ScreenHeight. Zooming sets the child's anchor to its top-left corner and compensates with
 * translation; the first anchor seen is kept so it can be restored at scale 1.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    public class InteractiveContentView : talrarelBaseContentView
    {

        #region Properties

        /// <summary>
        /// Plain property that defaults to false, unlike the bindable horizontal flag, which
        /// defaults to true; it only gates vertical movement during a pan at scale 1.
        /// </summary>
        public bool EnableVerticalSwipe { get; set; }
        public bool EnableHorizontalSwipe
        {
            get { return (bool)GetValue(EnableHorizontalSwipeProperty); }
            set { SetValue(EnableHorizontalSwipeProperty, value); }
        }

        public static readonly BindableProperty EnableHorizontalSwipeProperty = BindableProperty.Create("EnableHorizontalSwipe", typeof(bool), typeof(InteractiveContentView), true);

        /// <summary>
        /// Both zoom flags are read when each gesture arrives, so changing them takes effect on the
        /// next tap or pinch update.
        /// </summary>
        public Boolean EnableDoubleTapZoom { get; set; } = true;
        public Boolean EnablePinchToZoom { get; set; } = true;
        
        /// <summary>
        /// currentScale accumulates pinch updates; startScale is the child's scale when the current
        /// pinch began and weights each increment.
        /// </summary>
        private double currentScale = 1;
        private double startScale = 1;

        /// <summary>
        /// The host must set these before the user pans a zoomed child; left at 0, every scaled
        /// size allows panning and the bounds collapse to between minus the scaled size and 0.
        /// </summary>
        public double ScreenHeight;
        public double ScreenWidth;

        public double ScreenX { get; set; }
        public double ScreenY { get; set; }

        /// <summary>
        /// Translation at the end of the previous gesture; a zoomed pan adds the new drag to it,
        /// and pinch math treats it as the child's shift.
        /// </summary>
        private double xOffset = 0;
        private double yOffset = 0;

        /// <summary>
        /// 0 means "not yet captured", so an original anchor of exactly 0 is never captured or
        /// restored.
        /// </summary>
        private double StartAnchorX;
        private double StartAnchorY;

        #endregion Properties

        #region Swipe Events

        public event EventHandler LeftSwipe;
        public event EventHandler RightSwipe;
        public event EventHandler TopSwipe;
        public event EventHandler BottomSwipe;

        public event EventHandler PanStarted;
        public event EventHandler PanCompleted;

        /// <summary>
        /// Hold the last swipe totals and persist across gestures; only the zoom-out branch of a
        /// double tap zeroes them.
        /// </summary>
        private double translatedX = 0;
        private double translatedY = 0;
        /// <summary>
        /// Pan totals at gesture start, used as the position to snap back to when a drag is too
        /// short to count as a swipe.
        /// </summary>
        private double OtranslatedX = 0;
        private double OtranslatedY = 0;
        /// <summary>
        /// Threshold compared against the difference of the X and Y totals when a pan at scale 1
        /// ends.
        /// </summary>
        public int SwipeSensitivity = 100;
        /// <summary>
        /// A value of 0 disables the cap; otherwise the displayed translation is limited to plus or
        /// minus this amount while the swipe totals stay uncapped.
        /// </summary>
        public double MaxSwipeX = 0;
        public double MaxSwipeY = 0;

        #endregion Swipe Events

        #region Constructor

        public InteractiveContentView()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
        }

        #endregion Constructor

        #region Overriden Methods
        /// <summary>
        /// Hides the base property, so the gesture recognizers are attached only when Content is
        /// set through this type; the handlers below use this getter.
        /// </summary>
        public new View Content
        {
            get { return base.Content; }
            set
            {
                base.Content = value;

                var pinchGestureRecognizer = new PinchGestureRecognizer();
                pinchGestureRecognizer.PinchUpdated += PinchGesture_PinchUpdated;

                base.Content.GestureRecognizers.Add(pinchGestureRecognizer);

                var panGestureRecognizer = new PanGestureRecognizer();
                panGestureRecognizer.PanUpdated += OnPanUpdated;

                base.Content.GestureRecognizers.Add(panGestureRecognizer);

                var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
                tapGestureRecognizer.Tapped += (sender, e) => OnDoubleTapAsync();

                base.Content.GestureRecognizers.Add(tapGestureRecognizer);
            }
        }

        #endregion Overriden Methods

        #region Custom Methods

        async void OnDoubleTapAsync()
        {
            if (!EnableDoubleTapZoom)
                return;

            // Anchors are captured before the first zoom so that they can be put back at either
            // end of the toggle.
            if (StartAnchorX == 0)
                StartAnchorX = Content.AnchorX;
            if (StartAnchorY == 0)
                StartAnchorY = Content.AnchorY;

            // Acts as a toggle: exactly 1 zooms to 1.5, any other scale, including one reached by
            // pinching, returns to 1.
            if (Content.Scale == 1)
            {
                await Content.ScaleTo(1.5, 250, Easing.Linear);
                currentScale = 1.5;

                if (StartAnchorX != 0)
                    Content.AnchorX = StartAnchorX;

                if (StartAnchorY != 0)
                    Content.AnchorY = StartAnchorY;
            }
            else
            {
                // Not awaited, so offsets, translations and anchors are reset at once while the
                // shrink animation is still running.
                Content.ScaleTo(1, 250, Easing.Linear);

                translatedX = translatedY = 0;
                xOffset = yOffset = 0;
                Content.TranslationX = Content.TranslationY = 0;
                currentScale = 1;
                if (StartAnchorX != 0)
                    Content.AnchorX = StartAnchorX;

                if (StartAnchorY != 0)
                    Content.AnchorY = StartAnchorY;
            }
        }

        void PinchGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (!EnablePinchToZoom)
                return;

            if (e.Status == GestureStatus.Started)
            {
                // Store the current scale factor applied to the wrapped user interface element,
                // and zero the components for the center point of the translate transform.
                startScale = Content.Scale;
                if (StartAnchorX == 0)
                    StartAnchorX = Content.AnchorX;
                if (StartAnchorY == 0)
                    StartAnchorY = Content.AnchorY;

                // With the anchor at the top-left corner, scaling grows the child right and down,
                // and the translation computed below moves it so the pinch point appears to stay
                // put.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            if (e.Status == GestureStatus.Running)
            {
                // Update the scale factor by multiplying by the gesture scale factor.
                // Changes to this value will cause the wrapped user interface element to be scaled.
                currentScale += (e.Scale - 1) * startScale;

                // Ensure the scale factor stays within a pre-defined range. 
                currentScale = Math.Max(1, currentScale);

                // Converts the normalized pinch point into a fraction of the child, allowing for
                // its current shift and for the scale at pinch start.
                double renderedX = (Content.X + xOffset);

                double deltaX = renderedX / Width;

                double deltaWidth = Width / (Content.Width * startScale);

                double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                double renderedY = (Content.Y + yOffset);

                double deltaY = renderedY / Height;

                double deltaHeight = Height / (Content.Height * startScale);

                double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                // Example: a 400-wide child with zero offsets and Content.X of 0, pinched at
                // origin 0.5 from scale 1 to 1.5, gives originX 0.5 and targetX = −200 × 0.5 =
                // −100, so the 200 extra width is split evenly on both sides.
                double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);

                double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                // Apply translation based on the change in origin.
                Content.TranslationX = Util.Clamp(targetX, -Content.Width * (currentScale - 1), 0);
                // The bounds passed keep the scaled child covering the view from edge to edge; for
                // width 400 at scale 1.5 the X bounds are −200 and 0.
                Content.TranslationY = Util.Clamp(targetY, -Content.Height * (currentScale - 1), 0);

                // Apply scale factor
                Content.Scale = currentScale;
            }
            if (e.Status == GestureStatus.Completed)
            {
                // Store the translation delta's of the wrapped user interface element.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;

                // Anchors go back only when fully zoomed out, because a zoomed child's translation
                // was computed for the top-left anchor.
                if (Content.Scale == 1)
                {
                    if (StartAnchorX != 0)
                        Content.AnchorX = StartAnchorX;
                    if (StartAnchorY != 0)
                        Content.AnchorY = StartAnchorY;
                }
            }
        }

        public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Scale 1 means swipe mode; any other scale means the drag pans the zoomed child.
            if (Content.Scale == 1)
            {

                switch (e.StatusType)
                {
                    case GestureStatus.Started:

                        PanStarted?.Invoke(this, e);

                        // Pan totals are normally 0 at Started, so this usually records the
                        // snap-back position as the origin.
                        OtranslatedX = e.TotalX;
                        OtranslatedY = e.TotalY;
                        if (StartAnchorX != 0)
                            Content.AnchorX = StartAnchorX;
                        if (StartAnchorY != 0)
                            Content.AnchorY = StartAnchorY;
                        break;

                    case GestureStatus.Running:
                        if (EnableVerticalSwipe)
                        {
                            Content.TranslationY = translatedY;
                            translatedY = e.TotalY;
                        }

                        if (EnableHorizontalSwipe)
                        {
                            translatedX = e.TotalX;
                            Content.TranslationX = translatedX;
                        }

                        // Only the displayed position is capped here; translatedX keeps the full
                        // drag so the swipe decision on Completed still sees it.
                        if (Math.Abs(translatedX) > Math.Abs(MaxSwipeX) && Math.Abs(MaxSwipeX) > 0)
                        {
                            if (translatedX < 0)
                            {
                                Content.TranslationX = MaxSwipeX * -1;
                            }
                            else
                            {
                                Content.TranslationX = MaxSwipeX;
                            }
                        }

                        if (Math.Abs(translatedY) > Math.Abs(MaxSwipeY) && Math.Abs(MaxSwipeY) > 0)
                        {
                            if (translatedY < 0)
                            {
                                Content.TranslationY = MaxSwipeY * -1;
                            }
                            else
                            {
                                Content.TranslationY = MaxSwipeY;
                            }
                        }

                        break;

                    case GestureStatus.Completed:

                        PanCompleted?.Invoke(this, e);
                        // Example: X −150 and Y 20 give |−170| = 170 > 100, and since 150 > 20
                        // LeftSwipe fires; an equal diagonal such as 150 and 150 gives 0 and snaps
                        // back.
                        if (Math.Abs(translatedX - translatedY) > SwipeSensitivity)
                        {
                            if (translatedX < 0 && Math.Abs(translatedX) > Math.Abs(translatedY))
                            {
                                LeftSwipe?.Invoke(this, e);
                            }
                            else if (translatedX > 0 && translatedX > Math.Abs(translatedY))
                            {
                                RightSwipe?.Invoke(this, e);
                            }
                            else if (translatedY < 0 && Math.Abs(translatedY) > Math.Abs(translatedX))
                            {
                                TopSwipe?.Invoke(this, e);
                            }
                            else if (translatedY > 0 && translatedY > Math.Abs(translatedX))
                            {
                                BottomSwipe?.Invoke(this, e);
                            }

                            if (Math.Abs(translatedX) > Math.Abs(MaxSwipeX) && Math.Abs(MaxSwipeX) > 0)
                            {
                                if (translatedX < 0)
                                {
                                    Content.TranslationX = MaxSwipeX * -1;
                                }
                                else
                                {
                                    Content.TranslationX = MaxSwipeX;
                                }
                            }

                            if (Math.Abs(translatedY) > Math.Abs(MaxSwipeY) && Math.Abs(MaxSwipeY) > 0)
                            {
                                if (translatedY < 0)
                                {
                                    Content.TranslationY = MaxSwipeY * -1;
                                }
                                else
                                {
                                    Content.TranslationY = MaxSwipeY;
                                }
                            }
                        }
                        else
                        {
                            Content.TranslationX = OtranslatedX;
                            Content.TranslationY = OtranslatedY;
                        }
                        // The resting position becomes the offset that later pinch and zoomed-pan
                        // math builds on.
                        xOffset = Content.TranslationX + 0;
                        yOffset = Content.TranslationY + 0;
                        break;
                }
            }
            else
            {

                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        if (StartAnchorX == 0)
                            StartAnchorX = Content.AnchorX;
                        if (StartAnchorY == 0)
                            StartAnchorY = Content.AnchorY;

                        Content.AnchorX = 0;
                        Content.AnchorY = 0;
                        break;

                    case GestureStatus.Running:

                        // The drag is scaled by this view's own scale, not the child's, and added
                        // to the offset from the last gesture.
                        var totalX = e.TotalX * base.Scale + xOffset;
                        var totalY = e.TotalY * base.Scale + yOffset;

                        double maxPanX = Content.Width * Content.Scale;
                        double maxPanY = Content.Height * Content.Scale;

                        // Panning on an axis is allowed only when the scaled child is larger than
                        // the screen on that axis; otherwise it is pinned to 0.
                        bool allowPanX = maxPanX > ScreenWidth;
                        bool allowPanY = maxPanY > ScreenHeight;

                        if (allowPanX)
                        {

                            // Example: screen width 400 with a 400-wide child at scale 2 gives a
                            // scaled size of 800, a lower bound of −(800 − 200) = −600 and an
                            // upper bound of min(200, 400) = 200.
                            double minPanX = (maxPanX - (ScreenWidth / 2)) * -1;
                            double maxPanX2 = Math.Min(ScreenWidth / 2, maxPanX / 2);

                            if (totalX < minPanX)
                                totalX = minPanX;

                            if (totalX > maxPanX2)
                                totalX = maxPanX2;
                        }
                        else
                        {
                            totalX = 0;
                        }

                        if (allowPanY)
                        {
                            double minPanY = (maxPanY - (ScreenHeight / 2)) * -1;
                            double maxPanY2 = Math.Min(ScreenHeight / 2, maxPanY / 2);

                            if (totalY < minPanY)
                                totalY = minPanY;

                            if (totalY > maxPanY2)
                                totalY = maxPanY2;
                        }
                        else
                        {
                            totalY = 0;
                        }

                        Content.TranslationX = totalX;
                        Content.TranslationY = totalY;

                        break;

                    case GestureStatus.Completed:

                        // Saved so the next zoomed pan continues from here instead of jumping
                        // back.
                        xOffset = Content.TranslationX;
                        yOffset = Content.TranslationY;

                        break;
                }
            }
        }

        #endregion Custom Methods
    }
}
