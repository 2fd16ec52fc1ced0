/*
 * Carries a new profile change request. It holds a category, the requested values as an untyped
 * object and an optional justification, which data-annotation validation limits to 1000
 * characters.
 */
using Raldalio.Core.Enums;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.ProfileChangeRequests;

public class CreateProfileChangeRequestRequest
{
    [Required(ErrorMessage = "Change category is required")]
    public ProfileChangeCategory ChangeCategory { get; set; }

    [Required(ErrorMessage = "Requested values are required")]
    public object RequestedValues { get; set; } = null!;

    [MaxLength(1000, ErrorMessage = "Justification cannot exceed 1000 characters")]
    public string? Justification { get; set; }
}
