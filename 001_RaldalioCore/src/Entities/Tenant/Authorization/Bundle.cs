/*
 * A named, coded group of permissions in one Domain. It links to permissions through
 * BundlePermission rows and to roles through RoleBundle rows, and lists in SortOrder.
 */
using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Authorization;

public class Bundle
{
    public int Id { get; set; }
    public string BundleCode { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    /// <summary>
    /// A new bundle is tagged View unless another tag is set.
    /// </summary>
    public BundleTag Tag { get; set; } = BundleTag.View;
    public string Intent { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, unlike Intent, which defaults to empty.
    /// </summary>
    public string? OpenQuestion { get; set; }
    public int SortOrder { get; set; }

    public virtual ICollection<BundlePermission> BundlePermissions { get; set; } = new List<BundlePermission>();
    public virtual ICollection<RoleBundle> RoleBundles { get; set; } = new List<RoleBundle>();
}
