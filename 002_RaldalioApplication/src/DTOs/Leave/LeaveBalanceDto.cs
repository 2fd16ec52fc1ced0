/*
 * Defines the data passed to and from the leave screens: a worker's own balances, a preview of a
 * leave request before it is sent, leave advances, cash-out at the end of service, ending leave
 * early, adding leave by hand, and leave reports. The types hold data only, with no logic.
 * LeavePreviewDto gathers the nested pieces: per-shift lines, per-type parts, notes and the effect
 * on the balance, and that balance effect holds its own ledger lines. The result types pair a
 * nullable Problem string with an id or a refreshed view.
 */
using Raldalio.Core.Payroll;
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.Leave;

public sealed class MyLeaveBalancesDto
{
    /// <summary>
    /// Starts as an empty list, not null, so callers can loop over it even when no balance is
    /// added.
    /// </summary>
    public List<MyLeaveBalanceDto> Balances { get; set; } = new();
    /// <summary>
    /// Holds 2 unless the producer sets another value. The KeepBackWeeks on LeaveBalanceAfterDto is
    /// a nullable double instead, so that one can carry no value at all.
    /// </summary>
    public double KeepBackWeeks { get; set; } = 2;
}

public sealed class MyLeaveBalanceDto
{
    public LeaveBalanceType Type { get; set; }
    /// <summary>
    /// String members here default to an empty string, so they read as "" rather than null unless
    /// null is assigned on purpose.
    /// </summary>
    public string Name { get; set; } = "";
    public LeaveBalanceUnits Units { get; set; }
    public string Words { get; set; } = "";
    public double Available { get; set; }
    public double Earned { get; set; }
    public double Accrual { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// Pending sits beside Available and Left. Together they carry three separate figures for one
    /// balance, and none of them is worked out in this type.
    /// </summary>
    public double Pending { get; set; }
    public string? PendingWords { get; set; }
    public double Left { get; set; }
}

/// <summary>
/// Everything shown before a leave request is sent: the worker, the date span, shift lines, type
/// parts, notes, the balance effect and the permission flags. Each list starts empty, while Balance
/// can stay null.
/// </summary>
public sealed class LeavePreviewDto
{
    public int WorkerId { get; set; }
    public string WorkerName { get; set; } = "";
    public bool Salaried { get; set; }
    public int WorkingDays { get; set; }
    public bool Mine { get; set; }
    public int? LeaveTypeId { get; set; }
    public string TypeName { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string DaysWords { get; set; } = "";
    public string DatesWords { get; set; } = "";
    public bool PublicHoliday { get; set; }
    public List<DateTime> Holidays { get; set; } = new();
    public bool OpensCover { get; set; }
    public double Hours { get; set; }
    public string? Empty { get; set; }
    public string? EndsOnNoShift { get; set; }
    public bool Incomplete { get; set; }
    public List<LeavePreviewShiftDto> Shifts { get; set; } = new();
    public List<LeavePreviewPartDto> Parts { get; set; } = new();
    public List<string> Notes { get; set; } = new();
    /// <summary>
    /// Left null when no single balance effect is given. Balances is a separate list that starts
    /// empty.
    /// </summary>
    public LeaveBalanceAfterDto? Balance { get; set; }
    public List<MyLeaveBalanceDto> Balances { get; set; } = new();
    public string? Problem { get; set; }
    public bool CanSendAndApprove { get; set; }
    public bool CanFileForOthers { get; set; }
    public string? AdvanceWords { get; set; }
    /// <summary>
    /// AdvanceId and RecordId are nullable ints, so a missing id is null rather than 0.
    /// </summary>
    public int? AdvanceId { get; set; }
    public bool CanAskAdvance { get; set; }
    public bool Taken { get; set; }
    public int? RecordId { get; set; }
    public bool CanAddByHand { get; set; }
}

/// <summary>
/// Describes a leave advance. ToUse and its words, and the leave form id and reference, are all
/// nullable, so each can be left unset.
/// </summary>
public sealed class LeaveAdvanceDto
{
    public string Standing { get; set; } = "";
    public string Words { get; set; } = "";
    public double? ToUse { get; set; }
    public string? ToUseWords { get; set; }
    public int? LeaveFormId { get; set; }
    public string? LeaveFormReference { get; set; }
    public bool CanPutInLeaveForm { get; set; }
}

public sealed class LeaveAdvanceResultDto
{
    /// <summary>
    /// Both members are nullable, so a caller has to check each one. Nothing here stops both from
    /// being set, or both from being null.
    /// </summary>
    public int? StartedId { get; set; }
    public string? Problem { get; set; }
}

// ---- At the very end of service ----

public sealed class LeaveCashOutPreviewDto
{
    public LeaveBalanceType Type { get; set; }
    public string Name { get; set; } = "";
    public double Max { get; set; }
    public string MaxWords { get; set; } = "";
    /// <summary>
    /// Starts empty. Each line has a label, a Now text and an optional After text.
    /// </summary>
    public List<LeaveCashOutLineDto> Lines { get; set; } = new();
    public string? Problem { get; set; }
    public DateTime? NextFrom { get; set; }
    public string? Note { get; set; }
}

public sealed class LeaveCashOutLineDto
{
    public string Label { get; set; } = "";
    public string Now { get; set; } = "";
    /// <summary>
    /// Can stay null, so a line may show only its Now value.
    /// </summary>
    public string? After { get; set; }
}

/// <summary>
/// A positional record whose members can only be set when it is built, through Back and an optional
/// Note.
/// </summary>
public sealed record LeaveEndEarlyRequest(DateTime Back, string? Note);

public sealed class LeaveEndEarlyPreviewDto
{
    public string? Problem { get; set; }
    public DateTime Back { get; set; }
    public DateTime LastDay { get; set; }
    public string DaysWords { get; set; } = "";
    public string DatesWords { get; set; } = "";
    public string Summary { get; set; } = "";
    /// <summary>
    /// Starts empty. Each shift's Stays flag sets it apart from the others in the list.
    /// </summary>
    public List<LeaveEndEarlyShiftDto> Shifts { get; set; } = new();
}

public sealed class LeaveEndEarlyShiftDto
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string? Kind { get; set; }
    public string Words { get; set; } = "";
    public bool Stays { get; set; }
}

/// <summary>
/// The effect of the previewed leave on one balance, with Available, Spent, After and a Short flag,
/// plus ledger lines. PaidTo, PaidToAt and KeepBackWeeks are nullable.
/// </summary>
public sealed class LeaveBalanceAfterDto
{
    public LeaveBalanceType Type { get; set; }
    public string Name { get; set; } = "";
    public LeaveBalanceUnits Units { get; set; }
    public string Words { get; set; } = "";
    public double Available { get; set; }
    public double Spent { get; set; }
    public double After { get; set; }
    public bool Short { get; set; }
    /// <summary>
    /// Starts empty. Each entry is a LeaveLedgerLineDto with a label, an amount and a LedgerKind.
    /// </summary>
    public List<LeaveLedgerLineDto> Ledger { get; set; } = new();
    public string? Warning { get; set; }
    public double Now { get; set; }
    public double OnStart { get; set; }
    public double Pending { get; set; }
    public string? PaidTo { get; set; }
    public DateTime? PaidToAt { get; set; }
    public double? KeepBackWeeks { get; set; }
}

public sealed class LeavePreviewShiftDto
{
    public string Key { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public double Hours { get; set; }
    public string? Kind { get; set; }
    public string Words { get; set; } = "";
    /// <summary>
    /// Typed as a type nested inside LeaveFormRules, so this DTO depends on that class.
    /// </summary>
    public LeaveFormRules.ShiftTake How { get; set; }
    public string? Part { get; set; }
    public int? PartTypeId { get; set; }
    public string When { get; set; } = "";
    public DateTime ShiftStart { get; set; }
    public DateTime ShiftEnd { get; set; }
    public bool CanSplit { get; set; }
    /// <summary>
    /// CutStart and CutEnd are nullable, unlike the Start/End and ShiftStart/ShiftEnd pairs, which
    /// always hold a value.
    /// </summary>
    public DateTime? CutStart { get; set; }
    public DateTime? CutEnd { get; set; }
    public bool Split { get; set; }
    public bool CheckedIn { get; set; }
    public int? ByHandId { get; set; }
    public string? Added { get; set; }
}

public sealed class LeavePreviewPartDto
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int LeaveTypeId { get; set; }
    public string TypeName { get; set; } = "";
    public string Words { get; set; } = "";
}

/// <summary>
/// A positional record, so two lines with the same label, amount and kind compare as equal.
/// </summary>
public sealed record LeaveLedgerLineDto(string Label, double Amount, LedgerKind Kind);

// ---- By hand ----

public sealed record LeaveByHandRequest(DateTime Start, DateTime End, string? Note);

public sealed class LeaveByHandResultDto
{
    public string? Problem { get; set; }
    /// <summary>
    /// Nullable, so the result may carry a Problem, a Preview, or neither.
    /// </summary>
    public LeavePreviewDto? Preview { get; set; }
}

// ---- Reports ----

public sealed class LeaveReportsDto
{
    public bool CanLink { get; set; }
    public List<LeaveReportDto> Reports { get; set; } = new();
}

public sealed class LeaveReportDto
{
    public int Id { get; set; }
    public string? Reference { get; set; }
    public string TypeName { get; set; } = "";
    public string TypeKey { get; set; } = "";
    public string Status { get; set; } = "";
    public bool Filed { get; set; }
    public DateTime Day { get; set; }
    public string? Detail { get; set; }
    public bool Linked { get; set; }
}

public sealed class LeaveReportRequest
{
    /// <summary>
    /// Both members are nullable, so a request can name a type key, a report id, both, or neither.
    /// </summary>
    public string? TypeKey { get; set; }
    public int? ReportId { get; set; }
}

public sealed class LeaveReportResultDto
{
    public string? Problem { get; set; }
    public int? StartedId { get; set; }
    /// <summary>
    /// Nullable, so the refreshed reports may be missing from a result.
    /// </summary>
    public LeaveReportsDto? Reports { get; set; }
}
