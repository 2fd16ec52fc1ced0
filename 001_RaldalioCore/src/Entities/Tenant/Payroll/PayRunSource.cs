using Raldalio.Core.Payroll;
using System;

namespace Raldalio.Core.Entities.Tenant.Payroll;

/// <summary>
/// One source decision a run made, whatever it decided: a
/// shift it paid, a pending KM row it covered, or the verdict the file
/// repeats unchanged (Pass or Not Worked).
/// </summary>
public class PayRunSource
{
    /// <summary>
    /// The decision's own key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The PayRun that made this decision.
    /// </summary>
    public int RunId { get; set; }

    /// <summary>The shift's own base key — every source kind has one.</summary>
    public string SourceKey { get; set; } = string.Empty;

    /// <summary>
    /// Whether this was a shift, a pending KM row or a repeated verdict.
    /// </summary>
    public PaySourceKind Kind { get; set; }

    /// <summary>
    /// Nullable, because not every source kind is a shift.
    /// </summary>
    public int? ShiftId { get; set; }

    /// <summary>The base's staff member — only MeetingExpense.WorkerId answers.</summary>
    public int StaffId { get; set; }

    /// <summary>Its local start — only a Shift carries one; null means none.</summary>
    public DateTime? StartsAt { get; set; }

    /// <summary>
    /// What the run decided about this source; one row is kept whatever the verdict.
    /// </summary>
    public PaySourceVerdict Verdict { get; set; }
}
