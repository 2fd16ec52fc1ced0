using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>N permitted per role, so the manager who checks is also the one who lets the manager go.</summary>
public class RoleApprovalTier
{
    /// <summary>
    /// Keyed on role and tier together, so a role can hold several tiers.
    /// </summary>
    public int RoleId { get; set; }
    public int ApprovalTierId { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }

    public virtual ApprovalTier? ApprovalTier { get; set; }
}
