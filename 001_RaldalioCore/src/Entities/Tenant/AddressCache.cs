/*
 * Holds one stored display address with optional coordinates, a use count, and last-used and
 * created timestamps.
 */
namespace Raldalio.Core.Entities.Tenant;

public class AddressCache
{
    public int Id { get; set; }

    public string DisplayAddress { get; set; } = string.Empty;

    public decimal? Latitude { get; set; }

    public decimal? Longitude { get; set; }

    public int UseCount { get; set; }

    public DateTime LastUsedAt { get; set; }

    public DateTime CreatedAt { get; set; }
}
