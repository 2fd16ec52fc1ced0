namespace Raldalio.Core.Entities.Tenant.Taxis;

/// <summary>
/// A Total Mobility scheme card held by a client.
///
/// A client holds any number of cards, each on or off for booking and each
/// held until it is archived.
/// </summary>
public class TaxiTotalMobilityCard
{
    public int Id { get; set; }

    public int ClientId { get; set; }

    /// <summary>Whether the card can be used for booking.</summary>
    public bool IsActive { get; set; } = true;

    /// <summary>When the card left use, if it has.</summary>
    public DateTime? ArchivedAt { get; set; }

    public int? ArchivedById { get; set; }

    public DateTime CreatedAt { get; set; }
    public int CreatedById { get; set; }
}
