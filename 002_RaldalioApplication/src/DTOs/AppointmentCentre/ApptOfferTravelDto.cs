using Raldalio.Application.DTOs.Leave;
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>Who has been asked about a shift.</summary>
public sealed class ApptOfferDto
{
    /// <summary>
    /// Each offer is tied to one worker id, so a worker appears at most once in a shift's list only
    /// if the service keeps it that way; nothing here enforces it.
    /// </summary>
    public int WorkerId { get; set; }
    public string Name { get; set; } = "";
    public CoverInterestState State { get; set; }
    public DateTime At { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public string? Left { get; set; }

    /// <summary>The person who left the offer.</summary>
    public string? By { get; set; }

    /// <summary>
    /// Set when the offer has no named person behind it, so By and Name cannot be relied on for
    /// display.
    /// </summary>
    public bool Unnamed { get; set; }
}

public sealed class ApptRemoveOffSickRequest
{
    public int FormId { get; set; }
}

/// <summary>Record a person off sick across a stretch of days.</summary>
public sealed class ApptOffSickRequest
{
    public int WorkerId { get; set; }
    public DateTime From { get; set; }
    /// <summary>
    /// Counted on top of From, so zero means a single day rather than no days at all.
    /// </summary>
    public int MoreDays { get; set; }
    public string? Key { get; set; }
    /// <summary>
    /// Hours is optional, so a half day carries its meaning through this flag rather than through a
    /// number of hours.
    /// </summary>
    public bool HalfDay { get; set; }
    /// <summary>How many hours they can not work.</summary>
    public double? Hours { get; set; }
    /// <summary>The staff member's own note.</summary>
    public string? Note { get; set; }
}

/// <summary>What an off-sick report will leave the manager with.</summary>
public sealed class ApptOffSickDto
{
    public string Name { get; set; } = "";
    public string Days { get; set; } = "";
    public string? Problem { get; set; }
    /// <summary>Null when leave has not gone on.</summary>
    public LeavePreviewDto? Preview { get; set; }
    /// <summary>Reporting for yourself — the wording is about me, not about X.</summary>
    public bool Own { get; set; }
    public bool Salaried { get; set; }
    public string? Reference { get; set; }
    /// <summary>
    /// Opened and Removed are counts, so zero on both means the report changed no shifts.
    /// </summary>
    public int Opened { get; set; }
    public int Removed { get; set; }
}

/// <summary>Mark a shift as not going ahead, or undo that.</summary>
public sealed class ApptNotGoneAheadRequest
{
    public string Key { get; set; } = "";
    /// <summary>
    /// The version goes back with the key, so a change can be told apart from one made against a
    /// staler copy of the shift.
    /// </summary>
    public int Version { get; set; }
    public string? Reason { get; set; }
    /// <summary>
    /// With Undo set, the same request reverses the mark, and Reason has nothing to record.
    /// </summary>
    public bool Undo { get; set; }
}

/// <summary>What a person sees of their own side of cover.</summary>
public sealed class ApptMyCoverDto
{
    /// <summary>
    /// A shift offered to the person goes in Offers, and shifts anyone may ask for go in Open, so
    /// one shift can be sought in either list.
    /// </summary>
    public List<ApptOpenShiftDto> Offers { get; set; } = [];
    public List<ApptOpenShiftDto> Open { get; set; } = [];

    public string Window { get; set; } = "";
    public DateTime Now { get; set; }

    /// <summary>No home address recorded — every leg will be estimated.</summary>
    public bool NoHomeAddress { get; set; }
}

/// <summary>One shift put to staff.</summary>
public sealed class ApptOpenShiftDto
{
    public string? PriorityBadge { get; set; }
    /// <summary>
    /// Standard is the default, so a shift built without a priority is never treated as urgent.
    /// </summary>
    public CoverPriority Priority { get; set; } = CoverPriority.Standard;
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    /// <summary>
    /// Hours is carried separately from Start and End, so it is not assumed to equal the gap
    /// between them.
    /// </summary>
    public double Hours { get; set; }
    public string? Kind { get; set; }
    public string CategoryWords { get; set; } = "";
    public WorkCategory? Category { get; set; }
    public string? Suburb { get; set; }
    public string? Note { get; set; }
    public string Key { get; set; } = "";

    public string? ClientGender { get; set; }

    public bool Asked { get; set; }

    /// <summary>The person's own withdrawal is open.</summary>
    public bool CanWithdraw { get; set; }

    /// <summary>A worker's own offer to claim this shift.</summary>
    public bool CanAsk { get; set; }

    /// <summary>Why the person's own withdrawal is closed.</summary>
    public string? WithdrawBlocked { get; set; }

    /// <summary>When the offer to the reader expires.</summary>
    public DateTime? OfferExpiresAt { get; set; }

    /// <summary>Time left on the offer.</summary>
    public string? OfferLeft { get; set; }
}

/// <summary>Ask for a shift — <see cref="Key"/> decides which.</summary>
public sealed class ApptMyCoverRequest
{
    public string? Note { get; set; }
    public string Key { get; set; } = "";
}

/// <summary>Yes or no to a shift offered to the person.</summary>
public sealed class ApptMyCoverAnswerRequest
{
    public string Key { get; set; } = "";
    public bool Yes { get; set; }
    public string? Note { get; set; }
}

/// <summary>The answer to a cover request or reply.</summary>
public sealed class ApptMyCoverResultDto
{
    public string? Problem { get; set; }
    /// <summary>
    /// Set when the same request came in twice, so the caller can show the result without treating
    /// it as a fresh change.
    /// </summary>
    public bool Repeated { get; set; }
    public ApptMyCoverDto? Cover { get; set; }
    public string Key { get; set; } = "";
}

/// <summary>Clear an outcome the user marked in error, back to no outcome.</summary>
public sealed class ApptClearOutcomeRequest
{
    public int Version { get; set; }
    /// <summary>
    /// A null ClientId with ClientSide unset leaves the outcome to be cleared on the worker's side
    /// of the visit.
    /// </summary>
    public int? ClientId { get; set; }
    public bool ClientSide { get; set; }
    public string Key { get; set; } = "";
}

/// <summary>What the question will record, before any of it is saved.</summary>
public sealed class ApptOutcomePreviewDto
{
    public string? Problem { get; set; }

    /// <summary>Attended / missed / cancelled — null for no suggestion.</summary>
    public VisitOutcome? Suggested { get; set; }

    /// <summary>How much notice the cancellation gave.</summary>
    public int NoticeHours { get; set; }

    /// <summary>The latest moment cancelling still counts as inside the window.</summary>
    public DateTime? NoticeBy { get; set; }

    public bool BookedInside { get; set; }

    public bool BeforeTap { get; set; }

    public string? Charge { get; set; }
    public string? Km { get; set; }

    public string Pay { get; set; } = "";

    /// <summary>Visits that end up attached to this one.</summary>
    public List<string> Linked { get; set; } = [];

    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public List<ApptOutcomeLineDto> Clients { get; set; } = [];
}

/// <summary>One client's line in the outcome preview.</summary>
public sealed class ApptOutcomeLineDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public VisitOutcome? Outcome { get; set; }
    public bool Moved { get; set; }
    public string? Note { get; set; }
}

public sealed class ApptPendingRequest
{
    public string Key { get; set; } = "";
    /// <summary>
    /// The version is checked with the key, as for the other shift changes, so a stale page cannot
    /// overwrite a newer state.
    /// </summary>
    public int Version { get; set; }
}

/// <summary>An undecided timesheet, put back.</summary>
public sealed class ApptRestoreRequest
{
    public int Version { get; set; }
    public string Key { get; set; } = "";
}

public sealed class ApptStartPayQueryRequest
{
    public string Key { get; set; } = "";
}

/// <summary>Why the pay query request was refused or found already open.</summary>
public sealed class ApptStartPayQueryResultDto
{
    /// <summary>The shift's timesheet.</summary>
    public int? FormRecordId { get; set; }
    public string? Problem { get; set; }
    public ApptShiftDetailDto? Shift { get; set; }
}

/// <summary>The pay queries written against a client's visits.</summary>
public sealed class ApptVisitPayQueriesDto
{
    public string Key { get; set; } = "";

    public string? ForName { get; set; }

    /// <summary>There is a timesheet for this shift to raise one against.</summary>
    public bool CanRaise { get; set; }
    public string? RaiseWhy { get; set; }
    public List<ApptVisitPayQueryDto> Rows { get; set; } = [];
}

public sealed class ApptPayQueryShiftDto
{
    public string? Problem { get; set; }

    public ApptShiftDetailDto? Shift { get; set; }
    public bool Locked { get; set; }

    /// <summary>The original payment.</summary>
    public List<ApptPayQueryPaidDto> Paid { get; set; } = [];
}

public sealed class ApptPayQueryPaidDto
{
    public string Label { get; set; } = "";
    public string Value { get; set; } = "";
}

public sealed class ApptPayLineDto
{
    /// <summary>
    /// InFile and WhenApproved let a line show whether it has been paid out yet or will only pay on
    /// approval.
    /// </summary>
    public bool InFile { get; set; }
    public bool WhenApproved { get; set; }

    /// <summary>No approved code covers the reason — the office fixes it before it pays.</summary>
    public string? CodeProblem { get; set; }

    public List<string> KmFlags { get; set; } = [];

    /// <summary>Not worked at all — carried so the timesheet matches the mark.</summary>
    public string? NotPaid { get; set; }

    public string? Code { get; set; }
    public int? CodeId { get; set; }
    public bool CodeFromFunding { get; set; }
    public double Hours { get; set; }

    /// <summary>
    /// The odometer readings are optional, while Km is always filled in, so Km does not depend on
    /// both readings being present.
    /// </summary>
    public decimal? KmIn { get; set; }
    public decimal? KmOut { get; set; }

    public decimal? ExtraKm { get; set; }
    public decimal Km { get; set; }

    /// <summary>Travel time charged with this visit.</summary>
    public int TravelMinutes { get; set; }
}
