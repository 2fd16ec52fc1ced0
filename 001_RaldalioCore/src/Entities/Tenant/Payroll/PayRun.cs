using Raldalio.Core.Payroll;
using System;

namespace Raldalio.Core.Entities.Tenant.Payroll;

/// <summary>
/// One produced payroll file over one fortnight, kept even after it is replaced or closed so its
/// history stays readable.
/// </summary>
public class PayRun
{
    /// <summary>
    /// PayRunLine, PayRunSource, PayRunFile and ShiftKmKept all point at this through RunId.
    /// </summary>
    public int Id { get; set; }

    /// <summary>The worked-pay fortnight — pins WHAT the line includes.</summary>
    public DateTime PeriodStart { get; set; }

    /// <summary>
    /// Closes the fortnight that PeriodStart opens; lines outside the two are not part of the run.
    /// </summary>
    public DateTime PeriodEnd { get; set; }

    /// <summary>
    /// Which source the run read its figures from.
    /// </summary>
    public PayRunReadFrom ReadFrom { get; set; }

    /// <summary>
    /// Header totals are stored for the summary, not summed again from the lines when read.
    /// </summary>
    public int LineCount { get; set; }

    public int StaffPaid { get; set; }

    /// <summary>
    /// Decimal totals, so the figures add up without binary rounding; the lines themselves use
    /// double.
    /// </summary>
    public decimal Hours { get; set; }

    public decimal Km { get; set; }

    public decimal Reimbursements { get; set; }

    /// <summary>
    /// Empty rather than null when no file name has been set.
    /// </summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// Empty rather than null until a hash is stored.
    /// </summary>
    public string FileHash { get; set; } = string.Empty;

    /// <summary>
    /// The answer the run was made over, kept as the click controller derived
    /// it: blank, or words naming the ONE real thing in the way. The Close
    /// card keeps offering only a Locked run even when it was not made clean.
    /// </summary>
    public string MadeOverReadiness { get; set; }

    /// <summary>
    /// When the run was made; ClosedAt and ReplacedAt record the later steps.
    /// </summary>
    public DateTime MadeAt { get; set; }

    /// <summary>
    /// Nullable, so a run may name no maker.
    /// </summary>
    public int? MadeById { get; set; }

    /// <summary>The run that superseded this one. Null as long as it stands.</summary>
    public int? ReplacedById { get; set; }

    /// <summary>When it was superseded — why it leaves Payroll's working year.</summary>
    public DateTime? ReplacedAt { get; set; }

    /// <summary>When it was closed. Null = still open; never cleared once set.</summary>
    public DateTime? ClosedAt { get; set; }

    /// <summary>
    /// Set together with ClosedAt.
    /// </summary>
    public int? ClosedById { get; set; }
}
