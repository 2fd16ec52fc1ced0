/*
 * One risk card on an onboarding record, describing the risk, its triggers, safeguards, required
 * staff response, escalation, source and review date.
 */
namespace Raldalio.Core.Entities.Tenant.Residential;

public class OnboardingRiskCard
{
    public int    Id                 { get; set; }
    public int    OnboardingRecordId { get; set; }
    public string? RiskOrVulnerability { get; set; }
    public string? TriggersEarlySigns  { get; set; }
    public string? PreventionSafeguards { get; set; }
    public string? RequiredStaffResponse { get; set; }
    public string? Escalation          { get; set; }
    public string? Source              { get; set; }
    public DateTime? ReviewDate        { get; set; }
    /// <summary>
    /// Defaults to false, so a card is not flagged for the plan until someone sets it.
    /// </summary>
    public bool   UseInMyPlan          { get; set; }

    public virtual OnboardingRecord Record { get; set; } = null!;
}
