/*
 * Holds the one-month review section of an onboarding record, linked by OnboardingRecordId with a
 * Record navigation back, along with a status, a review date, checklist flags and comments.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

public class OnboardingReviewOneMonth
{
    public int OnboardingRecordId { get; set; }

    public virtual OnboardingRecord Record { get; set; } = null!;

    /// <summary>
    /// Starts as NotDue; ReviewDate stays null until it is set.
    /// </summary>
    public OnboardingReviewStatus Status { get; set; } = OnboardingReviewStatus.NotDue;
    public DateTime? ReviewDate { get; set; }

    // 5 standard items
    public bool RoutinesAndSupportConfirmed { get; set; }
    public bool CommunityActivitiesContinuing { get; set; }
    public bool SafeguardsReviewed { get; set; }
    public bool StaffingCompatibilitySuitable { get; set; }
    public bool HealthFollowUpUnderstood { get; set; }

    // 2 additional items
    public bool NewPreferencesAdded { get; set; }
    public bool MyPlanInfoIdentified { get; set; }

    public string? Comments { get; set; }
}
