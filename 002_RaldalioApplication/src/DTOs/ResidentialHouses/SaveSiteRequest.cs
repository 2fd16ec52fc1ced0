namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A site, and the houses it holds.</summary>
public sealed class SaveSiteRequest
{
    /// <summary>Its name.</summary>
    public string? Name { get; set; }

    /// <summary>For the absence report.</summary>
    public string? ShortCode { get; set; }

    /// <summary>What the group works to.</summary>
    public string? Notes { get; set; }

    /// <summary>Its own address, if it differs from its houses'.</summary>
    public HouseAddressDto? Address { get; set; }

    /// <summary>The houses it holds.</summary>
    public List<int> HouseIds { get; set; } = new();

    /// <summary>The version, for the concurrency check.</summary>
    public DateTime? ModifiedAt { get; set; }
}
