namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>
/// A house's own staff, with their hours and their changes so far.
/// </summary>
public sealed class OwnStaffDto
{
    /// <summary>
    /// In words, for the diary.
    /// </summary>
    public string Words { get; set; } = "";

    /// <summary>Staff awake by day.</summary>
    public int DayAwake { get; set; }

    /// <summary>Awake at night.</summary>
    public int NightAwake { get; set; }

    /// <summary>Asleep at night.</summary>
    public int NightAsleep { get; set; }

    /// <summary>Where night begins.</summary>
    public TimeSpan NightFrom { get; set; }

    /// <summary>Where it ends.</summary>
    public TimeSpan NightTo { get; set; }

    /// <summary>
    /// Note.
    /// </summary>
    public string? Note { get; set; }
}
