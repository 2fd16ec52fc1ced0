/*
 * One user's attempt at an assessment. It starts InProgress, gets its score, points and pass
 * result later, and may carry an expiry date that the computed checks use.
 */
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Assessments;

public class AssessmentResponse
{
    public int Id { get; set; }
    public int AssessmentId { get; set; }
    public virtual Assessment Assessment { get; set; } = null!;
    public int UserId { get; set; }
    public virtual User User { get; set; } = null!;
    public DateTime StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public int? Score { get; set; }
    public int? PointsEarned { get; set; }
    public int? TotalPoints { get; set; }
    public bool? Passed { get; set; }
    public AssessmentStatus Status { get; set; } = AssessmentStatus.InProgress;
    public int AttemptNumber { get; set; }
    public DateTime? ExpiryDate { get; set; }

    // Computed properties
    public bool IsExpired => ExpiryDate.HasValue && ExpiryDate.Value.Date < DateTime.UtcNow.Date;
    /// <summary>
    /// True when the expiry date falls on or before today plus warningDays and has not already
    /// passed, comparing UTC dates only. For example, with today 1 March and 30 days, an expiry of
    /// 20 March gives true and an expiry of 28 February gives false.
    /// </summary>
    public bool IsNearingExpiry(int warningDays = 30)
    {
        if (!ExpiryDate.HasValue) return false;
        var warningDate = DateTime.UtcNow.AddDays(warningDays);
        return ExpiryDate.Value.Date <= warningDate.Date && !IsExpired;
    }

    // Navigation properties
    public virtual ICollection<QuestionResponse> QuestionResponses { get; set; } = new List<QuestionResponse>();
}
