using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>A role may hold more than one tier.</summary>
public class RoleNoteTier
{
    /// <summary>
    /// Keyed on role and tier together, so a role can hold several tiers.
    /// </summary>
    public int RoleId { get; set; }
    public int NoteTierId { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }

    public virtual NoteTier? NoteTier { get; set; }
}
