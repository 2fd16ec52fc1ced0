/*
 * Shapes the attendance exchange for an appointment. ApptAttendanceRequest carries a recorded
 * event with location data. ApptAttendanceEntryRequest carries an in/out pair with a basis. Both
 * hang their follow-up answers and per-routine outcomes on ApptAttendanceAnswers. On the way back,
 * ApptAttendanceResultDto pairs an ApptAttendanceEventDto with the visit's ApptAttendanceStateDto,
 * plus an optional still-open visit. ApptAttendanceAnswer<T> wraps either a result or a refusal
 * with a message and can only be built through its two static factories.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptAttendanceRequest
{
    public AttendanceKind Kind { get; set; }
    /// <summary>
    /// EventId and Key default to empty strings. The same two strings, with the same defaults,
    /// appear on ApptAttendanceEntryRequest and ApptAttendanceEventDto.
    /// </summary>
    public string EventId { get; set; } = "";
    public string Key { get; set; } = "";
    /// <summary>
    /// Both times are nullable, so a request may carry either one, both, or neither.
    /// </summary>
    public DateTime? DeviceTime { get; set; }
    public DateTime? AnchoredTime { get; set; }
    public bool Held { get; set; }
    /// <summary>
    /// Lat and Lng are decimals, and each can be null on its own. AccuracyM is whole metres as an
    /// int, and NoFixReason is a free-text string beside them.
    /// </summary>
    public decimal? Lat { get; set; }
    public decimal? Lng { get; set; }
    public int? AccuracyM { get; set; }
    public string? NoFixReason { get; set; }
    /// <summary>
    /// Defaults to false.
    /// </summary>
    public bool MockLocation { get; set; }

    public bool FromComputer { get; set; }
    /// <summary>
    /// Optional. When null, the request carries no ApptAttendanceAnswers at all.
    /// </summary>
    public ApptAttendanceAnswers? Payload { get; set; }
}

public sealed class ApptAttendanceEntryRequest
{
    public string EventId { get; set; } = "";
    public string Key { get; set; } = "";
    public DateTime? InAt { get; set; }
    public DateTime? OutAt { get; set; }
    /// <summary>
    /// Basis is a non-nullable enum, so an omitted value comes through as the enum's zero member.
    /// ApptAttendanceEventDto.EntryReason, by contrast, is nullable.
    /// </summary>
    public AttendanceBasis Basis { get; set; }
    public string? Note { get; set; }
}

public sealed class ApptAttendanceAnswers
{
    /// <summary>
    /// Every member here is nullable, the bools and numbers included, so an unanswered question
    /// stays distinct from an answer of false or zero.
    /// </summary>
    public string? Reason { get; set; }
    public string? LateReason { get; set; }
    public string? Note { get; set; }
    public string? LateNote { get; set; }
    public decimal? ExtraKm { get; set; }
    public bool? VehicleUsed { get; set; }
    public string? KmNote { get; set; }
    public bool? HopCard { get; set; }
    public bool? MedicationConfirmed { get; set; }
    public string? MedicationNote { get; set; }
    public int? ProposedPlaceId { get; set; }
    public string? ProposedAddress { get; set; }
    public decimal? ProposedLatitude { get; set; }
    public decimal? ProposedLongitude { get; set; }
    public string? WhereReason { get; set; }
    public string? Withdraws { get; set; }
    public DateTime? ExtendedTo { get; set; }
    public DateTime? LeftAt { get; set; }
    public string? CorrectsKey { get; set; }

    public string? Eta { get; set; }
    public int? EtaMinutes { get; set; }

    public bool? DocumentLater { get; set; }
    public bool? DocumentNotWritable { get; set; }

    public string? MissedInReason { get; set; }
    public bool? ToldManagerOrOffice { get; set; }
    public string? ToldWho { get; set; }
    public string? MissedInNote { get; set; }

    /// <summary>
    /// Nullable with no default, unlike most list properties in these files, which start empty.
    /// </summary>
    public List<ApptRoutineAnswerDto>? Routines { get; set; }
}

public sealed class ApptCheckOutRoutineDto
{
    public int RoutineId { get; set; }
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Instructions { get; set; }
    public string? Safeguards { get; set; }
    /// <summary>
    /// The enum is fully qualified from Raldalio.Core.Enums. PriorityWords and WindowWords default
    /// to empty strings, and WindowStart may be null.
    /// </summary>
    public Raldalio.Core.Enums.MyPlanRoutinePriority Priority { get; set; }
    public string PriorityWords { get; set; } = "";
    public DateTime? WindowStart { get; set; }
    public string WindowWords { get; set; } = "";
    public string? SupportNeed { get; set; }
    public bool Required { get; set; }
    public string? DoneBy { get; set; }
}

public sealed class ApptRoutineReasonDto
{
    /// <summary>
    /// Pairs an enum value with its display text in Words, which defaults to an empty string.
    /// </summary>
    public RoutineNotDoneReason Value { get; set; }
    public string Words { get; set; } = "";
}

public sealed class ApptRoutineAnswerDto
{
    public int RoutineId { get; set; }
    public DateTime? WindowStart { get; set; }
    public RoutineOutcome Outcome { get; set; }
    /// <summary>
    /// Outcome is required, but Reason may be null.
    /// </summary>
    public RoutineNotDoneReason? Reason { get; set; }
    public string? Note { get; set; }
}

public sealed class ApptAttendanceEventDto
{
    public string EventId { get; set; } = "";
    public string Key { get; set; } = "";
    public AttendanceKind Kind { get; set; }
    /// <summary>
    /// Defaults to Phone when nothing else is set.
    /// </summary>
    public AttendanceSource Source { get; set; } = AttendanceSource.Phone;
    /// <summary>
    /// DeviceAt and ReceivedAt are non-nullable, while VerifiedAt may be null.
    /// </summary>
    public DateTime DeviceAt { get; set; }
    public DateTime? VerifiedAt { get; set; }
    public DateTime ReceivedAt { get; set; }
    public int? DistanceM { get; set; }
    public int? AccuracyM { get; set; }
    public bool HasFix { get; set; }
    public string? NoFixReason { get; set; }
    public bool Far { get; set; }
    public bool Uncertain { get; set; }
    public bool Withdrawn { get; set; }
    public ApptAttendanceAnswers? Answers { get; set; }

    /// <summary>
    /// With WhenWritingDefault, System.Text.Json leaves MockLocation out of the output when it is
    /// false and writes it only when it is true.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault)]
    public bool MockLocation { get; set; }

    public ClockVerifiedBy? VerifiedBy { get; set; }
    public string? ProposedPlaceName { get; set; }

    public string? EnteredByName { get; set; }
    /// <summary>
    /// This is a nullable AttendanceBasis, while the matching Basis on ApptAttendanceEntryRequest
    /// is not nullable.
    /// </summary>
    public AttendanceBasis? EntryReason { get; set; }
}

public sealed class ApptAttendanceStateDto
{
    public string Key { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public AttendanceStatus Status { get; set; }
    public DateTime? InAt { get; set; }
    public DateTime? OutAt { get; set; }
    public int? InDistanceM { get; set; }
    public int? OutDistanceM { get; set; }
    public string? EarlyReason { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// Starts empty, so a new state never has a null Exceptions list.
    /// </summary>
    public List<ApptExceptionDto> Exceptions { get; set; } = [];
}

public sealed class ApptOpenVisitDto
{
    public string Key { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public DateTime InAt { get; set; }
    /// <summary>
    /// ClientNames starts empty. Start, End and InAt are all non-nullable here.
    /// </summary>
    public List<string> ClientNames { get; set; } = [];
}

public sealed class ApptAttendanceResultDto
{
    /// <summary>
    /// Event and Visit are built with new(), so a fresh result never has either one null.
    /// StillCheckedIn is the only optional part.
    /// </summary>
    public ApptAttendanceEventDto Event { get; set; } = new();
    public ApptAttendanceStateDto Visit { get; set; } = new();

    public ApptOpenVisitDto? StillCheckedIn { get; set; }

    /// <summary>
    /// Repeated and Approved default to false, and Message to an empty string.
    /// </summary>
    public bool Repeated { get; set; }

    public bool Approved { get; set; }

    public string Message { get; set; } = "";
}

public sealed class ApptAttendanceAnswer<T> where T : class
{
    /// <summary>
    /// The constructor is private, so instances can only come from Done or Refused. The public
    /// setters still let callers change them afterwards.
    /// </summary>
    private ApptAttendanceAnswer() { }

    public T? Result { get; set; }
    /// <summary>
    /// Done sets only Result, leaving Refusal and Message at their defaults. Refused sets Refusal
    /// and Message and leaves Result null.
    /// </summary>
    public ApptAttendanceRefusal Refusal { get; set; }
    public string? Message { get; set; }

    public static ApptAttendanceAnswer<T> Done(T result) => new() { Result = result };

    public static ApptAttendanceAnswer<T> Refused(ApptAttendanceRefusal refusal, string message) =>
        new() { Refusal = refusal, Message = message };
}
