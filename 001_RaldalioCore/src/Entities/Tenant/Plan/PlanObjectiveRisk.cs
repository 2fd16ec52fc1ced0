/*
 * Links one risk to one plan objective, recording when it was linked and optionally by whom.
 */
namespace Raldalio.Core.Entities.Tenant.Plan;

public class PlanObjectiveRisk
{
    public int Id { get; set; }
    public int ObjectiveId { get; set; }
    public int RiskId { get; set; }
    public DateTime DateLinked { get; set; }
    public int? LinkedById { get; set; }
}
