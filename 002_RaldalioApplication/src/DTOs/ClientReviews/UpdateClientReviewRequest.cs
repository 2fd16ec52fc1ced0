/*
 * Carries the editable fields of an existing client review: period, the client's answers and the
 * coordinator's section. It has no UserId and no manager fields, so those stay as they were set.
 */
namespace Raldalio.Application.DTOs.ClientReviews;

public class UpdateClientReviewRequest
{
    public DateTime ReviewPeriodStart { get; set; }
    public DateTime ReviewPeriodEnd { get; set; }
    public DateTime? ReviewDate { get; set; }

    // Client Review Section
    public string? StepsTowardGoals { get; set; }
    public string? HowSuccessful { get; set; }
    public string? WhatPreventedYou { get; set; }
    public string? DevelopSolutions { get; set; }
    public string? OverallProgress { get; set; }
    /// <summary>
    /// Nullable and not range-checked here, so any int or none may arrive.
    /// </summary>
    public int? SatisfactionRating { get; set; }
    public string? ServiceFeedback { get; set; }
    public string? SupportQuality { get; set; }
    public string? AdditionalSupport { get; set; }
    public string? ClientComments { get; set; }
    /// <summary>
    /// Non-nullable, so an omitted value binds as false.
    /// </summary>
    public bool CompletedWithClient { get; set; }
    public DateTime? ClientSignedDate { get; set; }

    // Support Coordinator Section
    public int? CoordinatorId { get; set; }
    public string? CoordinatorComments { get; set; }
    public string? CoordinatorRecommendations { get; set; }
    public string? NextSteps { get; set; }
    public DateTime? NextReviewDate { get; set; }

    /// <summary>
    /// Goal IDs to associate with this review
    /// </summary>
    public List<int> AssociatedGoalIds { get; set; } = new();
}
