namespace Raldalio.Application.DTOs.Plan;

/// <summary>
/// What a card wants done with the review. <c>StartReview</c> puts it back up for review;
/// <c>HandBack</c> is the writer holding it until it is settled.
/// </summary>
public enum PlanReviewHoldAct
{
    /// <summary>
    /// StartReview is the default value of this enum.
    /// </summary>
    StartReview,
    HandBack,
    Take = StartReview,
    Release = HandBack
}
