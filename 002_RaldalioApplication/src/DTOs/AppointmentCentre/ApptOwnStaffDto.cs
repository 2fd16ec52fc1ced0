namespace Raldalio.Application.DTOs.AppointmentCentre;

#nullable disable

/// <summary>
/// Someone else's staffing of a client of this household — someone who
/// shifts in and out of the client's own floating <c>Roster</c>-type rota
/// outside the household's ground, such as a day-service or a family carer.
/// </summary>
public sealed class ApptOwnStaffDto
{
    /// <summary>
    /// Nullable reference checks are off here too, so unset strings and lists without an
    /// initialiser are null.
    /// </summary>
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public List<string> ShiftKeys { get; set; } = new();
    public List<ApptSpanDto> Out { get; set; } = new();

    /// <summary>Their awake shifts, counted out in full (an awake shift is awake the whole spell).</summary>
    public int DayAwake { get; set; }

    public int PlaceId { get; set; }

    /// <summary>
    /// Night counts pair with NightFrom and NightTo, the times of day bounding the night, which may
    /// run past midnight.
    /// </summary>
    public int NightAwake { get; set; }
    public int NightAsleep { get; set; }
    /// <summary>
    /// NightFrom can be later than NightTo when the night crosses midnight, for example 22:00 to
    /// 07:00.
    /// </summary>
    public TimeSpan NightFrom { get; set; }
    public TimeSpan NightTo { get; set; }
}

/// <summary>
/// One client's bought hours at a house — <see cref="FundedMinutes"/> is
/// the page's own decision of what their hours are, and <see cref="UsedMinutes"/>
/// is how much of that they have already been put to, by staff who are
/// there for no one else.  What a whole company's budget funds is taken
/// on faith here (by ratio or otherwise); how much of that is still free
/// is of limited value without knowing which site a member of staff is
/// actually shifted to, and that is not something this page tracks yet.
/// </summary>
public sealed class ApptHourPoolDto
{
    /// <summary>Null for the total the house as a whole.</summary>
    public int? ClientId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Ratio travels as text and is shown as given, not parsed here.
    /// </summary>
    public string Ratio { get; set; }
    public int FundedMinutes { get; set; }
    /// <summary>
    /// UsedMinutes against FundedMinutes gives what is left, for example 600 funded and 450 used
    /// leaves 150 minutes.
    /// </summary>
    public int UsedMinutes { get; set; }
    public int Residents { get; set; }
    /// <summary>The minutes their own staff at one of their own sites actually are there for.</summary>
    public int SiteMinutes { get; set; }
}
