using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>Worker-side attendance ask, warnings and checkbox date rules.</summary>
public sealed class ApptAttendanceAskDto
{
    /// <summary>
    /// Start and End bound the visit itself; the open, close, late and early times below are set
    /// relative to them.
    /// </summary>
    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    /// <summary>
    /// Empty until a visit is picked, since the ask is built before it is known.
    /// </summary>
    public string Key { get; set; } = "";
    public DateTime? BookedAt { get; set; }
    /// <summary>
    /// Local now for the worker, while NowUtc is the same instant for comparing against stored
    /// times.
    /// </summary>
    public DateTime Now { get; set; }

    public DateTime NowUtc { get; set; }
    public bool LeadersNotified { get; set; }
    public bool ApproveCleanCheckOut { get; set; }
    public string KindName { get; set; } = "";
    public int KindId { get; set; }
    /// <summary>Is this worker booked on a visit which offers check in at all.</summary>
    public bool NeedsCheckIn { get; set; }
    public bool NeedsLocation { get; set; }

    public AttendanceStatus Status { get; set; }
    public DateTime? InAt { get; set; }
    public DateTime? OutAt { get; set; }

    /// <summary>
    /// Before this time check in is not offered, so CheckInOffered stays false.
    /// </summary>
    public DateTime CheckInOpensAt { get; set; }

    /// <summary>Tap here after now without a check in, to be told it was missed.</summary>
    public DateTime CheckInMissedAt { get; set; }
    public bool CheckInOffered { get; set; }

    public bool CheckInEarly { get; set; }
    public bool NoTimePenalty { get; set; }

    /// <summary>Tap here after now without a check in, to be asked why they were late.</summary>
    public DateTime LateNoteAfter { get; set; }
    public bool LateNoteRequired { get; set; }

    public DateTime CheckOutClosesAt { get; set; }
    public bool CheckOutOffered { get; set; }

    /// <summary>
    /// A check out before this time needs a reason from EarlyReasons, which is why
    /// EarlyReasonRequired travels with it.
    /// </summary>
    public DateTime EarlyReasonBefore { get; set; }
    public bool EarlyReasonRequired { get; set; }

    /// <summary>
    /// A check out after this time needs a reason from LateReasons.
    /// </summary>
    public DateTime LateReasonAfter { get; set; }
    public bool LateReasonRequired { get; set; }

    /// <summary>
    /// With no check out by this time the visit counts as missed.
    /// </summary>
    public DateTime NoCheckOutAt { get; set; }
    public bool CheckOutMissedOnNextCheckIn { get; set; }
    public bool LocationAtMissedCheckOut { get; set; }
    /// <summary>
    /// The distance from the visit place that is still treated as being there.
    /// </summary>
    public int RadiusMetres { get; set; }
    public int AccuracyHintMetres { get; set; }
    public int? VisitPlaceId { get; set; }
    public bool VisitPlaceHasPin { get; set; }
    public AttendanceDocumentation Documentation { get; set; }
    public AttendanceDocumentKind DocumentKind { get; set; }

    public int? HousePlaceId { get; set; }
    public string? HouseName { get; set; }
    public bool MedicinesModule { get; set; }
    public int? MedicinesDue { get; set; }

    /// <summary>Carers Hop Card for the shift through to the end of the day.</summary>
    public bool AskHopCard { get; set; }

    /// <summary>All medications confirmed for the shift through to the end of the day.</summary>
    public bool AskMedicationConfirmed { get; set; }

    /// <summary>
    /// A visit on another day still left open, shown so the worker can close it before starting
    /// this one.
    /// </summary>
    public ApptOpenVisitDto? StillCheckedIn { get; set; }
    public bool InByShift { get; set; }
    public bool OutByShift { get; set; }
    public string? CheckInKey { get; set; }
    public string? CheckOutKey { get; set; }
    /// <summary>When the worker was told they look left, else they are asked up to the limit.</summary>
    public DateTime? LeftToldAt { get; set; }

    /// <summary>
    /// Lists default to empty so the client can iterate them without a null check.
    /// </summary>
    public List<ApptAttendanceEventDto> Events { get; set; } = new();
    public List<string> EarlyReasons { get; set; } = new();
    public List<string> LateReasons { get; set; } = new();
    public List<string> MissedInReasons { get; set; } = new();
    public List<ApptKnownPlaceDto> Places { get; set; } = new();
    public List<ApptDocumentNeedDto> Documents { get; set; } = new();
    public List<ApptCheckOutRoutineDto> Routines { get; set; } = new();
    public List<ApptRoutineReasonDto> RoutineReasons { get; set; } = new();

    /// <summary>
    /// Zero means today only, matching the setting of the same name.
    /// </summary>
    public int DocumentationLookBackDays { get; set; }
    public bool DocumentationMet { get; set; }
    /// <summary>The worker has left the documentation out, and it is the check out doing so rather than anything else on the shift.</summary>
    public bool DocumentationHoldsCheckOut { get; set; }

    /// <summary>The km money terms of the booked work between the two.</summary>
    public Raldalio.Core.Roster.WorkKmPolicy KmPolicy { get; set; }
    /// <summary>Claim km past a trip already paid for when this one is checked out, the kilometres taken from the GPS over the actual journey.</summary>
    public bool ExtraKmOffered { get; set; }
    /// <summary>Past the km allowance setting, so an explanation is required as the work is likely to be disallowed.</summary>
    public bool KmNoteRequired { get; set; }
}
