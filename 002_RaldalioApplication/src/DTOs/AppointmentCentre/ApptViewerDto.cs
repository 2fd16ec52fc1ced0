/*
 * Holds the viewer's permission flags and a person's availability, along with the types for asking
 * for and deciding on availability changes. ApptViewerDto is a set of booleans plus team ids.
 * ApptAvailabilityDto groups weekly blocks, day, leave and away absences, requests and an optional
 * residence. ApptAvailabilityAskRequest carries one Act value and five optional payload slots,
 * using the request types from ApptWeeklyBlockDto.cs. ApptAvailabilityRequestDto repeats the same
 * slots along with state, requester and decision details.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptViewerDto
{
    public string Name { get; set; } = "";
    public int UserId { get; set; }

    public bool CanAskAvailability { get; set; }

    /// <summary>
    /// HomeTeamIds starts empty. HomeTeamId below is a separate nullable int that this list does
    /// not fill.
    /// </summary>
    public List<int> HomeTeamIds { get; set; } = [];
    public bool CanSeeTeams { get; set; }
    public bool CanSeeLeaveTypes { get; set; }
    public int? HomeTeamId { get; set; }
    public bool IsRostered { get; set; }
    public bool CanChange { get; set; }
    public bool CanReview { get; set; }
    public bool IsClient { get; set; }
    public bool IsLeader { get; set; }
    public bool CanDelete { get; set; }
    public bool CanChangeBehindFence { get; set; }
    public bool CanSeeTimesheets { get; set; }
    public bool CanSeeStaffTargets { get; set; }
    public bool CanSeePoolCars { get; set; }
    public bool CanAssignCars { get; set; }
    public bool CanOffSick { get; set; }
    public bool CanShareRoster { get; set; }
}

public sealed class ApptAvailabilityDto
{
    public bool CanAsk { get; set; }

    public int PersonId { get; set; }
    public bool IsClient { get; set; }
    public string? Position { get; set; }
    public string Name { get; set; } = "";

    public bool CanChange { get; set; }
    /// <summary>
    /// Weekly, Days, Leave, Away and Requests all start empty.
    /// </summary>
    public List<ApptWeeklyBlockDto> Weekly { get; set; } = [];
    public List<ApptAbsenceDto> Days { get; set; } = [];
    public List<ApptAbsenceDto> Leave { get; set; } = [];
    public List<ApptAbsenceDto> Away { get; set; } = [];

    public List<ApptAvailabilityRequestDto> Requests { get; set; } = [];
    /// <summary>
    /// Nullable with no default.
    /// </summary>
    public ApptResidenceDto? Residence { get; set; }
}

public sealed class ApptAvailabilityRequestDto
{
    public int Id { get; set; }
    public int PersonId { get; set; }
    public string PersonName { get; set; } = "";
    public bool IsClient { get; set; }

    /// <summary>
    /// The type is fully qualified from Raldalio.Core.Entities.Tenant.Roster, and the same type is
    /// used for Act on ApptAvailabilityAskRequest.
    /// </summary>
    public Raldalio.Core.Entities.Tenant.Roster.AvailabilityAsk Act { get; set; }

    public string? Note { get; set; }

    public string Summary { get; set; } = "";

    /// <summary>
    /// RequestedAt and RequestedByName are always present, while the decision fields that follow
    /// are nullable.
    /// </summary>
    public Raldalio.Core.Entities.Tenant.Roster.AvailabilityAskState State { get; set; }
    public DateTime RequestedAt { get; set; }
    public string RequestedByName { get; set; } = "";
    public DateTime? DecidedAt { get; set; }
    public string? DecidedByName { get; set; }
    public string? DecisionNote { get; set; }

    /// <summary>
    /// CanDecide and CanWithdraw both default to false.
    /// </summary>
    public bool CanDecide { get; set; }

    public bool CanWithdraw { get; set; }
    /// <summary>
    /// These are the same five nullable payload slots as on ApptAvailabilityAskRequest.
    /// </summary>
    public ApptWeeklyBlockRequest? Weekly { get; set; }
    public ApptDayBlockRequest? Day { get; set; }
    public ApptClientAwayRequest? Away { get; set; }
    public ApptStopBlockRequest? Stop { get; set; }
    public ApptRemoveBlockRequest? Remove { get; set; }
}

public sealed class ApptAvailabilityAskRequest
{
    public Raldalio.Core.Entities.Tenant.Roster.AvailabilityAsk Act { get; set; }

    public ApptWeeklyBlockRequest? Weekly { get; set; }
    public ApptDayBlockRequest? Day { get; set; }
    public ApptClientAwayRequest? Away { get; set; }
    public ApptStopBlockRequest? Stop { get; set; }
    public ApptRemoveBlockRequest? Remove { get; set; }
    public string? Note { get; set; }
}

public sealed class ApptAvailabilityAskResultDto
{
    /// <summary>
    /// Id and Problem are both nullable, and no rule here ties one to the other.
    /// </summary>
    public int? Id { get; set; }
    public string? Problem { get; set; }
}

public sealed class ApptAvailabilityDecisionRequest
{
    public string? Note { get; set; }
}
