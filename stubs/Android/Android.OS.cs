// Stand-in for Mono.Android: Android.OS (Build, Bundle, Environment, Message, StrictMode), Android.Net.Uri (parsed for real),
// Android.Net.Http, Android.Manifest, Android.Provider (MediaStore, Settings.Secure) and Android.Runtime, as the app calls them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable { }

    public interface IBinder { }

    public enum BuildVersionCodes { Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level of the device (device side: settable).</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public static class Environment
    {
        public const string DirectoryDcim = "DCIM";
    }

    /// <summary>A key/value bag; strings are kept as java.lang.String, parcelables as they are.</summary>
    public class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public ICollection<string> KeySet() => values.Keys;
        public bool IsEmpty => values.Count == 0;
        public Java.Lang.Object Get(string key) =>
            values.TryGetValue(key, out var v) ? (v is string s ? new Java.Lang.String(s) : v as Java.Lang.Object) : null;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public void PutString(string key, string value) => values[key] = value;
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public void PutParcelableArray(string key, IParcelable[] value) => values[key] = value;
        internal object GetValue(string key) => values.TryGetValue(key, out var v) ? v : null;
    }

    /// <summary>android.os.Message (no handler here obtains one, so SendToTarget has no one to hand it to).</summary>
    public class Message : Java.Lang.Object
    {
        public Java.Lang.Object Obj { get; set; }
        /// <summary>
        /// This does nothing here, whereas Android passes the message to its target handler and
        /// fails with a NullPointerException when there is none.
        /// </summary>
        public void SendToTarget() { }
    }

    public static class StrictMode
    {
        /// <summary>
        /// The policy is ignored here; Android installs it for the process.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) { }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }
}

namespace Android.Net
{
    /// <summary>android.net.Uri over its text: scheme, scheme-specific part, authority, path, query and fragment as Android splits them.</summary>
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;
        /// <summary>
        /// Null becomes empty text here, whereas Android's Uri.parse throws a NullPointerException
        /// for null.
        /// </summary>
        Uri(string text) { this.text = text ?? ""; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        /// <summary>
        /// A null ssp is taken as empty here; Android's fromParts throws a NullPointerException for
        /// a null scheme or ssp.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + System.Uri.EscapeDataString(ssp ?? "") + (fragment == null ? "" : "#" + System.Uri.EscapeDataString(fragment)));

        int SchemeEnd
        {
            get
            {
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (c == ':') return i;
                    // Scanning stops at '/', '?' or '#', so "a/b:c" has no scheme here, while
                    // Android takes the first ':' anywhere and reads the scheme "a/b".
                    if (c == '/' || c == '?' || c == '#') return -1;
                }
                return -1;
            }
        }
        int FragmentStart => text.IndexOf('#');
        string EncodedSsp
        {
            get
            {
                int start = SchemeEnd + 1, end = FragmentStart < 0 ? text.Length : FragmentStart;
                return text.Substring(start, end - start);
            }
        }
        string EncodedAuthority
        {
            get
            {
                var ssp = EncodedSsp;
                if (!ssp.StartsWith("//")) return null;
                int end = ssp.IndexOfAny(new[] { '/', '?' }, 2);
                return end < 0 ? ssp.Substring(2) : ssp.Substring(2, end - 2);
            }
        }
        string EncodedPathAndQuery
        {
            get
            {
                var ssp = EncodedSsp;
                var authority = EncodedAuthority;
                return authority == null ? ssp : ssp.Substring(2 + authority.Length);
            }
        }

        static string Decode(string s) => s == null ? null : System.Uri.UnescapeDataString(s);
        public string Scheme => SchemeEnd < 0 ? null : text.Substring(0, SchemeEnd);
        public string SchemeSpecificPart => Decode(EncodedSsp);
        public string Fragment => FragmentStart < 0 ? null : Decode(text.Substring(FragmentStart + 1));
        public string Path
        {
            get
            {
                if (Scheme != null && !EncodedSsp.StartsWith("/")) return null;
                var pq = EncodedPathAndQuery;
                int q = pq.IndexOf('?');
                return Decode(q < 0 ? pq : pq.Substring(0, q));
            }
        }
        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
        public const int SslUntrusted = 3;
        public SslError(int error, string url) { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Any setting other than the Android id gives null in this stub, unlike Android, which
            /// reads the stored setting.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                name == AndroidId ? Android.App.DeviceHost.AndroidId : null;
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Runtime
{
    /// <summary>A Java array seen from .NET (what an array of Java objects becomes when passed as one Java.Lang.Object).</summary>
    public class JavaArray<T> : Java.Lang.Object, IReadOnlyList<T>
    {
        readonly List<T> items;
        public JavaArray(IEnumerable<T> items) { this.items = new List<T>(items); }
        public T this[int index] => items[index];
        public int Count => items.Count;
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>Xamarin.Android fills the generated Resource ids here; the stand-in's ids are fixed (Resources), so there is nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
