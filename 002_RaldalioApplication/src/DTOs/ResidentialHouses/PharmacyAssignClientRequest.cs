namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A client taken from a home, naming the pharmacy service.</summary>
public sealed class PharmacyAssignClientRequest
{
    /// <summary>The data record.</summary>
    public int PharmacyId { get; set; }

    /// <summary>The client, or zero for the whole house.</summary>
    public int ClientId { get; set; }
}
