/*
 * A named note tier with a Rank and audit stamps. RoleNoteTier rows give tiers to roles, and a
 * role may hold several.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

public class NoteTier
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Rank { get; set; }
    public DateTime CreatedAt { get; set; }
    public int? CreatedByUserId { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedByUserId { get; set; }
}
