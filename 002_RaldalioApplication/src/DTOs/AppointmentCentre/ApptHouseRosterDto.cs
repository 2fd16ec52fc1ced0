using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Everything the house view needs for one house and one week.  Times
/// travel as local wall-clock <see cref="DateTime"/>s with an unspecified
/// Kind — the client must treat them as local, not convert them.
/// </summary>
public sealed class ApptHouseRosterDto
{
    /// <summary>
    /// HouseId and PlaceId are separate ids; a house is looked up by one and its place by the
    /// other.
    /// </summary>
    public int HouseId { get; set; }

    /// <summary>The house's short code, so the screen can head what it is shown with it.</summary>
    public string? ShortCode { get; set; }
    public string HouseName { get; set; } = "";
    public int PlaceId { get; set; }

    public DateTime From { get; set; }
    public DateTime To { get; set; }

    /// <summary>
    /// The awake and sleepover figures are nullable so a house with none recorded reads differently
    /// from zero.
    /// </summary>
    public int? AwakeMinutes { get; set; }
    public int? SleepoverCount { get; set; }
    public int? SleepoverMinutes { get; set; }
    /// <summary>
    /// CanBook is decided for the calling user, not for the house alone.
    /// </summary>
    public bool CanBook { get; set; }
    public bool IsSite { get; set; }
    public int? SiteId { get; set; }
    /// <summary>
    /// SiteId and SiteName are only meaningful when IsSite is true.
    /// </summary>
    public string? SiteName { get; set; }

    /// <summary>
    /// The house's weekly hour budget — the overall hours a week of
    /// this house is funded for.  Null means none has been set, and
    /// there is nothing to count the staff hours against then; zero is
    /// a real budget of nothing, not an absence of one.
    /// </summary>
    public int? WeeklyBudgetHours { get; set; }

    public List<ApptPersonDto> People { get; set; } = new();
    public List<ApptShiftCardDto> Shifts { get; set; } = new();
    public List<ApptAbsenceDto> Absences { get; set; } = new();
    public List<ApptHolidayDto> Holidays { get; set; } = new();

    /// <summary>
    /// Staff are those stationed at the house; Visiting holds people from elsewhere with time here
    /// in the window.
    /// </summary>
    public List<ApptHouseStaffDto> Staff { get; set; } = new();
    public List<ApptHouseStaffDto> Visiting { get; set; } = new();

    /// <summary>
    /// The client roster kinds offered by this house's own sites — the
    /// choices a household fixes once, up front.
    /// </summary>
    public List<int> KindIds { get; set; } = new();

    public List<ApptRosterPlaceDto> Places { get; set; } = new();
    public List<ApptShiftCardDto> SiteShifts { get; set; } = new();

    /// <summary>
    /// How many other places each visiting member of staff already has a
    /// visit at in this window, keyed by the same instance-independent
    /// shift key the cards carry.  Present only when a member of staff
    /// has visits at two or more places; empty otherwise.
    /// </summary>
    public Dictionary<string, int> AwayLanes { get; set; } = new();
    /// <summary>
    /// ResidentIds carries the ids only; Residents adds names and places for the same people.
    /// </summary>
    public List<int> ResidentIds { get; set; } = new();
    public List<ApptRosterResidentDto> Residents { get; set; } = new();
    public List<ApptResidentTimeDto> ResidentTimes { get; set; } = new();

    /// <summary>
    /// The reasons a family can give for a resident not being on the recurring shift at all.
    /// </summary>
    public List<ApptResidentReasonDto> ResidentReasons { get; set; } = new();

    /// <summary>
    /// The client care shift types this household can use for its own staff row — not the
    /// household's own usual sleep-in label (see <see cref="ApptOwnStaffDto.NightFrom"/>), but the
    /// named component shifts used to cover a stretch of the night, each with its own clock.
    /// </summary>
    public List<ApptClientShiftTypeDto> ClientShiftTypes { get; set; } = new();
    public List<ApptResidentDto> AppointmentResidents { get; set; } = new();

    /// <summary>
    /// How many staff the household says must be at the house whenever anyone there is awake.
    /// </summary>
    public int MinOnSite { get; set; } = 1;

    /// <summary>
    /// Each client's bought hours at this house, and how many of those minutes have been put to
    /// staff who are there only for that client — set against what a company budget (by staffing
    /// ratio) chiefly funds, which is how much room the two buckets actually have in hand.
    /// </summary>
    public List<ApptHourPoolDto> Pools { get; set; } = new();

    /// <summary>What someone else does for a client of this household, off-site (a family carer, a day service).</summary>
    public List<ApptOwnStaffDto> OwnStaff { get; set; } = new();
}
