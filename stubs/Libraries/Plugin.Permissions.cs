// Stand-in for Plugin.Permissions, which the registry does not serve. It answers as a phone whose
// user grants each permission when it is asked for.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new GrantingPermissions();
    }

    class GrantingPermissions : IPermissions
    {
        readonly HashSet<Permission> granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            // Before any request this stub reports Denied, whereas the real plugin reports the
            // status the phone already holds, which may be Granted.
            return Task.FromResult(granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            granted.UnionWith(permissions);
            return Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
        }
    }
}
