/*
 * Carries edits to an existing profile change request. It has the same fields and validation
 * messages as the create request: a category, untyped requested values and a justification of at
 * most 1000 characters.
 */
using Raldalio.Core.Enums;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.ProfileChangeRequests;

public class UpdateProfileChangeRequestRequest
{
    [Required(ErrorMessage = "Change category is required")]
    public ProfileChangeCategory ChangeCategory { get; set; }

    [Required(ErrorMessage = "Requested values are required")]
    public object RequestedValues { get; set; } = null!;

    [MaxLength(1000, ErrorMessage = "Justification cannot exceed 1000 characters")]
    public string? Justification { get; set; }
}
