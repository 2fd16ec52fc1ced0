using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

#nullable disable

/// <summary>
/// Nullable reference checks are off in this file, so strings without an initialiser, such as
/// NoTargetReason, start as null.
/// </summary>
public sealed class ApptStaffHoursDto
{
    public int PersonId { get; set; }
    public string Name { get; set; } = "";
    public string PeriodLabel { get; set; } = "";
    public ApptStaffHoursRange Range { get; set; }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public bool IsCurrent { get; set; }
    public double WorkedHours { get; set; }
    public double RosteredHours { get; set; }
    public double PaidNotWorkedHours { get; set; }
    /// <summary>Paid leave, holiday and public holidays attributable in this line's plain-English buckets.</summary>
    public double LeaveAndPhTakenHours { get; set; }
    public double PaidHours { get; set; }
    /// <summary>
    /// Target, available target, status and gap are nullable together: with no target there is
    /// nothing to compare worked hours against.
    /// </summary>
    public double? TargetHours { get; set; }
    public double? UnpaidAbsenceHours { get; set; }
    public double? AvailableTargetHours { get; set; }
    public StaffHoursStatus? Status { get; set; }
    public double? StatusGapHours { get; set; }
    public ApptHoursPersistenceDto Persistence { get; set; }

    /// <summary>
    /// Why there is no target, when that is why there is none.  "Not employed this period" or
    /// "Not in client care this period", both out the same way as a zero-hour casual who
    /// worked anyway.  Null when there is a target, or when neither of those is certain.
    /// </summary>
    public string NoTargetReason { get; set; }
    public double? GuaranteedHours { get; set; }
    public string GuaranteedWords { get; set; }
    /// <summary>
    /// Clashes is a count only; the clashing items themselves are not carried here.
    /// </summary>
    public int Clashes { get; set; }
    public double PlannedHours { get; set; }
    public List<ApptHoursItemDto> NeedsAction { get; set; } = new();
    public List<ApptHoursItemDto> Cancelled { get; set; } = new();
    public List<ApptHoursAbsenceDto> Absences { get; set; } = new();
    public List<ApptHoursItemDto> Also { get; set; } = new();
}

public sealed class ApptHoursPersistenceDto
{
    public StaffHoursStatus Status { get; set; }
    /// <summary>
    /// Count out of Of, for example 3 of 4 periods in the same status.
    /// </summary>
    public int Count { get; set; }
    public int Of { get; set; }
}

public sealed class ApptHoursItemDto
{
    public ApptHoursItemKind Kind { get; set; }
    public bool? Paid { get; set; }
    /// <summary>
    /// Count, Hours, Km and Date are each optional, so an item fills in only what its kind has.
    /// </summary>
    public int? Count { get; set; }
    public double? Hours { get; set; }
    /// <summary>
    /// Km is decimal rather than double so distances keep exact decimal places.
    /// </summary>
    public decimal? Km { get; set; }
    public DateTime? Date { get; set; }
}

public sealed class ApptHoursAbsenceDto
{
    public string Label { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    /// <summary>
    /// When WholeDays is true the Start and End times are dates; Hours still carries the hours
    /// counted for them.
    /// </summary>
    public bool WholeDays { get; set; }
    public bool? Paid { get; set; }
    public double Hours { get; set; }
}

public sealed class ApptFundedHoursDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public string PeriodLabel { get; set; } = "";
    public ApptFundedHoursRange Range { get; set; }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public List<ApptLineHoursDto> Lines { get; set; } = new();
    /// <summary>
    /// NoLine has no initialiser, so it is null unless set.
    /// </summary>
    public ApptNoLineHoursDto NoLine { get; set; }
    public double TotalHours { get; set; }
    /// <summary>
    /// Hours worked or booked in a period, whose reason for being unclaimed was known
    /// and written down — an existing unclaimed reason, such as not seen, marked done,
    /// authorised duplicate or wrong line, counted once, mixed with the newer reasons in
    /// one list, so filters, expanders and a print ignore "is this the old reason".
    /// </summary>
    public List<ApptUnclaimedHoursDto> NotClaimed { get; set; } = new();
}

public sealed class ApptUnclaimedHoursDto
{
    public UnclaimedReason Reason { get; set; }
    /// <summary>
    /// What was cancelled, when <see cref="Reason"/> is <see cref="UnclaimedReason.Cancelled"/>,
    /// lower case: "issued", "accepted" or "charged".
    /// </summary>
    public string Kind { get; set; }
    /// <summary>
    /// Hours and Shifts are totals for one reason, so each reason should appear once in the list.
    /// </summary>
    public double Hours { get; set; }
    public int Shifts { get; set; }
}

public sealed class ApptNoLineHoursDto
{
    public double UsedHours { get; set; }
    public double DeliveredHours { get; set; }
    public double ToReviewHours { get; set; }
    public double BookedHours { get; set; }
    /// <summary>
    /// OpenHours sits beside used, delivered, to-review and booked, matching the per-line totals.
    /// </summary>
    public double OpenHours { get; set; }
    public List<ApptKindHoursDto> Kinds { get; set; } = new();
    public List<ApptOutsideLineHoursDto> Outside { get; set; } = new();
}

/// <summary>A stretch of unallocated time worked while a line stood against the client.</summary>
public sealed class ApptOutsideLineHoursDto
{
    public DateTime Date { get; set; }
    public string Service { get; set; } = "";
    public int ServiceLineId { get; set; }
    public DateTime? LineStarts { get; set; }
    public DateTime? LineEnded { get; set; }
    public double Hours { get; set; }
}

public sealed class ApptKindHoursDto
{
    public string Kind { get; set; } = "";
    public double UsedHours { get; set; }
    public double DeliveredHours { get; set; }
    public double ToReviewHours { get; set; }
    public double BookedHours { get; set; }
    /// <summary>
    /// Coordination separates coordination hours from the rest within the same kind.
    /// </summary>
    public bool Coordination { get; set; }
}

public sealed class ApptLineHoursDto
{
    public int ServiceLineId { get; set; }
    public string Service { get; set; } = "";
    public string FullName { get; set; } = "";
    public string Funder { get; set; }
    public ClientHoursStatus Status { get; set; }
    /// <summary>
    /// WeeklyHours, AuthorisedHours, AnnualAllocation and LeftHours are null when the line carries
    /// no such figure.
    /// </summary>
    public double? WeeklyHours { get; set; }
    public bool Agreed { get; set; }
    public DateTime? EndsOn { get; set; }
    public bool Ongoing { get; set; }
    public DateTime? EndedOn { get; set; }
    public DateTime? StartsOn { get; set; }
    /// <summary>
    /// Null when the line's dates do not give a day count for this period.
    /// </summary>
    public int? DaysInRange { get; set; }
    public double? AuthorisedHours { get; set; }
    /// <summary>
    /// Per kind, worked in this period (so, in the period, not across the line), ordered
    /// by kind then coordination, with anything worked unclassified, or whose service
    /// type carries no authorisation class, under a single null kind at the end.
    /// </summary>
    public List<ApptKindHoursDto> Kinds { get; set; } = new();
    public double UsedHours { get; set; }
    public double DeliveredHours { get; set; }
    public double ToReviewHours { get; set; }
    public double BookedHours { get; set; }
    public double OpenHours { get; set; }
    public double? AnnualAllocation { get; set; }
    public double? LeftHours { get; set; }
    public List<ApptLineCancellationDto> Cancellations { get; set; } = new();
}

/// <summary>A client cancellation logged against a line, in the form a payment file wants it.</summary>
public sealed class ApptLineCancellationDto
{
    /// <summary>
    /// The same handle <see cref="Raldalio.Core.Accounting.ClientCancellationState.CreditKey"/>
    /// is keyed by, so that this list and those answers can be joined up here.
    /// </summary>
    public string Key { get; set; } = "";
    public DateTime Date { get; set; }
    public double Hours { get; set; }
    /// <summary>
    /// Key is meant to match the credit key so cancellations can be joined to their charge state.
    /// </summary>
    public bool OnAgencyInvoice { get; set; }
    /// <summary>
    /// Whether this cancellation ended up on an invoice the partner was charged despite
    /// it, and why, as settled in the finance area's counter-measures.
    /// </summary>
    public bool Charged { get; set; }
}

public sealed class ApptOverDto
{
    public int ServiceLineId { get; set; }
    public string Service { get; set; } = "";
    public string PeriodLabel { get; set; } = "";
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    /// <summary>
    /// LeftToCover is nullable while the used and authorised hours are always given.
    /// </summary>
    public double UsedHours { get; set; }
    public double AuthorisedHours { get; set; }
    public double? LeftToCover { get; set; }
}

public sealed class ApptHoursTravelDto
{
    /// <summary>
    /// How far back this report can reach at all, before it is asked to reach from a publish date
    /// forward — the build walks one shift per driver at a time, so a period that reaches from the
    /// day the system went live cannot be plucked off a call list.
    /// </summary>
    public ApptPeopleHoursSpan Span { get; set; }
    public DateTime PeriodFrom { get; set; }
    public DateTime PeriodTo { get; set; }
    /// <summary>
    /// TooLong is set when the asked period runs past MaxDays days; Rows then need not cover it.
    /// </summary>
    public int MaxDays { get; set; }
    public bool TooLong { get; set; }
    public List<ApptHoursTravelRowDto> Rows { get; set; } = new();
}

public sealed class ApptHoursTravelRowDto
{
    public int PersonId { get; set; }
    public string Name { get; set; } = "";
    public string Position { get; set; }
    public int Drives { get; set; }
    public int RightCount { get; set; }
    public int SpareCount { get; set; }
    /// <summary>
    /// Spare and short are minute totals across the gaps counted, so 2 gaps of 10 and 15 spare
    /// minutes give SpareMinutes 25.
    /// </summary>
    public int SpareMinutes { get; set; }
    public int TightCount { get; set; }
    public int ShortMinutes { get; set; }
    public int ExplainedCount { get; set; }
    public List<ApptSpareDto> Gaps { get; set; } = new();
    /// <summary>The team or teams this driver is put down for, so the report can tell one team from another.</summary>
    public int[] TeamIds { get; set; } = Array.Empty<int>();
    public string LeaderName { get; set; }
}
