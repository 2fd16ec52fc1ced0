namespace Raldalio.Core.Entities.Tenant.Plan;

/// <summary>A life domain a plan is rated and worked in, such as Physical Health.</summary>
public class PlanLifeDomain
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
