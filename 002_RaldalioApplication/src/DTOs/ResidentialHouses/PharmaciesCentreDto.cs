namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>
/// Pharmacy services and their people, in one carrying.
/// </summary>
public sealed class PharmaciesCentreDto
{
    /// <summary>Yes when the user may act.</summary>
    public bool CanChange { get; set; }

    /// <summary>
    /// Yes when the user may decide requests.
    /// </summary>
    public bool CanDecide { get; set; }

    /// <summary>Pharmacy services.</summary>
    public List<PharmacyRowDto> Pharmacies { get; set; } = new();

    /// <summary>Registration requests.</summary>
    public List<PharmacyRequestDto> Requests { get; set; } = new();

    /// <summary>Pharmacists and staff.</summary>
    public List<PharmacyPersonDto> People { get; set; } = new();

    /// <summary>Clients of the home.</summary>
    public List<PharmacyClientDto> Clients { get; set; } = new();

    /// <summary>The group's own clients.</summary>
    public List<PharmacyCandidateDto> Candidates { get; set; } = new();

    /// <summary>Today, for the month's roll.</summary>
    public DateTime Today { get; set; }
}
