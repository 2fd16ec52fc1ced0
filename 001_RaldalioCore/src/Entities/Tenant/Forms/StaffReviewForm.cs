/*
 * Holds a staff performance review as a subtype of Form: the review type and period, six nullable
 * ratings, free-text notes on competencies, goals and training, the employee's own comments, the
 * manager's review, an overall rating and any follow-up.
 */
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Forms;

public class StaffReviewForm : Form
{
    public StaffReviewType ReviewType { get; set; }
    
    // Review period
    public DateTime ReviewPeriodStart { get; set; }
    public DateTime ReviewPeriodEnd { get; set; }
    public DateTime? ScheduledDate { get; set; }

    // Performance ratings (1-5 scale)
    public int? QualityOfWork { get; set; }
    /// <summary>
    /// Like QualityOfWork, each of these ratings is a nullable int with no range check in this
    /// class, so whatever fills them in must keep to the 1 to 5 scale. A null value means the area
    /// has not yet been rated.
    /// </summary>
    public int? Productivity { get; set; }
    public int? Communication { get; set; }
    public int? Teamwork { get; set; }
    public int? Professionalism { get; set; }
    public int? Reliability { get; set; }
    
    public string? TechnicalCompetencies { get; set; }
    
    public string? CoreCompetencies { get; set; }
    
    public string? LeadershipCompetencies { get; set; }
    
    public string? KeyAchievements { get; set; }
    
    public string? AreasOfStrength { get; set; }
    
    public string? AreasForImprovement { get; set; }
    
    public string? DevelopmentNeeds { get; set; }
    
    public string? GoalsAchievedSinceLastReview { get; set; }
    
    public string? GoalsForNextPeriod { get; set; }
    
    public string? TrainingCompleted { get; set; }
    
    public string? TrainingRecommended { get; set; }

    // Employee comments
    public string? EmployeeSelfAssessment { get; set; }
    
    public string? EmployeeComments { get; set; }

    // Manager review
    public int? ReviewedByManagerId { get; set; }
    public User? ReviewedByManager { get; set; }
    public DateTime? ReviewedAt { get; set; }
    
    public string? ManagerComments { get; set; }
    
    public string? ManagerRecommendations { get; set; }

    // Overall rating
    public int? OverallRating { get; set; } // 1-5 scale

    // Actions and follow-up
    public string? ActionItems { get; set; }
    
    public bool RequiresFollowUp { get; set; }
    /// <summary>
    /// FollowUpDate is nullable on its own, separately from RequiresFollowUp, so this class does
    /// not tie a date to the flag.
    /// </summary>
    public DateTime? FollowUpDate { get; set; }
}
