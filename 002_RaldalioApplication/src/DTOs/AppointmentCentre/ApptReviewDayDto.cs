using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// One worker-day worth checking, as the Review tab reads it.
/// </summary>
public sealed class ApptReviewDayDto
{
    public int WorkerId { get; set; }
    public string WorkerName { get; set; } = "";
    public DateTime Date { get; set; }
    public string HomeAddress { get; set; }
    public bool HasHome { get; set; }

    /// <summary>
    /// Both stay null when there is no home address to travel from.
    /// </summary>
    public DateTime? LeftHomeAt { get; set; }
    public DateTime? BackHomeAt { get; set; }

    /// <summary>
    /// After this time the day closes and Closed is set.
    /// </summary>
    public DateTime? ClosesAt { get; set; }
    public bool Closed { get; set; }
    public List<ApptShiftDetailDto> Shifts { get; set; } = new();
    /// <summary>
    /// Shifts drawn for context only, not checked on this day.
    /// </summary>
    public List<ApptShiftCardDto> Ghosts { get; set; } = new();

    public int TravelCapMinutes { get; set; }
    public bool OpensInsideGroup { get; set; }
    public bool EndsInsideGroup { get; set; }
    public List<ApptAbsenceDto> Absences { get; set; } = new();
    public List<ApptLegDto> Legs { get; set; } = new();

    public List<ApptShiftDetailDto> GroupElsewhere { get; set; } = new();

    /// <summary>
    /// Kilometres by stop, keyed by the same string the legs use.
    /// </summary>
    public Dictionary<string, decimal> KmByStop { get; set; } = new();
}

/// <summary>
/// Going from one thing to the next: where a worker is, where the trip
/// came from, what it cost between the two.
/// </summary>
public sealed class ApptLegDto
{
    public string Key { get; set; } = "";
    /// <summary>
    /// Defaults to a drive between two stops; home legs also set FromHome or ToHome.
    /// </summary>
    public JourneyRules.LegKind Kind { get; set; } = JourneyRules.LegKind.Drive;
    public bool FromHome { get; set; }
    public bool ToHome { get; set; }
    public decimal? Km { get; set; }
    public int? DriveMinutes { get; set; }
    public bool Estimated { get; set; }

    public WorkKmPolicy Policy { get; set; }

    public string KindName { get; set; }

    /// <summary>
    /// NetKm is Km less DeductionKm; 30 km with a 10 km deduction pays 20.
    /// </summary>
    public decimal DeductionKm { get; set; }
    public decimal NetKm { get; set; }

    public int? GapMinutes { get; set; }
    public int TravelMinutes { get; set; }

    public bool TravelOn { get; set; }
    /// <summary>
    /// Paid minutes are capped by TravelCapMinutes; anything over counts as ExceptionMinutes until
    /// it is approved.
    /// </summary>
    public int PaidTravelMinutes { get; set; }
    public int ExceptionMinutes { get; set; }
    public bool ExceptionApproved { get; set; }
    public int MinimumGapMinutes { get; set; }
    /// <summary>
    /// Set when GapMinutes is less than MinimumGapMinutes.
    /// </summary>
    public bool GapTooShort { get; set; }
    /// <summary>
    /// Set when either end has no place, so Km and DriveMinutes stay null.
    /// </summary>
    public bool NoPlace { get; set; }

    public string FromName { get; set; }
    public string ToName { get; set; }

    public bool PoolCar { get; set; }
}
