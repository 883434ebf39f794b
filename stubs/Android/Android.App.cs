// Stand-in for Mono.Android: Android.App (Activity with its lifecycle, Application.Context, dialogs, the manifest attributes)
// and the device side the runner and the tests drive:
//   Android.App.DeviceHost: DataDirectory (app data: FilesDir, databases, external files), AssetsDirectory,
//   PackageName, PackageManager, Resources (DisplayMetrics), Launch<T>(Intent),
//   DeliverNewIntent, Toasts, OpenDialogs, StartedActivities (intent, request code; -1 = no result),
//   GrantedPermissions / PermissionAnswers (runtime permissions), AndroidId.
//   AlertDialog (and the date/time picker dialogs) have the stand-in members Title, Message, ButtonTexts, Press(text).
// Touch the UI state only on the UI thread (Xamarin.Forms.Internals.MainLoop.Invoke).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataMimeType { get; set; }
    }

    /// <summary>The application object; Application.Context is the process-wide context.</summary>
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    /// <summary>An activity: its intent, window and lifecycle callbacks (called by DeviceHost).</summary>
    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();

        public void Finish() { }
        public void FinishAffinity() => Finish();
        public View CurrentFocus => View.Focused;

        /// <summary>Granted when the user has allowed it (DeviceHost.GrantedPermissions).</summary>
        public Permission CheckSelfPermission(string permission) =>
            DeviceHost.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>Asks the user; the answers (DeviceHost.PermissionAnswers, missing = allowed) come back in OnRequestPermissionsResult.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => DeviceHost.PermissionAnswers.TryGetValue(p, out var answer) ? answer : Permission.Granted).ToArray();
            for (int i = 0; i < permissions.Length; i++) if (results[i] == Permission.Granted) DeviceHost.GrantedPermissions.Add(permissions[i]);
            Xamarin.Forms.Internals.MainLoop.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }
        public void StartActivityForResult(Intent intent, int requestCode) => DeviceHost.StartedActivities.Add((intent, requestCode));

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
    }

    /// <summary>A dialog window; shown alert dialogs are listed in DeviceHost.OpenDialogs until dismissed or hidden.</summary>
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { }
        public Window Window { get; } = new Window();
        public bool IsShowing { get; private set; }
        public event EventHandler DismissEvent;

        public void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            if (this is AlertDialog alert) DeviceHost.OpenDialogs.Add(alert);
        }
        public void Hide()
        {
            IsShowing = false;
            if (this is AlertDialog alert) DeviceHost.OpenDialogs.Remove(alert);
        }
        public void Dismiss()
        {
            if (!IsShowing) return;
            Hide();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A dialog with a title, a message or a view, and up to three buttons (positive, negative, neutral).</summary>
    public class AlertDialog : Dialog
    {
        const int Positive = -1, Negative = -2, Neutral = -3;
        readonly SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons =
            new SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>(Comparer<int>.Create((a, b) => b.CompareTo(a)));

        protected AlertDialog(Context context) : base(context) { }

        public string Title { get; private set; }
        public string Message { get; private set; }
        /// <summary>Stand-in: the texts of the buttons (positive, negative, neutral).</summary>
        public IReadOnlyList<string> ButtonTexts => buttons.Values.Select(b => b.Key).ToList();

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(Positive, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(Negative, text, handler);
        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(Neutral, text, handler);
        void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler) =>
            buttons[which] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);

        /// <summary>Stand-in: the user presses the button with this text: its handler runs, then the dialog is dismissed.</summary>
        public void Press(string text)
        {
            var button = buttons.FirstOrDefault(b => b.Value.Key == text);
            if (button.Value.Key == null) throw new ArgumentException("No button \"" + text + "\" in the dialog");
            button.Value.Value?.Invoke(this, new DialogClickEventArgs());
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetView(View view) => this;
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton2(text, handler); return this; }
            public AlertDialog Create() => dialog;
        }
    }

    /// <summary>Picks a date: "OK" calls the callback. Device side: DatePicker.UpdateDate, then Press.</summary>
    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetButton("OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs()));
            SetButton2("Cancel", null);
        }
        public DatePicker DatePicker { get; }

        public class DateSetEventArgs : EventArgs { }
    }

    /// <summary>Picks a time: "OK" hands the chosen time to the callback. Device side: Press.</summary>
    public class TimePickerDialog : AlertDialog
    {
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            HourOfDay = hourOfDay;
            Minute = minute;
            SetButton("OK", (s, e) => callBack?.Invoke(this, new TimeSetEventArgs(HourOfDay, Minute)));
            SetButton2("Cancel", null);
        }
        public int HourOfDay { get; private set; }
        public int Minute { get; private set; }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }

    /// <summary>The phone the app runs on (see the file comment).</summary>
    public static class DeviceHost
    {
        static string dataDirectory;
        /// <summary>The app-data folder (created when needed); by default a folder of this process under the temp folder.</summary>
        public static string DataDirectory
        {
            get => dataDirectory ??= Path.Combine(Path.GetTempPath(), "talrarel-device-" + System.Environment.ProcessId);
            set => dataDirectory = value;
        }
        /// <summary>The folder of the app's assets (fonts, pdfviewer); null = none.</summary>
        public static string AssetsDirectory { get; set; }
        public static string PackageName { get; set; } = "talrarel.mobile.droid";
        public static ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();
        public static PackageManager PackageManager { get; } = new PackageManager();
        public static Resources Resources { get; } = new Resources();
        public static AssetManager Assets { get; } = new AssetManager();
        public static ContentResolver ContentResolver { get; } = new ContentResolver();
        public static List<string> Toasts { get; } = new List<string>();
        /// <summary>Runtime permissions the user has allowed, and how the user answers a request (missing = allow).</summary>
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();
        public static Dictionary<string, Permission> PermissionAnswers { get; } = new Dictionary<string, Permission>();
        /// <summary>Settings.Secure.ANDROID_ID of the device.</summary>
        public static string AndroidId { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 16);
        public static List<AlertDialog> OpenDialogs { get; } = new List<AlertDialog>();
        public static List<(Intent Intent, int RequestCode)> StartedActivities { get; } = new List<(Intent, int)>();

        /// <summary>Starts an activity on the UI thread: Intent set, then OnCreate(null), OnStart().</summary>
        public static T Launch<T>(Intent intent) where T : Activity, new()
        {
            Xamarin.Forms.Internals.MainLoop.Start();
            return Xamarin.Forms.Internals.MainLoop.Invoke(() =>
            {
                var activity = new T { Intent = intent };
                activity.OnCreate(null);
                activity.OnStart();
                return activity;
            });
        }

        /// <summary>Hands a running (single-instance) activity a new intent: OnNewIntent on the UI thread.</summary>
        public static void DeliverNewIntent(Activity activity, Intent intent) =>
            Xamarin.Forms.Internals.MainLoop.Invoke(() => activity.OnNewIntent(intent));
    }
}
