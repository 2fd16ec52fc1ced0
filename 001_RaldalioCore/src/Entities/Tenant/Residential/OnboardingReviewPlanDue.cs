/*
 * Holds the plan-due review section of an onboarding record, tracking a status, a due date, seven
 * readiness checks and comments.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

public class OnboardingReviewPlanDue
{
    public int OnboardingRecordId { get; set; }

    public virtual OnboardingRecord Record { get; set; } = null!;

    /// <summary>
    /// Uses its own status enum, starting at NotStarted rather than the NotDue used by the one-week
    /// and one-month reviews.
    /// </summary>
    public OnboardingPlanDueStatus Status { get; set; } = OnboardingPlanDueStatus.NotStarted;
    public DateTime? DueDate { get; set; }
    public bool PersonInvolvedInPlan { get; set; }
    public bool FamilyContributed { get; set; }
    public bool RoutinesPreferencesGoalsTransferred { get; set; }
    public bool HealthSafeguardsCurrent { get; set; }
    public bool TransitionObservationsConsidered { get; set; }
    public bool OutstandingActionsResolved { get; set; }
    public bool DraftReadyForReview { get; set; }
    public string? Comments { get; set; }
}
