// Stand-in for Mono.Android: Android.Content (Context, Intent, ContentResolver), Android.Content.PM (PackageManager and the
// attribute enums) and Android.Content.Res (Resources with real ids and dimensions, AssetManager). Device side: the state
// behind them lives on Android.App.DeviceHost (DataDirectory, AssetsDirectory, PackageManager, Resources, ...);
// a content://authority/path uri handed to the app opens the file at /path.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>Access to the app's environment; every context of the process shares the device's state (DeviceHost).</summary>
    public abstract class Context : Java.Lang.Object
    {
        public virtual string PackageName => DeviceHost.PackageName;
        public virtual ApplicationInfo ApplicationInfo => DeviceHost.ApplicationInfo;
        public virtual AssetManager Assets => DeviceHost.Assets;
        public virtual ContentResolver ContentResolver => DeviceHost.ContentResolver;
        public virtual PackageManager PackageManager => DeviceHost.PackageManager;
        public virtual Resources Resources => DeviceHost.Resources;

        static Java.IO.File Dir(params string[] parts)
        {
            var path = Path.Combine(DeviceHost.DataDirectory, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
        public Java.IO.File FilesDir => Dir("files");
        public Java.IO.File GetExternalFilesDir(string type) => type == null ? Dir("external", "files") : Dir("external", "files", type);
        public Java.IO.File GetDatabasePath(string name) => new Java.IO.File(Path.Combine(Dir("databases").AbsolutePath, name));

        public bool DeleteDatabase(string name)
        {
            var path = GetDatabasePath(name).AbsolutePath;
            if (!File.Exists(path)) return false;
            File.Delete(path);
            foreach (var suffix in new[] { "-journal", "-wal", "-shm" }) File.Delete(path + suffix);
            return true;
        }

        /// <summary>
        /// Nothing is launched here: the intent is only recorded with request code -1, whereas
        /// Android starts a matching activity or throws ActivityNotFoundException.
        /// </summary>
        public virtual void StartActivity(Intent intent) => DeviceHost.StartedActivities.Add((intent, -1));

        public const string InputMethodService = "input_method";
        /// <summary>
        /// Only the input method name gives a service in this stub, unlike Android, which returns
        /// many other system services by name.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1 }

    public class DialogClickEventArgs : EventArgs
    {
    }

    /// <summary>An intent: action, data, type and extras.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Scheme => Data?.Scheme;
        public string Type { get; private set; }
        /// <summary>The extras, or null when there are none (as on Android).</summary>
        public Bundle Extras => extras == null || extras.IsEmpty ? null : extras;
        Bundle Bag => extras ??= new Bundle();

        /// <summary>
        /// The category is dropped here, unlike Android, which adds it to the intent's categories;
        /// AddFlags below likewise ignores its flags.
        /// </summary>
        public Intent AddCategory(string category) => this;
        /// <summary>
        /// Data is kept here, whereas Android's setType clears any data set before; SetDataAndType
        /// sets both.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) => this;
        public Intent PutExtra(string name, string value) { Bag.PutString(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { Bag.PutParcelable(name, value); return this; }
        public Intent PutExtra(string name, IParcelable[] value) { Bag.PutParcelableArray(name, value); return this; }
        public string GetStringExtra(string name) => extras?.GetString(name);

        /// <summary>
        /// The title is ignored here; Android also stores it as the chooser's title extra.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target);
    }

    /// <summary>Opens the data behind a uri: file:///path, and content://authority/path as the file at /path (the sharing app's file provider).</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeContent = "content";
        public const string SchemeFile = "file";

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme != SchemeFile && uri.Scheme != SchemeContent) throw new FileNotFoundException("No content provider: " + uri);
            return File.OpenRead(uri.Path);
        }
    }
}

namespace Android.Content.PM
{
    [Flags] public enum ApplicationInfoFlags { Debuggable = 2 }
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum LaunchMode { SingleInstance = 3 }
    public enum ScreenOrientation { Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags] public enum PackageInfoFlags { Signatures = 64, SigningCertificates = 134217728 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public ApplicationInfoFlags Flags { get; set; }
    }

    public class Signature : Java.Lang.Object
    {
        readonly byte[] bytes;
        public Signature(byte[] signature) { bytes = (byte[])signature.Clone(); }
        public byte[] ToByteArray() => (byte[])bytes.Clone();
    }

    public class SigningInfo : Java.Lang.Object
    {
        readonly Signature[] signers;
        internal SigningInfo(Signature[] signers) { this.signers = signers; }
        public Signature[] GetApkContentsSigners() => signers;
    }

    public class PackageInfo : Java.Lang.Object
    {
        public IList<Signature> Signatures { get; internal set; }
        public SigningInfo SigningInfo { get; internal set; }
    }

    public class NameNotFoundException : Exception { public NameNotFoundException(string name) : base(name) { } }

    /// <summary>The device's package manager. Device side: SystemFeatures, InstallerPackageName, Signatures.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureFace = "android.hardware.biometrics.face";

        public HashSet<string> SystemFeatures { get; } = new HashSet<string>();
        public string InstallerPackageName { get; set; }
        public List<Signature> Signatures { get; } = new List<Signature>();

        public bool HasSystemFeature(string name) => SystemFeatures.Contains(name);
        public string GetInstallerPackageName(string packageName) => Check(packageName) ? InstallerPackageName : null;

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            Check(packageName);
            var info = new PackageInfo();
            if (flags.HasFlag(PackageInfoFlags.Signatures)) info.Signatures = Signatures.ToArray();
            if (flags.HasFlag(PackageInfoFlags.SigningCertificates)) info.SigningInfo = new SigningInfo(Signatures.ToArray());
            return info;
        }

        static bool Check(string packageName) =>
            packageName == DeviceHost.PackageName ? true : throw new NameNotFoundException(packageName);
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets: files under DeviceHost.AssetsDirectory.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal string PathOf(string fileName) =>
            DeviceHost.AssetsDirectory == null ? null : Path.Combine(DeviceHost.AssetsDirectory, fileName);
    }

    /// <summary>Resources: identifiers of the framework dimensions and their values, scaled by the display density.</summary>
    public class Resources : Java.Lang.Object
    {
        const int FirstDimenId = 0x01050000;
        readonly List<KeyValuePair<string, float>> dimensionsDp = new List<KeyValuePair<string, float>>
        {
            new KeyValuePair<string, float>("android:dimen/status_bar_height", 24f),
            new KeyValuePair<string, float>("android:dimen/navigation_bar_height", 48f),
        };

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        /// <summary>The system's resources (the same display as the app's).</summary>
        public static Resources System => DeviceHost.Resources;

        /// <summary>
        /// Only the two dimensions listed above are known here, so any other name gives 0, while
        /// Android resolves many framework dimensions.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var key = defPackage + ":" + defType + "/" + name;
            int index = dimensionsDp.FindIndex(d => d.Key == key);
            return index < 0 ? 0 : FirstDimenId + index;
        }

        public int GetDimensionPixelSize(int id)
        {
            int index = id - FirstDimenId;
            if (index < 0 || index >= dimensionsDp.Count) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            float px = dimensionsDp[index].Value * DisplayMetrics.Density;
            int size = (int)(px + 0.5f);
            return size == 0 && px > 0 ? 1 : size;
        }

        public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }
    }
}
