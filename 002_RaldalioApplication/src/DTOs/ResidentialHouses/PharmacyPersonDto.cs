namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A pharmacy service's person.</summary>
public sealed class PharmacyPersonDto
{
    /// <summary>The person.</summary>
    public int Id { get; set; }

    /// <summary>The data record.</summary>
    public int PharmacyId { get; set; }

    /// <summary>The pharmacy service.</summary>
    public string PharmacyName { get; set; } = "";

    /// <summary>The first name.</summary>
    public string FirstName { get; set; } = "";

    /// <summary>The last name.</summary>
    public string LastName { get; set; } = "";

    /// <summary>The username they connect as.</summary>
    public string? Username { get; set; }

    /// <summary>The number their mobile sends from.</summary>
    public string? Mobile { get; set; }

    /// <summary>Pharmacist or staff member.</summary>
    public int? Role { get; set; }

    /// <summary>The registration number.</summary>
    public string? RegistrationNumber { get; set; }

    /// <summary>The APC's end.</summary>
    public DateTime? ApcExpires { get; set; }

    /// <summary>Yes when they may close a month.</summary>
    public bool IsActive { get; set; }

    /// <summary>The last code they sent, when any.</summary>
    public DateTime? LastCodeAt { get; set; }

    /// <summary>
    /// When a lockout ends, or none.
    /// </summary>
    public DateTime? LockedUntil { get; set; }
}
