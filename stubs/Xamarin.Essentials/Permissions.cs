// Stand-in for Xamarin.Essentials: Permissions and PermissionStatus. Every permission of the stand-in device is
// granted, so no request needs a prompt and no rationale is shown.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4,
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().ShouldShowRationale();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
            public abstract bool ShouldShowRationale();
        }

        public class BasePlatformPermission : BasePermission
        {
            /// <summary>
            /// These results are fixed in this stub: every check and request gives Granted at once,
            /// and no rationale is ever due. The library asks Android, where Denied or a prompt to
            /// the user can occur.
            /// </summary>
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
            public override bool ShouldShowRationale() => false;
        }

        public class Camera : BasePlatformPermission { }
        public class LocationAlways : BasePlatformPermission { }
        public class LocationWhenInUse : BasePlatformPermission { }
        public class StorageRead : BasePlatformPermission { }
    }
}
