using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>This person's own visit, shown from their own account.</summary>
public sealed class ApptMyVisitDto
{
    /// <summary>
    /// Identifies the visit and may refer to one not yet saved, so ShiftId can be null.
    /// </summary>
    public string Key { get; set; } = "";
    public int? ShiftId { get; set; }
    /// <summary>When the visit was put in, so it looks as new as it is.</summary>
    public DateTime? BookedAt { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string KindName { get; set; } = "";
    public int KindId { get; set; }
    /// <summary>Is this worker booked on a visit which offers check in at all.</summary>
    public bool NeedsCheckIn { get; set; }
    /// <summary>
    /// Kept in the same order as ClientNames, so index n in one matches index n in the other.
    /// </summary>
    public List<int> ClientIds { get; set; } = new();
    public List<string> ClientNames { get; set; } = new();
    public ShiftState State { get; set; }
    /// <summary>
    /// Null until the visit has an outcome.
    /// </summary>
    public VisitOutcome? Outcome { get; set; }
    public string? PlaceName { get; set; }
    public string? PlaceAddress { get; set; }

    public AttendanceStatus Status { get; set; }
    public bool CheckInOffered { get; set; }
    public bool CheckOutOffered { get; set; }
    public DateTime? InAt { get; set; }
    public DateTime? OutAt { get; set; }
    /// <summary>
    /// Metres from the visit place at check in; null when no position was taken.
    /// </summary>
    public int? InDistanceM { get; set; }
    public int? OutDistanceM { get; set; }
    public string? EarlyReason { get; set; }
    public string? Note { get; set; }

    /// <summary>
    /// Null when the visit has no supervision tap; the open and close times are null then too.
    /// </summary>
    public string? SupervisionKey { get; set; }
    public DateTime? SupervisionTapOpensAt { get; set; }
    public DateTime? SupervisionTapClosesAt { get; set; }

    /// <summary>
    /// Null when the visit is not tied to a shift.
    /// </summary>
    public DateTime? ShiftStart { get; set; }
    public DateTime? ShiftEnd { get; set; }

    /// <summary>When the worker was told they look left, else they are asked up to the limit.</summary>
    public DateTime? LeftToldAt { get; set; }

    /// <summary>
    /// True when the check in came from the shift rather than a tap by the worker.
    /// </summary>
    public bool InByShift { get; set; }
    public bool OutByShift { get; set; }
    /// <summary>
    /// CheckInKey and CheckOutKey name the event that did the check in or out, null when none.
    /// </summary>
    public string? CheckInKey { get; set; }
    public string? CheckOutKey { get; set; }
    /// <summary>Space shown below the times without going in them.</summary>
    public string? Extended { get; set; }

    public List<ApptAttendanceEventDto> Events { get; set; } = new();
    public List<ApptExceptionDto> Exceptions { get; set; } = new();
}

/// <summary>This person's own attendance, over a range.</summary>
public sealed class ApptMyAttendanceDto
{
    /// <summary>
    /// From and To bound the range the visits are drawn from.
    /// </summary>
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public DateTime Now { get; set; }
    /// <summary>The currently checked in visit, held back from the list and shown over it.</summary>
    public string? CurrentKey { get; set; }
    /// <summary>Checked in somewhere whose day is not in the range.</summary>
    public ApptOpenVisitDto? StillCheckedIn { get; set; }
    public List<ApptMyVisitDto> Visits { get; set; } = new();
}

/// <summary>
/// The bounds for the setting named by Key; a value outside Min..Max would be refused.
/// </summary>
public sealed class ApptSettingRangeDto
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public int Min { get; set; }
    public int Max { get; set; }
}

/// <summary>A queued change and the date it starts applying.</summary>
public sealed class ApptSettingChangeDto
{
    public string Key { get; set; } = "";
    /// <summary>
    /// Null when the setting had no value before this change.
    /// </summary>
    public int? Before { get; set; }
    public int Value { get; set; }
    public DateTime From { get; set; }
}

/// <summary>The work area check in and check out settings.</summary>
public sealed class ApptAttendanceSettingsDto
{
    /// <summary>
    /// The date the settings are read for, so a queued change shows from its own From date.
    /// </summary>
    public DateTime On { get; set; }
    /// <summary>The earliest a change can be queued for.</summary>
    public DateTime EarliestFrom { get; set; }
    /// <summary>
    /// Minutes before the start when check in opens.
    /// </summary>
    public int CheckInOpensMinutes { get; set; }
    public int ReviewLateInMinutes { get; set; }
    public int CheckInMissedMinutes { get; set; }
    public int MissedCheckInAlertMinutes { get; set; }
    public int ReviewEarlyOutMinutes { get; set; }
    public int ReviewLateOutMinutes { get; set; }
    /// <summary>
    /// Hours, unlike the minute settings round it.
    /// </summary>
    public int CheckOutOpenHours { get; set; }
    public int NoCheckOutMinutes { get; set; }
    /// <summary>No checkout means either a pairing error from a late checkout, or leaving the location too early. Needs investigation accordingly.</summary>
    public bool CheckOutMissedOnNextCheckIn { get; set; }
    /// <summary>Clean check outs at or past the finish approved without review.</summary>
    public bool ApproveCleanCheckOut { get; set; }
    /// <summary>At no check out the worker's position is asked for to see how close they were.</summary>
    public bool LocationAtMissedCheckOut { get; set; }
    /// <summary>
    /// Metres past which a check in or out goes to review.
    /// </summary>
    public int ReviewFarMetres { get; set; }
    public int GpsAccuracyHintMetres { get; set; }
    public int ReviewAccuracyAllowanceMetres { get; set; }
    /// <summary>How long the worker keeps the closest fix through a check out.</summary>
    public int BetterFixMinutes { get; set; }
    public AttendanceDocumentation CheckOutDocumentation { get; set; }
    public AttendanceDocumentKind DocumentationKind { get; set; }
    /// <summary>The check out documentation is tried and reviewed over this many days, to give time for the notes to be brought up to date. Nought means today only.</summary>
    public int DocumentationLookBackDays { get; set; }
    /// <summary>The medication record is one of this category.</summary>
    public int MedicationNoteCategory { get; set; }

    /// <summary>
    /// TrendTimes, TrendPercent, TrendWeeks and TrendMinShifts decide when a worker's pattern is
    /// flagged; too few shifts means no flag.
    /// </summary>
    public int TrendTimes { get; set; }
    public int TrendPercent { get; set; }
    public int TrendWeeks { get; set; }
    public int TrendMinShifts { get; set; }
    /// <summary>Whether too far counts against a worker in the trend.</summary>
    public bool TrendCountFar { get; set; }

    /// <summary>Shown against a particular service type.</summary>
    public List<ApptServiceTypeCheckOutDto> ServiceTypes { get; set; } = new();

    public List<ApptSettingRangeDto> Ranges { get; set; } = new();
    public List<ApptSettingChangeDto> Upcoming { get; set; } = new();
    public List<ApptNoteCategoryDto> NoteCategories { get; set; } = new();
}

/// <summary>The check out documentation and Positive Behaviour Support routines a service type needs.</summary>
public sealed class ApptServiceTypeCheckOutDto
{
    public int ServiceTypeId { get; set; }
    public string Name { get; set; } = "";
    public Raldalio.Core.Enums.ServiceCategory Category { get; set; }
    public AttendanceDocumentation When { get; set; }
    public AttendanceDocumentNeed Needs { get; set; }
    /// <summary>
    /// Look back days for this type, as with DocumentationLookBackDays.
    /// </summary>
    public int Days { get; set; }
    public bool Routines { get; set; }
    /// <summary>Whether the rule is this type's own rather than the agencies.</summary>
    public bool Own { get; set; }
}

/// <summary>What is wanted. Anything not wanted is left as it is.</summary>
public sealed class ApptAttendanceSettingsRequest
{
    /// <summary>
    /// Null From means the earliest date allowed, EarliestFrom.
    /// </summary>
    public DateTime? From { get; set; }
    public int? CheckInOpensMinutes { get; set; }
    public int? ReviewLateInMinutes { get; set; }
    public int? CheckInMissedMinutes { get; set; }
    public int? MissedCheckInAlertMinutes { get; set; }
    public int? ReviewEarlyOutMinutes { get; set; }
    public int? ReviewLateOutMinutes { get; set; }
    public int? CheckOutOpenHours { get; set; }
    public int? NoCheckOutMinutes { get; set; }
    public bool? CheckOutMissedOnNextCheckIn { get; set; }
    public bool? ApproveCleanCheckOut { get; set; }
    public bool? LocationAtMissedCheckOut { get; set; }
    public int? ReviewFarMetres { get; set; }
    public int? GpsAccuracyHintMetres { get; set; }
    public int? ReviewAccuracyAllowanceMetres { get; set; }
    public int? BetterFixMinutes { get; set; }
    public AttendanceDocumentation? CheckOutDocumentation { get; set; }
    public AttendanceDocumentKind? DocumentationKind { get; set; }
    public int? DocumentationLookBackDays { get; set; }
    /// <summary>
    /// Keyed by service type id as a string, so JSON can carry it as an object.
    /// </summary>
    public Dictionary<string, int>? ServiceTypes { get; set; }
    public int? MedicationNoteCategory { get; set; }

    public int? TrendTimes { get; set; }
    public int? TrendPercent { get; set; }
    public int? TrendWeeks { get; set; }
    public int? TrendMinShifts { get; set; }
    public bool? TrendCountFar { get; set; }
}

public sealed class ApptNoteCategoryDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public sealed class ApptAttendanceSettingsResultDto
{
    /// <summary>
    /// Set when nothing was saved; Changed and Settings then stay empty.
    /// </summary>
    public string? Problem { get; set; }
    public List<ApptSettingChangeDto> Changed { get; set; } = new();
    public ApptAttendanceSettingsDto? Settings { get; set; }
}
