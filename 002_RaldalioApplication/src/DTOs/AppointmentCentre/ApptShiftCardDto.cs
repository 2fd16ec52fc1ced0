/*
 * Flattens one appointment into a card. It carries identity (Key, optional ShiftId and SeriesId,
 * Version), times, state and outcome enums from Raldalio.Core.Roster, start and end place details,
 * and worker, group, car and supervision sub-objects, plus many flags. Related appointments appear
 * two ways: as key string lists (CoveredByKeys, LinkedWith) and as ApptInPlaceDto lists for pay,
 * reassignment and cover. IsSeries is the only computed member; every other value is set by
 * whoever builds the card.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptShiftCardDto
{
    /// <summary>
    /// Key defaults to an empty string and is separate from ShiftId, which may be null.
    /// </summary>
    public string Key { get; set; } = "";

    /// <summary>
    /// Both ids are nullable, and IsSeries reads only SeriesId. A card with SeriesId 7 and no
    /// ShiftId reports IsSeries as true, and one with ShiftId 7 and no SeriesId reports false.
    /// </summary>
    public int? ShiftId { get; set; }

    public int? SeriesId { get; set; }

    /// <summary>Whether the visit belongs to a series.</summary>
    public bool IsSeries => SeriesId is not null;
    public DateTime? OccurrenceDate { get; set; }
    /// <summary>
    /// A plain int, 0 unless set.
    /// </summary>
    public int CoveredMinutes { get; set; }
    public string? Invoiced { get; set; }
    public int? WorkerId { get; set; }
    public string? WorkerName { get; set; }
    public int KindId { get; set; }

    /// <summary>
    /// Start and End are always present. ShiftStart and ShiftEnd further down are separate nullable
    /// values.
    /// </summary>
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public ShiftState State { get; set; }
    /// <summary>
    /// Outcome and CancelledBy are both nullable, so a card may have neither.
    /// </summary>
    public VisitOutcome? Outcome { get; set; }
    public ApptCancelledBy? CancelledBy { get; set; }
    public DateTime? CutAt { get; set; }
    /// <summary>
    /// All place fields are nullable, and the end-place fields below mirror them.
    /// </summary>
    public int? PlaceId { get; set; }
    public string? PlaceName { get; set; }
    public string? PlaceAddress { get; set; }
    public string? PlaceSuburb { get; set; }
    public int? GroupId { get; set; }

    public string? GroupName { get; set; }
    public OpenReason? OpenReason { get; set; }
    public CoverPriority? CoverPriority { get; set; }
    /// <summary>
    /// Every vacated-worker field is nullable and has no default.
    /// </summary>
    public int? VacatedWorkerId { get; set; }
    public string? VacatedWorkerName { get; set; }
    public DateTime? VacatedStart { get; set; }
    public DateTime? VacatedEnd { get; set; }
    public HolidayDecision? Holiday { get; set; }
    public BookingRole? Role { get; set; }
    public int? LinkId { get; set; }
    public bool ByPhone { get; set; }

    public DateTime? PendingUntil { get; set; }

    public string? Repeats { get; set; }
    public bool Paid { get; set; }
    public bool Contractor { get; set; }
    public bool ChangedFreely { get; set; }
    public bool OnTheDayCorrections { get; set; }

    public string? Leave { get; set; }

    public string? LeaveOf { get; set; }

    public string? CannotComeOf { get; set; }
    public DateTime? LeaveUnpaidFrom { get; set; }
    public string? LeaveUnpaidName { get; set; }
    public bool AwaitsReview { get; set; }
    public bool Auto { get; set; }
    public TravelOverride? TravelOverride { get; set; }
    public bool TravelApproved { get; set; }
    public bool Reopened { get; set; }
    public bool Clash { get; set; }

    public string? HandoverFrom { get; set; }
    public DateTime? HandoverUntil { get; set; }
    public bool DuringSupport { get; set; }

    /// <summary>
    /// CoveredByKeys and LinkedWith start empty, so they are never null on a new card.
    /// </summary>
    public List<string> CoveredByKeys { get; set; } = [];

    public List<string> LinkedWith { get; set; } = [];

    public string? LinkKind { get; set; }

    public string? OpenWhy { get; set; }
    public string? Notes { get; set; }

    public int Version { get; set; }

    public DateTime? SeriesSince { get; set; }
    public string? RepeatsLine { get; set; }
    public bool ChangedFromSeries { get; set; }
    public string? ChangedWhat { get; set; }
    public string? SeriesWorkerName { get; set; }
    /// <summary>
    /// All five ApptInPlaceDto lists start empty.
    /// </summary>
    public List<ApptInPlaceDto> PaidWith { get; set; } = [];
    public List<ApptInPlaceDto> ReassignedTo { get; set; } = [];
    public List<ApptInPlaceDto> CoveredBy { get; set; } = [];
    public List<ApptInPlaceDto> ReassignedFrom { get; set; } = [];
    public List<ApptInPlaceDto> Covering { get; set; } = [];
    /// <summary>
    /// Group and Car are nullable with no default.
    /// </summary>
    public ApptCardGroupDto? Group { get; set; }
    public ApptCardCarDto? Car { get; set; }
    public bool ExpenseWaiting { get; set; }
    public bool Fenced { get; set; }
    public bool Missed { get; set; }
    public bool CannotCome { get; set; }

    public DateTime? ArrivingAt { get; set; }
    /// <summary>
    /// Clients starts empty. OtherClients further down is a separate int count that is not derived
    /// from this list.
    /// </summary>
    public List<ApptVisitLineDto> Clients { get; set; } = [];
    public string? OfferedTo { get; set; }
    public DateTime? OfferEndsAt { get; set; }
    public int InterestCount { get; set; }
    public bool Cleared { get; set; }
    public DateTime? OpenSince { get; set; }
    public bool ZoneAgreed { get; set; }
    public bool CanManage { get; set; }

    public bool ClientSide { get; set; }
    public bool OpenLapsed { get; set; }
    public string? CancelledWhy { get; set; }

    public int OtherClients { get; set; }
    public int? MeetingId { get; set; }
    public string? MeetingTitle { get; set; }
    public string? MeetingRoomCode { get; set; }
    public string? MeetingTable { get; set; }
    public bool CanEditTimes { get; set; }
    public DateTime? ShiftStart { get; set; }
    public DateTime? ShiftEnd { get; set; }

    public string? AskedBy { get; set; }

    public int OffersMade { get; set; }

    public string? VacatedWord { get; set; }

    public int? ReplacesShiftId { get; set; }

    public bool AskedAboutCancelled { get; set; }

    public bool OnSharedRoster { get; set; }

    public string? InternalNotes { get; set; }

    public int? EndPlaceId { get; set; }
    public string? EndPlaceName { get; set; }
    public string? EndPlaceAddress { get; set; }
    public string? EndPlaceSuburb { get; set; }
    /// <summary>
    /// Each of the start and finish place ids is paired with a words string, and all four are
    /// nullable.
    /// </summary>
    public int? StartedAtPlaceId { get; set; }
    public string? StartedAtWords { get; set; }
    public int? FinishedAtPlaceId { get; set; }
    public string? FinishedAtWords { get; set; }

    /// <summary>
    /// Supervision and Own are nullable with no default.
    /// </summary>
    public ApptCardSupervisionDto? Supervision { get; set; }

    public ApptOwnCardDto? Own { get; set; }
}
