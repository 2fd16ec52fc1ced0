/*
 * Carries a decision on a profile change: review notes of up to 1000 characters, an overall
 * approve flag and optional decisions for each field.
 */
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.ProfileChangeRequests;

public class ApproveProfileChangeRequest
{
    [MaxLength(1000, ErrorMessage = "Review notes cannot exceed 1000 characters")]
    public string? ReviewNotes { get; set; }

    public bool ApproveChanges { get; set; }

    public Dictionary<string, bool>? FieldDecisions { get; set; }
}
