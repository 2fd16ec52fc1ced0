namespace Raldalio.Core.Entities.Tenant.Plan;

public class PlanDomainRating
{
}
