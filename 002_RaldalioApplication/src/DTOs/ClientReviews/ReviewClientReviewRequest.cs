/*
 * Carries a manager's notes and follow-up flag when reviewing a client review.
 */
namespace Raldalio.Application.DTOs.ClientReviews;

public class ReviewClientReviewRequest
{
    public string? ManagerNotes { get; set; }
    public bool RequiresFollowUp { get; set; }
}
