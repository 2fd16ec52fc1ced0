/*
 * Holds one rostered shift, either an occurrence of a series, identified by SeriesId and
 * OccurrenceDate, or a standalone shift with neither set. Its fields fall into groups for the
 * worker and places, timing, outcome, approval, reopening, removal, open cover, travel and audit.
 * State gives the shift's current stage.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster;

// One shift a worker is rostered for — an occurrence of a repeating
// series, or a shift in its own right.
public class ApptShift
{
    public int Id { get; set; }

    public int? SeriesId { get; set; }
    public DateTime? OccurrenceDate { get; set; }
    /// <summary>
    /// Part is a byte, so its values run from 0 to 255.
    /// </summary>
    public byte Part { get; set; }
    public int? SplitFromShiftId { get; set; }

    /// <summary>
    /// WorkerId is nullable, so a shift can exist with nobody assigned, while WorkKindId is always
    /// present.
    /// </summary>
    public int? WorkerId { get; set; }
    public int WorkKindId { get; set; }

    /// <summary>
    /// The planned meeting places are kept apart from StartedAtPlaceId and FinishedAtPlaceId, so
    /// the planned and recorded places can differ.
    /// </summary>
    public int? MeetingPlaceId { get; set; }
    public int? EndMeetingPlaceId { get; set; }
    public int? StartedAtPlaceId { get; set; }
    public int? FinishedAtPlaceId { get; set; }
    public int? ClientGroupId { get; set; }

    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    /// <summary>
    /// Every outcome field is nullable, and a shift without a recorded outcome leaves all of them
    /// unset.
    /// </summary>
    public VisitOutcome? Outcome { get; set; }
    public ApptCancelledBy? CancelledBy { get; set; }
    public string? OutcomeReason { get; set; }
    public string? OutcomeNote { get; set; }
    public DateTime? ToldAt { get; set; }
    public DateTime? CutAt { get; set; }
    /// <summary>
    /// RedeployedToShiftId refers to the other shift by id only, with no navigation reference in
    /// this class.
    /// </summary>
    public int? RedeployedToShiftId { get; set; }

    public DateTime? ApprovedAt { get; set; }
    public int? ApprovedBy { get; set; }
    public ApprovalBasis? ApprovalBasis { get; set; }
    public AttendanceBasis? AttendanceBasis { get; set; }
    public string? ReviewNote { get; set; }

    public DateTime? ReopenedAt { get; set; }
    public int? ReopenedBy { get; set; }

    public DateTime? RemovedAt { get; set; }
    public int? RemovedBy { get; set; }
    public string? RemoveReason { get; set; }

    /// <summary>
    /// The open-cover fields are all optional and stay null on a shift that was never opened for
    /// cover.
    /// </summary>
    public DateTime? PendingUntil { get; set; }
    public OpenReason? OpenReason { get; set; }
    public int? VacatedWorkerId { get; set; }
    public CoverPriority? CoverPriority { get; set; }

    public int? LinkId { get; set; }
    public BookingRole? Role { get; set; }
    public HolidayDecision? HolidayDecision { get; set; }

    /// <summary>
    /// Travel approval is recorded as a pair, TravelApprovedBy and TravelApprovedAt, separate from
    /// the override and its exception minutes.
    /// </summary>
    public TravelOverride? TravelOverride { get; set; }
    public short? TravelExceptionMinutes { get; set; }
    public int? TravelApprovedBy { get; set; }
    public DateTime? TravelApprovedAt { get; set; }

    public bool ByPhone { get; set; }

    public int? ModuleCourseId { get; set; }
    public int? ReplacesShiftId { get; set; }
    public ModuleResult? ModuleResult { get; set; }

    public string? Notes { get; set; }
    public string? InternalNotes { get; set; }

    public int? LegacyAppointmentId { get; set; }

    /// <summary>
    /// Version has no initialiser, so a new shift starts at 0.
    /// </summary>
    public int Version { get; set; }

    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }

    /// <summary>
    /// State starts as ShiftState.Planned on every new instance; it is the only enum here that is
    /// not nullable, so it is never unset.
    /// </summary>
    public ShiftState State { get; set; } = ShiftState.Planned;
}
