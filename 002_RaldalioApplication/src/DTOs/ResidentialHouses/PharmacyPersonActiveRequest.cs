namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A pharmacy service's person's active switch.</summary>
public sealed class PharmacyPersonActiveRequest
{
    /// <summary>Yes when they may close a month.</summary>
    public bool IsActive { get; set; }
}
