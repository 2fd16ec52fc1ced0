namespace Raldalio.Core.Entities.Tenant.Plan;

/// <summary>A client's current rating in one life domain, with what supports them there and the target.</summary>
public class PlanDomainRating
{
    public int Id { get; set; }
    public int LifeDomainId { get; set; }
    public int Rating { get; set; }
    public string? SupportDescription { get; set; }
    public string? Notes { get; set; }
    public string? TargetDescription { get; set; }
    public virtual PlanLifeDomain? LifeDomain { get; set; }
}
