namespace Raldalio.Client.Profile;

/// <summary>The supersede measure values its users name.</summary>
public enum SupersedeMeasure
{
    None,
    WeeklyHours,
    AnnualAllocation,
    AnnualAmount = AnnualAllocation,
    BankHours = AnnualAllocation,
    Hours = WeeklyHours,
    Allocation = AnnualAllocation,
}
