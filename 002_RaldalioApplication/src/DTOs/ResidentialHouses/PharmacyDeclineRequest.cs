namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>The reason a registration request was refused.</summary>
public sealed class PharmacyDeclineRequest
{
    /// <summary>Why.</summary>
    public string? Reason { get; set; }
}
