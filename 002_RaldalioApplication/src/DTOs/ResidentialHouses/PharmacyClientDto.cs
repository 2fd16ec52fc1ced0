namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A client a pharmacy serves.</summary>
public sealed class PharmacyClientDto
{
    /// <summary>The loan or the scope line.</summary>
    public int AssignmentId { get; set; }

    /// <summary>Yes when taken from the whole house.</summary>
    public bool IsScope { get; set; }

    /// <summary>The data record.</summary>
    public int PharmacyId { get; set; }

    /// <summary>The pharmacy service.</summary>
    public string PharmacyName { get; set; } = "";

    /// <summary>The client.</summary>
    public int ClientId { get; set; }

    /// <summary>The client.</summary>
    public string ClientName { get; set; } = "";

    /// <summary>When they were taken from the house.</summary>
    public DateTime Since { get; set; }
}
