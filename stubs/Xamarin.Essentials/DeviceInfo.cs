// Stand-in for Xamarin.Essentials: DeviceInfo, DevicePlatform, DeviceType, AppInfo and Battery — what the app reads about
// the phone it runs on and about itself. The phone is an Android handset; the device side may set DeviceInfo.Version,
// DeviceInfo.DeviceType, Battery.EnergySaverStatus and AppInfo.Version (default: the version of the app's own assembly,
// i.e. the activity handed to Platform.Init, else the entry assembly).
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum DeviceType { Unknown, Physical, Virtual }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        /// <summary>Android release of the phone (device side may change it).</summary>
        public static Version Version { get; set; } = new Version(14, 0);

        /// <summary>Physical handset unless the device side says it is an emulator.</summary>
        public static DeviceType DeviceType { get; set; } = DeviceType.Physical;
    }

    public static class AppInfo
    {
        static Version version;

        /// <summary>The app's version: set by the device side, else that of the app's assembly.</summary>
        public static Version Version
        {
            get => version ?? (Xamarin.Essentials.Platform.AppAssembly ?? Assembly.GetEntryAssembly())?.GetName().Version ?? new Version(1, 0);
            set => version = value;
        }
    }

    public enum EnergySaverStatus { Unknown, On, Off }

    public static class Battery
    {
        /// <summary>Battery saver of the phone (device side may turn it on).</summary>
        public static EnergySaverStatus EnergySaverStatus { get; set; } = EnergySaverStatus.Off;
    }
}
