namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A house taken into or out of a site.</summary>
public sealed class SiteHouseRequest
{
    /// <summary>The house.</summary>
    public int HouseId { get; set; }
}
