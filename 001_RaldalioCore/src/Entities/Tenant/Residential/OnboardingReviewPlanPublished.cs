/*
 * Holds the plan-published section of an onboarding record: publication status and date, six
 * confirmation flags and comments.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

public class OnboardingReviewPlanPublished
{
    public int OnboardingRecordId { get; set; }

    public virtual OnboardingRecord Record { get; set; } = null!;

    /// <summary>
    /// Starts NotPublished; its PublishedDate is separate from the PublishedDate on
    /// OnboardingRecord, and nothing here keeps the two equal.
    /// </summary>
    public OnboardingPlanPublishedStatus Status { get; set; } = OnboardingPlanPublishedStatus.NotPublished;
    public DateTime? PublishedDate { get; set; }
    public bool PlanApprovedAndPublished { get; set; }
    public bool StaffHaveAccess { get; set; }
    public bool AlertsTransferredCorrectly { get; set; }
    public bool StaffAdvisedPrimaryRecord { get; set; }
    public bool EntryRecordMarkedSuperseded { get; set; }
    public bool EntryRecordRetained { get; set; }
    public string? Comments { get; set; }
}
