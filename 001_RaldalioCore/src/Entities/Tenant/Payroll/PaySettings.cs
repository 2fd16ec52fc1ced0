using System;

namespace Raldalio.Core.Entities.Tenant.Payroll;

/// <summary>
/// The tenant's payroll working year — SINGLETON, <see cref="Id"/> is always
/// 1 (decided: one cycle per tenant; a per-customer
/// rule waits for a customer that needs one).
/// </summary>
public class PaySettings
{
    /// <summary>
    /// Always 1 for the singleton row.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Start of the tenant's payroll working year.
    /// </summary>
    public DateTime CycleStart { get; set; }

    /// <summary>
    /// Null while nothing is locked; LockedAt and LockedById record the lock as it is set.
    /// </summary>
    public DateTime? LockedTo { get; set; }

    public DateTime? LockedAt { get; set; }

    public int? LockedById { get; set; }
}
