/*
 * Gives the whole of one client review in three sections, filled by the client, the support
 * coordinator and the manager, plus the goals it is linked to and audit fields. Most section
 * fields are nullable, so a review that is only partly filled in still loads. People in the
 * sections are named by int ids with a name string beside each. The audit fields hold Guids
 * instead.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.ClientReviews;

public class ClientReviewDetailDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;

    /// <summary>
    /// FormStateDisplay carries the readable text for this value, so the two are set together.
    /// </summary>
    public FormState FormState { get; set; }
    public string FormStateDisplay { get; set; } = string.Empty;

    /// <summary>
    /// The period the review covers; ReviewDate is separate and may be null when the review has not
    /// yet taken place.
    /// </summary>
    public DateTime ReviewPeriodStart { get; set; }
    public DateTime ReviewPeriodEnd { get; set; }
    public DateTime? ReviewDate { get; set; }

    // Client Review Section
    public string? StepsTowardGoals { get; set; }
    public string? HowSuccessful { get; set; }
    public string? WhatPreventedYou { get; set; }
    public string? DevelopSolutions { get; set; }
    public string? OverallProgress { get; set; }
    public int? SatisfactionRating { get; set; }
    public string? ServiceFeedback { get; set; }
    public string? SupportQuality { get; set; }
    public string? AdditionalSupport { get; set; }
    public string? ClientComments { get; set; }
    /// <summary>
    /// A plain bool, so it reads false until set, unlike the nullable ClientSignedDate beside it.
    /// </summary>
    public bool CompletedWithClient { get; set; }
    public DateTime? ClientSignedDate { get; set; }

    // Support Coordinator Section
    public int? CoordinatorId { get; set; }
    public string? CoordinatorName { get; set; }
    public string? CoordinatorComments { get; set; }
    public string? CoordinatorRecommendations { get; set; }
    public string? NextSteps { get; set; }
    public DateTime? NextReviewDate { get; set; }

    // Manager Review Section
    public int? ReviewedByManagerId { get; set; }
    public string? ReviewedByManagerName { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ManagerNotes { get; set; }
    public bool RequiresFollowUp { get; set; }

    // Goal Associations
    public List<int> AssociatedGoalIds { get; set; } = new();

    // Audit Fields
    public Guid CreatedBy { get; set; }
    public DateTime DateCreated { get; set; }
    public Guid? ModifiedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public DateTime? DateClosed { get; set; }
}
