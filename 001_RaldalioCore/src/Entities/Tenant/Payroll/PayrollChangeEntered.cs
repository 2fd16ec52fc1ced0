using System;

namespace Raldalio.Core.Entities.Tenant.Payroll;

/// <summary>
/// <c>simple.PayrollChanges</c> — the day a payroll change was ENTERED,
/// which SIMPLE tells apart from the day it takes effect.
/// The change itself lives in
/// <c>simple.UserAudit</c> under this Id.
/// </summary>
public class PayrollChangeEntered
{
    /// <summary>UserAudit.Id of the change; SIMPLE's PayrollID.</summary>
    public int UserAuditId { get; set; }

    /// <summary>The day the change was entered.</summary>
    public DateTime EnteredAt { get; set; }

    /// <summary>Who entered it; absent for every real row.</summary>
    public int? EnteredById { get; set; }
}
