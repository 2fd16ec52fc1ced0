using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Allergy entry of an offline copy: the allergen, a free-text detail and
/// its severity.
/// </summary>
public sealed record CopyAllergy
{
    public int Id { get; init; }
    public string Allergen { get; init; } = string.Empty;
    public string Detail { get; init; } = string.Empty;
    /// <summary>
    /// An allergy created without a Severity reads as Moderate, not the enum's default value.
    /// </summary>
    public AllergySeverity Severity { get; init; } = AllergySeverity.Moderate;
}
