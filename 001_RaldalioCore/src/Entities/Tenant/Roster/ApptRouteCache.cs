namespace Raldalio.Core.Entities.Tenant.Roster;

// The distance and drive time between two places, kept once looked up.
public class ApptRouteCache
{
    /// <summary>
    /// Key of the cached route.
    /// </summary>
    public int Id { get; set; }

    public int FromPlaceId { get; set; }
    public int ToPlaceId { get; set; }

    /// <summary>
    /// ManualKm, when set, holds a hand-entered distance alongside the looked-up Km.
    /// </summary>
    public decimal Km { get; set; }
    public short DriveMinutes { get; set; }
    public decimal? ManualKm { get; set; }

    public DateTime FetchedAt { get; set; }

    /// <summary>
    /// A hash of the addresses the route was looked up for, so a change of address can be noticed.
    /// </summary>
    public string AddressHash { get; set; } = "";
    public string Provider { get; set; } = "";
}
