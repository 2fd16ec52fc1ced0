namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A pharmacy service's registration request.</summary>
public sealed class PharmacyRequestDto
{
    /// <summary>The request.</summary>
    public int Id { get; set; }

    /// <summary>The data record.</summary>
    public int PharmacyId { get; set; }

    /// <summary>The pharmacy service's name.</summary>
    public string PharmacyName { get; set; } = "";

    /// <summary>The person's first name.</summary>
    public string FirstName { get; set; } = "";

    /// <summary>The person's last name.</summary>
    public string LastName { get; set; } = "";

    /// <summary>The username sought.</summary>
    public string Username { get; set; } = "";

    /// <summary>The number their mobile sends from.</summary>
    public string? Mobile { get; set; }

    /// <summary>The address their reply goes to.</summary>
    public string? Email { get; set; }

    /// <summary>Pharmacist or staff member.</summary>
    public int? Role { get; set; }

    /// <summary>The registration number.</summary>
    public string? RegistrationNumber { get; set; }

    /// <summary>The APC's end.</summary>
    public DateTime? ApcExpires { get; set; }

    /// <summary>When it was sent.</summary>
    public DateTime RequestedAt { get; set; }
}
