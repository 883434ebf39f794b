// Stand-in for Xamarin.Forms: Easing, Animation, AnimationExtensions and ViewExtensions. Nothing is drawn, so every animation
// completes at once: it sets the end value and calls the callbacks with the end value and "finished". The Task<bool> of
// FadeTo/ScaleTo/... (false = ran to the end, true = aborted) completes one frame (16 ms) later on the UI loop, so that the
// app's `while (running) await view.RotateTo(...)` loops yield instead of hanging the UI thread; AbortAnimation ends it at once.
// An animation restarted on the same view over and over without a pause (an endless spinner) runs every 100 ms in the
// background of the UI loop, where it no longer keeps MainLoop.WaitIdle waiting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Easing
    {
        // Nothing is drawn, so the curve is never evaluated.
        public Easing(Func<double, double> easingFunc) { if (easingFunc == null) throw new ArgumentNullException(nameof(easingFunc)); }
        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing CubicIn = new Easing(x => x * x * x);
        public static readonly Easing CubicInOut = new Easing(x => x < 0.5 ? Math.Pow(x * 2.0, 3.0) / 2.0 : (Math.Pow((x - 1) * 2.0, 3.0) + 2.0) / 2.0);
        public static readonly Easing BounceOut = new Easing(p => p < 1 / 2.75f ? 7.5625f * p * p : p < 2 / 2.75f ? 7.5625f * (p -= 1.5f / 2.75f) * p + .75f : p < 2.5 / 2.75 ? 7.5625f * (p -= 2.25f / 2.75f) * p + .9375f : 7.5625f * (p -= 2.625f / 2.75f) * p + .984375f);
        public static readonly Easing SpringOut = new Easing(x => (x - 1) * (x - 1) * ((1.70158 + 1) * (x - 1) + 1.70158) + 1);
    }

    public class Animation
    {
        readonly Action<double> _step;
        readonly Action _finished;
        readonly double _end;

        public Animation(Action<double> callback, double start = 0.0f, double end = 1.0f, Easing easing = null, Action finished = null)
        {
            _step = callback ?? throw new ArgumentNullException(nameof(callback)); _end = end; _finished = finished;
        }

        // Runs to the end at once.
        internal void Complete() { _step(_end); _finished?.Invoke(); }
    }

    public static class AnimationExtensions
    {
        // A repeat callback is not asked: the animation is over in one go, as if it stopped after its first run.
        public static void Animate(this IAnimatable self, string name, Animation animation, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            animation.Complete();
            finished?.Invoke(1.0, false);
        }

        public static void Animate(this IAnimatable self, string name, Action<double> callback, double start, double end, uint rate = 16, uint length = 250,
            Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            callback(end);
            finished?.Invoke(end, false);
        }

        public static bool AbortAnimation(this IAnimatable self, string handle) => Running.Abort(self, handle);
    }

    // The tasks of the view animations still waiting for their frame.
    static class Running
    {
        static readonly Dictionary<(IAnimatable, string), TaskCompletionSource<bool>> s_tasks = new Dictionary<(IAnimatable, string), TaskCompletionSource<bool>>();
        static readonly Dictionary<(IAnimatable, string), (DateTime last, int count)> s_repeats = new Dictionary<(IAnimatable, string), (DateTime, int)>();

        internal static Task<bool> Start(IAnimatable view, string name)
        {
            var tcs = new TaskCompletionSource<bool>();
            Abort(view, name);
            bool endless;
            lock (s_tasks)
            {
                s_tasks[(view, name)] = tcs;
                var now = DateTime.UtcNow;
                var r = s_repeats.TryGetValue((view, name), out var x) && now - x.last < TimeSpan.FromSeconds(1) ? (now, x.count + 1) : (now, 1);
                s_repeats[(view, name)] = r;
                endless = r.Item2 > 12;
            }
            Internals.MainLoop.AddTimer(TimeSpan.FromMilliseconds(endless ? 100 : 16), () =>
            {
                lock (s_tasks) if (s_tasks.TryGetValue((view, name), out var t) && t == tcs) s_tasks.Remove((view, name));
                tcs.TrySetResult(false);
                return false;
            }, endless);
            return tcs.Task;
        }

        internal static bool Abort(IAnimatable view, string name)
        {
            TaskCompletionSource<bool> tcs;
            lock (s_tasks) { if (!s_tasks.TryGetValue((view, name), out tcs)) return false; s_tasks.Remove((view, name)); }
            return tcs.TrySetResult(true);
        }
    }

    public static class ViewExtensions
    {
        static Task<bool> Run(VisualElement view, string name, Action set)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            set();
            return Running.Start(view, name);
        }

        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) => Run(view, nameof(FadeTo), () => view.Opacity = opacity);
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null) => Run(view, nameof(TranslateTo), () => { view.TranslationX = x; view.TranslationY = y; });
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) => Run(view, nameof(ScaleTo), () => view.Scale = scale);
        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) => Run(view, nameof(RotateTo), () => view.Rotation = rotation);
    }
}
