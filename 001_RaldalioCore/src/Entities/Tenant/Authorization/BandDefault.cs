using System;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// The editable defaults for the six authority bands.
///
/// Seed-seed pattern, like <see cref="RoleSectionGate"/>: these rows are planted
/// once when the band table is empty, and never again after that, so an edit
/// survives a restart. Internal has no row — Internal is internal and its
/// permissions are not a band setting.
/// </summary>
public class BandDefault
{
    /// <summary>
    /// One row per band, keyed by the level; Internal never has a row.
    /// </summary>
    public AuthorityLevel AuthorityLevel { get; set; }

    /// <summary>Comma-joined permission keys. Key strings, not a join table, to match RolePermission's storage.</summary>
    public string PermissionKeys { get; set; } = string.Empty;

    public DateTime SeededAt { get; set; }
    public DateTime? ModifiedAt { get; set; }

    /// <summary>Who set it. Null means the seed put it there.</summary>
    public int? ModifiedByUserId { get; set; }
}
