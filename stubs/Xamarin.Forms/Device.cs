// Stand-in for Xamarin.Forms: Device (platform "Android", phone idiom, main-thread dispatch and timers on MainLoop, named font sizes).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        public static string RuntimePlatform => Android;
        public static TargetIdiom Idiom => TargetIdiom.Phone;

        public static void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        // Calls callback on the UI thread every interval for as long as it returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            MainLoop.AddTimer(interval, callback);
        }

        // Android's sizes (sp) for the named sizes.
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return targetElementType == typeof(Button) ? 14 : targetElementType == typeof(Label) ? 14 : 18;
            }
        }
    }
}
