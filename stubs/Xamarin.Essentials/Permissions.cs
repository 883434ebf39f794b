// Stand-in for Xamarin.Essentials: Permissions and PermissionStatus. The person's answer to each permission is the device
// side's: Permissions.DeviceAnswers, keyed by the permission class name ("Camera", "Media", "StorageRead",
// "StorageWrite"); a missing key means Granted. CheckStatusAsync and RequestAsync answer from it; every request is
// recorded in Permissions.Requested (class names, in order).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public static Dictionary<string, PermissionStatus> DeviceAnswers { get; } = new Dictionary<string, PermissionStatus>();
        public static List<string> Requested { get; } = new List<string>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(new TPermission().Status());

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            TPermission permission = new TPermission();
            lock (Requested) Requested.Add(permission.Name);
            return Task.FromResult(permission.Status());
        }

        public abstract class BasePermission
        {
            internal string Name => GetType().Name;

            internal PermissionStatus Status()
            {
                lock (DeviceAnswers)
                    return DeviceAnswers.TryGetValue(Name, out PermissionStatus status) ? status : PermissionStatus.Granted;
            }
        }

        public class Camera : BasePermission { }
        public class Media : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
    }
}
