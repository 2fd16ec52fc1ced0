namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>
/// The whole of a house's own staff -- the box, and both sets of hours.
/// </summary>
public sealed class SaveOwnStaffRequest
{
    /// <summary>
    /// Yes when the house has its own staff.
    /// </summary>
    public bool Own { get; set; }

    /// <summary>
    /// Staff awake by day.
    /// </summary>
    public int DayAwake { get; set; }

    /// <summary>
    /// Awake at night.
    /// </summary>
    public int NightAwake { get; set; }

    /// <summary>
    /// Asleep at night.
    /// </summary>
    public int NightAsleep { get; set; }

    /// <summary>
    /// Where night begins, or empty.
    /// </summary>
    public TimeSpan? NightFrom { get; set; }

    /// <summary>
    /// Where it ends, or empty.
    /// </summary>
    public TimeSpan? NightTo { get; set; }

    /// <summary>
    /// Note.
    /// </summary>
    public string? Note { get; set; }

    /// <summary>
    /// Yes when the hours were changed.
    /// </summary>
    public bool SetHours { get; set; }

    /// <summary>
    /// The new hours a week.
    /// </summary>
    public decimal? HoursPerWeek { get; set; }

    /// <summary>
    /// The date they run from.
    /// </summary>
    public DateTime? HoursFrom { get; set; }

    /// <summary>
    /// Why, for the log.
    /// </summary>
    public string? Reason { get; set; }
}
