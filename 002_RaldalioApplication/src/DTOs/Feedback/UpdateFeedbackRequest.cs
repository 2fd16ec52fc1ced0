using System;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Feedback;

/// <summary>
/// Request to update an existing feedback submission
/// </summary>
public class UpdateFeedbackRequest
{
    /// <summary>
    /// Category of feedback
    /// </summary>
    [Required]
    public FeedbackCategory Category { get; set; }

    /// <summary>
    /// ID of staff member (if feedback is about specific staff)
    /// </summary>
    public int? RelatedStaffId { get; set; }

    /// <summary>
    /// General feedback text
    /// </summary>
    [Required]
    [StringLength(4000, MinimumLength = 10, ErrorMessage = "Feedback text must be between 10 and 4000 characters")]
    public string FeedbackText { get; set; } = string.Empty;

    /// <summary>
    /// Rating (1-5)
    /// </summary>
    [Range(1, 5, ErrorMessage = "Rating must be between 1 and 5")]
    public int? Rating { get; set; }

    /// <summary>
    /// Additional comments
    /// </summary>
    [StringLength(2000, ErrorMessage = "Additional comments cannot exceed 2000 characters")]
    public string? AdditionalComments { get; set; }
}
