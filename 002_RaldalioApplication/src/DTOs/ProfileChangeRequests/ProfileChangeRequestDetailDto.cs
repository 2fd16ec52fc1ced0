/*
 * Full view of one profile change request for display. It holds the category, the submitter, the
 * current and requested values both as objects and as JSON strings, a per-field change summary,
 * the state, the review and apply times, and audit fields. FieldChange pairs a field name with
 * nullable current and requested string values.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.ProfileChangeRequests;

public class ProfileChangeRequestDetailDto
{
    public int Id { get; set; }
    public ProfileChangeCategory ChangeCategory { get; set; }
    public int SubmitterId { get; set; }
    public string CategoryDisplay { get; set; } = string.Empty;
    public string SubmitterName { get; set; } = string.Empty;
    public string SubmitterEmail { get; set; } = string.Empty;

    // Change details
    public object? CurrentValues { get; set; }
    public string CurrentValuesJson { get; set; } = string.Empty;
    public object RequestedValues { get; set; } = null!;
    public string RequestedValuesJson { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list, so code that reads it without a null check does not fail when no
    /// summary was filled in.
    /// </summary>
    public List<FieldChange> ChangeSummary { get; set; } = new();

    public string? Justification { get; set; }

    // Status tracking
    public FormState State { get; set; }
    public string StateDisplay { get; set; } = string.Empty;
    public DateTime DateCreated { get; set; }
    /// <summary>
    /// DateClosed, ReviewedAt and AppliedAt are nullable and stay null until the request reaches
    /// those steps and they are set.
    /// </summary>
    public DateTime? DateClosed { get; set; }

    // Review information
    public string? ReviewedByManagerName { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ReviewNotes { get; set; }

    // Application information
    public DateTime? AppliedAt { get; set; }

    // Audit fields
    public string? CreatedBy { get; set; }
    public DateTime? CreatedAt { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
}

public class FieldChange
{
    public string FieldName { get; set; } = string.Empty;
    public string? CurrentValue { get; set; }
    public string? RequestedValue { get; set; }
}
