namespace Raldalio.Application.DTOs.Payroll;

/// <summary>
/// One leader with something still to approve — Payroll's chase.
/// </summary>
public sealed class PayrollLockingLeaderDto
{
    /// <summary>
    /// Null where a shift has no leader, so those shifts still have a row to chase.
    /// </summary>
    public int? LeaderId { get; set; }

    public string Name { get; set; } = "";

    /// <summary>How many had no answer at all, or one to change.</summary>
    public int Left { get; set; }

    /// <summary>The earliest of the lot — the one that has waited longest.</summary>
    public DateTime? Oldest { get; set; }

    /// <summary>The teams those shifts are for.</summary>
    public List<string> Teams { get; set; } = [];

    /// <summary>When Payroll last reminded, and who pressed it.</summary>
    public DateTime? RemindedAt { get; set; }

    public string? RemindedBy { get; set; }
}

/// <summary>Who to remind — a named leader, or everyone still owing.</summary>
public sealed class PayrollRemindRequest
{
    /// <summary>0 for everyone; one leader's Id for them alone.</summary>
    public int LeaderId { get; set; }
}

public sealed class PayrollRemindResultDto
{
    /// <summary>
    /// Set when the reminder was refused, and then Count and RemindedAt say nothing.
    /// </summary>
    public string? Problem { get; set; }

    public DateTime? RemindedAt { get; set; }

    public string? RemindedBy { get; set; }

    public int Count { get; set; }
}

/// <summary>The approvals-due setting, as Payroll saves it.</summary>
public sealed class PayrollApprovalsDueRequest
{
    /// <summary>Days since the pay end date.</summary>
    public int Days { get; set; }

    /// <summary>Minutes after midnight.</summary>
    public int Minutes { get; set; }
}

public sealed class PayrollApprovalsDueResultDto
{
    /// <summary>
    /// Days and Minutes echo what was saved, so the screen shows the setting that took effect.
    /// </summary>
    public string? Problem { get; set; }

    public int Days { get; set; }
    public int Minutes { get; set; }
}
