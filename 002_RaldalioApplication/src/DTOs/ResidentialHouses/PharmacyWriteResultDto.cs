namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>
/// Says how far a pharmacy save got.
/// </summary>
public sealed class PharmacyWriteResultDto
{
    /// <summary>
    /// What went wrong, or none.
    /// </summary>
    public string? Problem { get; set; }

    /// <summary>What was done.</summary>
    public string? Done { get; set; }

    /// <summary>Where to go next.</summary>
    public string? Note { get; set; }
}
