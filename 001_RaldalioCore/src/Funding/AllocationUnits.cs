namespace Raldalio.Core.Funding;

/// <summary>
/// Converts an allocation between units and dollars, at ten dollars a unit.
/// </summary>
public static class AllocationUnits
{
    /// <summary>
    /// Dollars in one unit.
    /// </summary>
    public const decimal DollarsPerUnit = 10m;

    /// <summary>Units as dollars.</summary>
    public static decimal ToDollars(decimal units)
    {
        // For example, 25 units gives $250.
        return units * DollarsPerUnit;
    }

    /// <summary>Dollars as units.</summary>
    public static decimal FromDollars(decimal dollars)
    {
        // The result is not rounded, so $15 gives 1.5 units.
        return dollars / DollarsPerUnit;
    }
}
