using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Feedback;

public class CreateFeedbackRequest
{
    /// <summary>What kind of feedback this is. Required.</summary>
    [Required]
    public FeedbackCategory Category { get; set; }

    /// <summary>The staff member the feedback is about, if any.</summary>
    public int? RelatedStaffId { get; set; }

    /// <summary>Optional satisfaction rating, 1-5. <see langword="null"/> = "not answered".</summary>
    [Range(1, 5, ErrorMessage = "Rating must be between 1 and 5")]
    public int? Rating { get; set; }

    /// <summary>
    /// Null and empty both pass; only the upper bound is checked here.
    /// </summary>
    [StringLength(2000, ErrorMessage = "Additional comments cannot exceed 2000 characters")]
    public string? AdditionalComments { get; set; }

    /// <summary>
    /// Required also rejects an empty string, so a blank text fails before the length rule is
    /// reached.
    /// </summary>
    [Required]
    [StringLength(4000, MinimumLength = 10, ErrorMessage = "Feedback text must be between 10 and 4000 characters")]
    public string FeedbackText { get; set; } = string.Empty;
}

public class FeedbackDetailDto
{
    public int Id { get; set; }
    public FeedbackCategory Category { get; set; }

    /// <summary>
    /// The submitter's id; SubmitterName and SubmitterEmail are carried alongside it for display.
    /// </summary>
    public int SubmitterId { get; set; }

    public string SubmitterName { get; set; } = string.Empty;
    public string SubmitterEmail { get; set; } = string.Empty;
    public int? RelatedStaffId { get; set; }

    /// <summary>Display name of the staff member the feedback is about; <see langword="null"/> when there is none.</summary>
    public string? RelatedStaffName { get; set; }

    /// <summary>Optional satisfaction rating, 1-5 — null when not answered.</summary>
    public int? Rating { get; set; }
    /// <summary>
    /// Same 2000-character cap as on create applies to what is stored here.
    /// </summary>
    public string? AdditionalComments { get; set; }
    public string FeedbackText { get; set; } = string.Empty;

    /// <summary>
    /// The four review fields are null until a manager reviews; RequiresFollowUp stays false until
    /// then.
    /// </summary>
    public int? ReviewedByManagerId { get; set; }
    public string? ReviewedByManagerName { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ManagerResponse { get; set; }
    public bool RequiresFollowUp { get; set; }

    public FormState State { get; set; }

    public DateTime DateCreated { get; set; }
    /// <summary>
    /// Null while the feedback is still open.
    /// </summary>
    public DateTime? DateClosed { get; set; }

    /// <summary>Audit fields.</summary>
    public Guid CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public Guid? ModifiedBy { get; set; }
}

public class FeedbackListDto
{
    public int Id { get; set; }
    /// <summary>
    /// Text ready for display; Category is kept for filtering and sorting.
    /// </summary>
    public string CategoryDisplay { get; set; } = string.Empty;
    public FeedbackCategory Category { get; set; }
    public string SubmitterName { get; set; } = string.Empty;
    /// <summary>See <see cref="FeedbackDetailDto.RelatedStaffName"/>.</summary>
    public string? RelatedStaffName { get; set; }
    public int? Rating { get; set; }
    /// <summary>
    /// A shortened form of FeedbackText for list rows; the full text is only on the detail shape.
    /// </summary>
    public string FeedbackSummary { get; set; } = string.Empty;
    public FormState State { get; set; }
    public string StateDisplay { get; set; } = string.Empty;
    public DateTime DateCreated { get; set; }

    /// <summary>True once a manager has written back.</summary>
    public bool HasManagerResponse { get; set; }
}

public class ReviewFeedbackRequest
{
    /// <summary>
    /// Unlike the submitter's optional comments, a manager's response needs at least 10 characters.
    /// </summary>
    [Required]
    [StringLength(2000, MinimumLength = 10, ErrorMessage = "Manager response must be between 10 and 2000 characters")]
    public string ManagerResponse { get; set; } = string.Empty;

    /// <summary>
    /// False unless the manager sets it.
    /// </summary>
    public bool RequiresFollowUp { get; set; }

    /// <summary>When true the feedback is closed as well as reviewed.</summary>
    public bool CloseFeedback { get; set; }
}
