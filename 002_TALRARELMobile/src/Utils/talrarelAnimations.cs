/*
 * Runs Xamarin.Forms view animations: one-shot tap, pop and shake effects, and looping rotation,
 * strike, beat and bounce effects. Each looping start method sets its own private flag and keeps
 * awaiting animation steps while the flag stays true. The matching stop or cancel method clears
 * that flag, so start and stop must be called on the same instance. Most methods return at once
 * when the device's energy saver is on. The stop methods that take a view clear the flag before
 * that check, so loops still end, but the view is not reset.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace TALRAREL.Mobile.Utils
{
    public class talrarelAnimations
    {
        // Flags that keep the running animations going
        private bool bRotation;
        private bool bBounce;
        private bool bBeats;
        private bool bStriker;

        #region TAP ANIMATIONS

        /// <summary>
        /// Shrinks the view slightly and restores it, each half taking length ms; any exception
        /// from either step is caught and ignored, so callers never see a failure.
        /// </summary>
        public static async Task TapAnimations(View view, uint length = 100)
        {
            try
            {
                if (view is null)
                    return;

                // The starting scale is captured so the second step returns to it, e.g. 1.0 goes
                // to 0.98 and back to 1.0.
                var original = view.Scale;
                await view.ScaleTo(original - .02, length, Easing.CubicInOut);
                await view.ScaleTo(original, length, Easing.CubicInOut);
            }
            catch
            {
            }
        }

        public static void PopAnimation(View view, double start, double end, uint length)
        {
            if (view is null)
                return;

            // Animate is not awaited, so this method returns before the scale change from start to
            // end finishes; refresh is the frame interval in milliseconds.
            uint refresh = 16;
            view.Animate("Scale", new Animation(d => view.Scale = d, start, end, Easing.CubicIn), refresh, length);
        }

        #endregion

        #region ROTATION ANIMATIONS

        // Method that calls to rotate the object targeted 
        public async Task RotateContinously(View view, Easing easing, uint length = 1000)
        {
            if (view is null)
                return;
            if (Battery.EnergySaverStatus == EnergySaverStatus.On)
                return;

            // Turn on the rotation status so that the object will rotate
            bRotation = true;

            // For as long as bool returns true
            while (bRotation)
            {
                // Each pass rotates in six 60-degree steps to 60, 120 … 360, and the flag is only
                // checked after a full turn. When Rotation reaches 360, the reset on the next pass
                // makes RotateTo(60) move forward 60 degrees instead of back 300.
                int iCount = 1;
                while (iCount < 7)
                {
                    // Reset rotation to zero when we hit 360
                    if (view.Rotation >= 360)
                        view.Rotation = 0;

                    // Initiate the rotation...
                    await view.RotateTo((iCount * 60), length, easing);
                    iCount++;
                }
            }
        }

        #endregion

        #region STRIKE ANIMATION
        public enum StrikeAnimationDirections { VerticalFromTop, VerticalFromBottom, HorizontalFromLeft, HorizontalFromRight }

        public async Task StartStrikeAnimation(View view, uint length = 500, StrikeAnimationDirections orientation = StrikeAnimationDirections.VerticalFromTop)
        {
            if (view is null)
                return;
            if (Battery.EnergySaverStatus == EnergySaverStatus.On)
                return;

            bStriker = true;

            // For as long as bool returns true
            while (bStriker)
            {
                // Each pass jumps the view one height above its place and slides it to one height
                // below, e.g. Height 40 moves from -40 to 40 over length ms.
                view.TranslationY = view.Height * -1;
                await view.TranslateTo(0, view.Height, length, null);
            }

            // Runs only after the flag is cleared and the current slide has finished.
            view.TranslationY = 0;
        }

        public void StopStrikeAnimation()
        {
            bStriker = false;
        }
        #endregion

        #region SHAKE ANIMATION

        public async Task ShakeAnimation(View view, uint lengthPerShake = 250, int numberOfShakes = 3, int degrees = 25, bool bounceEffect = true)
        {
            if (view is null)
                return;
            if (Battery.EnergySaverStatus == EnergySaverStatus.On)
                return;

            // Integer division gives each half-swing half the time, e.g. 250 gives 125 ms.
            var shakeLength = lengthPerShake / 2;

            // Not awaited, so the enlargement runs alongside the swings.
            if (bounceEffect == true)
                view.ScaleTo(1.3, lengthPerShake);

            // Runs numberOfShakes minus one times; the default 3 gives two left-right swings, and
            // 1 or less gives none.
            for (int iCount = 1; iCount < numberOfShakes; iCount++)
            {
                await view.RotateTo(-degrees, shakeLength);
                await view.RotateTo(degrees, shakeLength);
            }

            // Neither the return to 0 nor the scale reset is awaited, so the task can complete
            // while they are still running.
            view.RotateTo(0, shakeLength);

            if (bounceEffect == true)
                view.ScaleTo(1.0, 250);
        }
        #endregion

        #region BEAT ANIMATION
        public enum BeatAnimationTypes { HeartBeat, SmoothBeat, BroadCast, SlowBeat }

        public async Task StartBeatAnimation(View view, uint length = 500, BeatAnimationTypes beatAnimationType = BeatAnimationTypes.HeartBeat)
        {
            if (view is null)
                return;
            if (Battery.EnergySaverStatus == EnergySaverStatus.On)
                return;

            Easing easingStart = Easing.CubicInOut;
            Easing easingEnd = Easing.CubicInOut;
            var iStartLength = length / 2;
            var iEndLength = length / 2;
            var dStartScale = .8;
            var dEndScale = 1.0;

            // BroadCast snaps to 0.3 in 1 ms, then springs back over the rest, e.g. 500 gives 499
            // ms. SlowBeat gives each half the full length, so one beat takes 2 × length.
            switch (beatAnimationType)
            {
                case BeatAnimationTypes.HeartBeat:
                    easingStart = Easing.CubicIn;
                    easingEnd = Easing.BounceOut;
                    break;
                case BeatAnimationTypes.SmoothBeat:
                    easingStart = Easing.CubicInOut;
                    easingEnd = Easing.CubicInOut;
                    break;
                case BeatAnimationTypes.BroadCast:
                    easingStart = Easing.Linear;
                    easingEnd = Easing.SpringOut;
                    iStartLength = 1;
                    iEndLength = length - iStartLength;
                    dStartScale = 0.3;
                    dEndScale = 1.0;
                    break;
                case BeatAnimationTypes.SlowBeat:
                    iStartLength = length;
                    iEndLength = length;
                    break;
            }

            bBeats = true;

            // For as long as bool returns true
            while (bBeats)
            {
                // The flag is checked only after six beats.
                for (int iCount = 1; iCount < 7; iCount++)
                {
                    await view.ScaleTo(dStartScale, iStartLength, easingStart);
                    await view.ScaleTo(dEndScale, iEndLength, easingEnd);
                }
            }
        }

        public void StopBeatAnimation(View view)
        {
            if (view is null)
                return;
            bBeats = false;
            if (Battery.EnergySaverStatus == EnergySaverStatus.On)
                return;

            view.Scale = 1.0;
            // Aborting cuts short only the step in progress; the loop still runs the rest of its
            // six beats before it sees the cleared flag.
            view.AbortAnimation("ScaleTo");
        }
        #endregion

        public void CancelRotation(View view)
        {
            if (view is null)
                return;
            // Stop the rotation...
            bRotation = false;
            if (Battery.EnergySaverStatus == EnergySaverStatus.On)
                return;

            view.Rotation = 0;
            // The rotation loop still finishes its remaining steps of the current turn before it
            // stops.
            view.AbortAnimation("RotateTo");
        }

        // Method that handles an up and down shaking animation or "bounce"
        public async Task StartBounce(View view, Easing easing)
        {
            if (view is null)
                return;
            if (Battery.EnergySaverStatus == EnergySaverStatus.On)
                return;

            bBounce = true;
            while (bBounce)
            {
                // Moves 5 units up, then 5 down, each in 250 ms, so the flag is checked once every
                // 500 ms.
                await view.TranslateTo(0, -5, 250, easing);
                await view.TranslateTo(0, 5, 250, easing);
            }
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers; the view is eased back to 0 before
        /// the translation handle is aborted.
        /// </summary>
        public async void CancelBounce(View view)
        {
            if (view is null)
                return;
            bBounce = false;
            if (Battery.EnergySaverStatus == EnergySaverStatus.On)
                return;

            await view.TranslateTo(0, 0, 250);
            view.AbortAnimation("TranslateTo");
        }
    }
}
