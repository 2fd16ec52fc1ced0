/*
 * One permission, named by its PermissionKey string and grouped by Category and Module. Its
 * RolePermission rows link it to roles.
 */
using System.Collections.Generic;

namespace Raldalio.Core.Entities.Tenant.Authorization;

public class Permission
{
    public int Id { get; set; }
    public string PermissionKey { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string Category { get; set; } = string.Empty;
    /// <summary>
    /// A permission whose Module is never set falls under "core.auth".
    /// </summary>
    public string Module { get; set; } = "core.auth";
    public string? Subject { get; set; }
    public string? AdditionalContext { get; set; }
    public int SortOrder { get; set; }

    public virtual ICollection<RolePermission> RolePermissions { get; set; } = new List<RolePermission>();
}
