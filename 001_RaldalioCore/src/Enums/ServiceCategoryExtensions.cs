namespace Raldalio.Core.Enums;

/// <summary>
/// Funding rules derived from the service category.
/// </summary>
public static class ServiceCategoryExtensions
{
    /// <summary>
    /// How a category is funded and claimed. Residential is a daily rate; SIL, SIL Setup and RPS are hours; the
    /// rest draw down an allocation pot.
    /// </summary>
    public static ServiceFundingShape FundingShape(this ServiceCategory category) => category switch
    {
        ServiceCategory.Residential => ServiceFundingShape.Residential,
        ServiceCategory.SIL => ServiceFundingShape.Hours,
        ServiceCategory.SILSetup => ServiceFundingShape.Hours,
        ServiceCategory.RPS => ServiceFundingShape.Hours,
        _ => ServiceFundingShape.Allocation,
    };

    /// <summary>True for the categories funded out of an allocation pot.</summary>
    public static bool HasAllocationPot(this ServiceCategory category) => category.FundingShape() == ServiceFundingShape.Allocation;
}
