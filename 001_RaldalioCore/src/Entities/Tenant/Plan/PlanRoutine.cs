using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Plan;

/// <summary>A routine on a client's plan: what is done, when and how often, and how, with its safeguards.</summary>
public class PlanRoutine
{
    public int Id { get; set; }
    public int? ObjectiveId { get; set; }
    public string? TaskName { get; set; }
    public MyPlanRoutinePriority Priority { get; set; }
    public MyPlanDaysOfWeek Days { get; set; }
    public MyPlanPreferredTime PreferredTime { get; set; }
    public int? FrequencyTimesPerPeriod { get; set; }
    public MyPlanFrequencyPeriod? FrequencyPeriod { get; set; }
    public string? Instructions { get; set; }
    public string? Safeguards { get; set; }
}
