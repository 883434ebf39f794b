// Stand-in for Xamarin.Essentials: SecureStorage — the app's key/value secrets, kept (as JSON) in the file
// shared_prefs/<package>.xamarinessentials.json under Android.App.DeviceHost.DataDirectory, so they survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Android.App.DeviceHost.DataDirectory, "shared_prefs", Android.App.DeviceHost.PackageName + ".xamarinessentials.json");

        public static Task<string> GetAsync(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate)
                return Task.FromResult(Load().TryGetValue(key, out string value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (value == null) throw new ArgumentNullException(nameof(value));
            lock (gate)
            {
                Dictionary<string, string> values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // Values are written as plain, unencrypted JSON in this stub, unlike
                // Xamarin.Essentials on Android, which encrypts each value with a key held in the
                // Android KeyStore before storing it.
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
            return Task.CompletedTask;
        }

        static Dictionary<string, string> Load()
            => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
    }
}
