/*
 * Holds the one-week review section of an onboarding record: a status, an optional review date,
 * six yes/no checks and free-text comments.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

public class OnboardingReviewOneWeek
{
    public int OnboardingRecordId { get; set; }

    public virtual OnboardingRecord Record { get; set; } = null!;

    /// <summary>
    /// New rows start NotDue, and every check flag starts false.
    /// </summary>
    public OnboardingReviewStatus Status { get; set; } = OnboardingReviewStatus.NotDue;
    public DateTime? ReviewDate { get; set; }
    public bool PersonSafeAndSettling { get; set; }
    public bool MedicationHealthInPlace { get; set; }
    public bool CriticalAlertsAccurate { get; set; }
    public bool ImmediateRoutinesConfirmed { get; set; }
    public bool MissingInfoHasOwner { get; set; }
    public bool FeedbackSought { get; set; }
    public string? Comments { get; set; }
}
