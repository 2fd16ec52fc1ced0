/*
 * Grants one bundle to one role by id. It records when, and the granter's Guid, which is null when
 * no granter was recorded.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

public class RoleBundle
{
    public int Id { get; set; }
    public int RoleId { get; set; }
    public int BundleId { get; set; }
    public DateTime GrantedAt { get; set; }
    public Guid? GrantedBy { get; set; }

    public virtual Role? Role { get; set; }
    public virtual Bundle? Bundle { get; set; }
}
