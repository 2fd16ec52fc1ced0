namespace Raldalio.Application.DTOs.ClientReviews;

/// <summary>
/// Opens a review for a person with only the period, review date and coordinator. The content is
/// added later by an update.
/// </summary>
public class CreateClientReviewRequest
{
    public int UserId { get; set; }
    public DateTime ReviewPeriodStart { get; set; }
    public DateTime ReviewPeriodEnd { get; set; }
    public DateTime? ReviewDate { get; set; }
    public int? CoordinatorId { get; set; }

    /// <summary>
    /// Goal IDs to associate with this review
    /// </summary>
    public List<int> AssociatedGoalIds { get; set; } = new();
}
