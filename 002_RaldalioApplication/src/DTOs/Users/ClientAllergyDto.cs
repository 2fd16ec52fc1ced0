using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// One allergy on the client health record — the allergen with severity
/// and free-text detail.
/// </summary>
public record ClientAllergyDto(int Id, string Allergen, string Detail, AllergySeverity Severity);
