namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A client a pharmacy service can be lent to.</summary>
public sealed class PharmacyCandidateDto
{
    /// <summary>The client.</summary>
    public int ClientId { get; set; }

    /// <summary>The client.</summary>
    public string Name { get; set; } = "";

    /// <summary>Yes for a practice client.</summary>
    public bool IsTest { get; set; }
}
