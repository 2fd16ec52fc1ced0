/*
 * A named approval tier with a numeric Rank and creation and last-change stamps; RoleApprovalTier
 * rows link roles to tiers by id.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

public class ApprovalTier
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Rank { get; set; }
    public string? SeedKey { get; set; }
    public DateTime CreatedAt { get; set; }
    public int? CreatedByUserId { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedByUserId { get; set; }
}
