/*
 * Records a periodic client review as a subtype of Form, in the order the review runs: the period
 * covered, the client's goal progress and service feedback, the coordinator's comments and next
 * steps, and then a manager's review. Free-text answers are limited to 2000 or 4000 characters
 * through MaxLength attributes.
 */
using Raldalio.Core.Entities.Tenant.Users;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Core.Entities.Tenant.Forms;

public class ClientReviewForm : Form
{
    /// <summary>
    /// The goal ids are held in a single string of at most 4000 characters, and the class has no
    /// separate collection for them.
    /// </summary>
    [MaxLength(4000)]
    public string? AssociatedGoalIds { get; set; }

    // Review period
    public DateTime ReviewPeriodStart { get; set; }
    public DateTime ReviewPeriodEnd { get; set; }
    public DateTime? ReviewDate { get; set; }

    // Goal progress
    [MaxLength(4000)]
    public string? StepsTowardGoals { get; set; }
    
    [MaxLength(2000)]
    public string? HowSuccessful { get; set; }
    
    [MaxLength(2000)]
    public string? WhatPreventedYou { get; set; }
    
    [MaxLength(2000)]
    public string? DevelopSolutions { get; set; }
    
    [MaxLength(4000)]
    public string? OverallProgress { get; set; }

    // Service feedback
    public int? SatisfactionRating { get; set; } // 1, 2, or 3

    [MaxLength(4000)]
    public string? ServiceFeedback { get; set; }
    
    [MaxLength(2000)]
    public string? SupportQuality { get; set; }
    
    [MaxLength(2000)]
    public string? AdditionalSupport { get; set; }
    
    [MaxLength(4000)]
    public string? ClientComments { get; set; }
    
    public bool CompletedWithClient { get; set; }
    public DateTime? ClientSignedDate { get; set; }

    // Coordinator review
    public int? CoordinatorId { get; set; }
    
    [MaxLength(4000)]
    public string? CoordinatorComments { get; set; }
    
    [MaxLength(4000)]
    public string? CoordinatorRecommendations { get; set; }
    
    [MaxLength(4000)]
    public string? NextSteps { get; set; }
    
    public DateTime? NextReviewDate { get; set; }

    // Manager review
    public int? ReviewedByManagerId { get; set; }
    public DateTime? ReviewedAt { get; set; }
    
    [MaxLength(4000)]
    public string? ManagerNotes { get; set; }
    
    public bool RequiresFollowUp { get; set; }

    // Navigation properties
    public virtual User? Coordinator { get; set; }
    /// <summary>
    /// ReviewedByManager goes with ReviewedByManagerId, and Coordinator goes with CoordinatorId.
    /// Both are nullable, so a review can exist before either person is set.
    /// </summary>
    public virtual User? ReviewedByManager { get; set; }
}
