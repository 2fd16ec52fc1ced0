namespace Raldalio.Core.Entities.Tenant.Plan;

/// <summary>Whose plans are reviewed.</summary>
public enum PlanReviewMode
{
    Nobody,
    ChosenPositions,
}
