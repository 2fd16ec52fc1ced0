namespace Raldalio.Core.Roster;

/// <summary>
/// How much annual leave is kept back, in weeks, and whether it is all kept back in the anniversary fortnight.
/// </summary>
public sealed record AnnualLeaveHold(double KeepBackWeeks, bool AnniversaryHold)
{
    /// <summary>The hold used when a tenant has not changed the settings.</summary>
    public static readonly AnnualLeaveHold Default = new(2, true);
}
