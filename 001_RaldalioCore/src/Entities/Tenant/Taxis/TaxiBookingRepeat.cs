namespace Raldalio.Core.Entities.Tenant.Taxis;

/// <summary>
/// A standing repeat pattern held against a client - recurring fares that
/// repeat every few weeks on the chosen days between two dates. Each
/// occurrence is a <see cref="TaxiBooking"/> linked back here.
/// </summary>
public class TaxiBookingRepeat
{
    public int Id { get; set; }

    public int ClientId { get; set; }

    /// <summary>Weeks between runs; 1 for every week, 2 fortnightly.</summary>
    public byte EveryWeeks { get; set; } = 1;

    /// <summary>
    /// The run days as bit flags.
    /// </summary>
    public byte WeekDays { get; set; }

    /// <summary>The first run day.</summary>
    public DateTime FirstDate { get; set; }

    /// <summary>The last run day.</summary>
    public DateTime LastDate { get; set; }

    /// <summary>
    /// Whether the run still goes ahead on public holidays.
    /// </summary>
    public bool OnPublicHolidays { get; set; }

    public DateTime CreatedAt { get; set; }
    public int CreatedById { get; set; }
}
