using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Plan;

/// <summary>A risk on a client's plan, how likely and how severe, and what staff watch for and do.</summary>
public class PlanRisk
{
    public int Id { get; set; }
    public string? Summary { get; set; }
    public MyPlanRiskProbability Probability { get; set; }
    public MyPlanRiskSeverity Severity { get; set; }
    public string? Description { get; set; }
    public string? Triggers { get; set; }
    public string? EarlyWarningSigns { get; set; }
    public string? Symptoms { get; set; }
    public string? Safeguards { get; set; }
    public string? SupportGuidance { get; set; }
    public string? EmergencyProcedures { get; set; }
}
