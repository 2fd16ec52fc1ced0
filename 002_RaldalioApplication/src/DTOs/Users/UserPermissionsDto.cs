/*
 * Carries a user's role, rank, permission keys and session and feature flags as one object.
 * FromPermissions builds it from a role and a list of permission keys, and it sets five
 * convenience flags by exact key matches at construction time. IsAdministrator is computed on read
 * and left out of JSON output. HasPermission checks against whatever list Permissions holds at
 * call time, while the convenience flags keep the values from construction.
 */
using System.Text.Json.Serialization;

namespace Raldalio.Application.DTOs.Users;

public class UserPermissionsDto
{
    public int UserId { get; set; }
    public int RoleRank { get; set; }

    public bool IsSuperAdmin { get; set; }

    /// <summary>
    /// Null means no explicit setting, so IsAdministrator falls back to the rank threshold.
    /// </summary>
    public bool? Administers { get; set; }

    /// <summary>
    /// Super admin wins outright. Otherwise an explicit Administers value decides, so false with
    /// rank 20000 gives false. When Administers is null, rank 10000 gives true and rank 9999 gives
    /// false.
    /// </summary>
    [JsonIgnore]
    public bool IsAdministrator => IsSuperAdmin || (Administers ?? RoleRank >= 10000);

    public bool DecidesAccessRequests { get; set; }

    public bool ReachesHouse { get; set; }

    public bool AppointmentsOn { get; set; }
    public bool MedicationsOn { get; set; }

    public bool DemoOn { get; set; }
    public bool DemoAsksWho { get; set; }

    public int? OneClientId { get; set; }

    public int? ActingForClientId { get; set; }
    public string? ActingForClientName { get; set; }

    public string? SignedInAsName { get; set; }

    public bool HeldToTicks { get; set; }
    public uint? LoginTicks { get; set; }

    public bool RosteredPosition { get; set; }

    public bool IsClient { get; set; }

    public bool ReadsPolicies { get; set; }

    public string[]? Modules { get; set; }
    public string? ModulesStamp { get; set; }

    /// <summary>
    /// CanManageUsers is true if any one of the three user keys is present. The caller's list is
    /// assigned by reference, not copied, so later changes to it show up in HasPermission but not
    /// in the flags set here.
    /// </summary>
    public static UserPermissionsDto FromPermissions(int userId, string roleName, int roleRank,
        List<string> permissions, bool isSuperAdmin = false, bool? administers = null)
    {
        return new UserPermissionsDto
        {
            UserId = userId,
            RoleName = roleName,
            RoleRank = roleRank,
            IsSuperAdmin = isSuperAdmin,
            Administers = administers,
            Permissions = permissions,
            // Convenience flags for common checks
            CanManageRoles = permissions.Contains("TENANT_ADMIN_MANAGE_ROLES"),
            CanManageUsers = permissions.Contains("USERS_CREATE") || permissions.Contains("USERS_EDIT") || permissions.Contains("USERS_DELETE"),
            CanViewAllUsers = permissions.Contains("STAFF_NOTES_VIEW"),
            CanViewAllClients = permissions.Contains("CLIENTS_VIEW_ALL"),
            CanViewAllRosters = permissions.Contains("ROSTER_VIEW_ALL")
        };
    }

    /// <summary>
    /// Defaults to empty so it is non-null even when an initializer omits it.
    /// </summary>
    public string RoleName { get; set; } = string.Empty;
    public List<string> Permissions { get; set; } = new();

    // Convenience flags for common permission checks
    public bool CanManageRoles { get; set; }
    public bool CanManageUsers { get; set; }
    public bool CanViewAllUsers { get; set; }
    public bool CanViewAllClients { get; set; }
    public bool CanViewAllRosters { get; set; }

    /// <summary>
    /// Uses an exact, case-sensitive linear search of the list, so a key differing only in case
    /// returns false.
    /// </summary>
    public bool HasPermission(string permissionKey)
    {
        return Permissions.Contains(permissionKey);
    }
}
