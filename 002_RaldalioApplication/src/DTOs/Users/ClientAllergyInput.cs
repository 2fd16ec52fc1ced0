using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// One allergy in the editable set on create/update — id null to add new,
/// present to keep an existing one.
/// </summary>
public class ClientAllergyInput
{
    public int? Id { get; set; }

    /// <summary>
    /// [Required] rejects null, empty and whitespace-only allergen names.
    /// </summary>
    [Required]
    [StringLength(200)]
    public string Allergen { get; set; } = string.Empty;

    [StringLength(500)]
    public string? Detail { get; set; }

    /// <summary>
    /// When left out, this takes the enum's zero value.
    /// </summary>
    public AllergySeverity Severity { get; set; }
}
