namespace Raldalio.Core.Funding;

/// <summary>
/// What a funder pays for a service: field limits, the rate row in force on a day, and the
/// residential unit codes built from region, support class and band.
/// </summary>
public static class FunderRateRules
{
    public const int ReasonMax = 300, UnitCodeMax = 20, IdentifierMax = 50, RegionIdentifierMax = 20, RegionNameMax = 60;

    public const int ResidentialFunderId = 1;

    public const int ResidentialServiceTypeId = 8;

    /// <summary>ID for intellectual, PD for physical, otherwise blank.</summary>
    public static string ClassWord(FunderSupportClass? c) => c switch { FunderSupportClass.Intellectual => "ID", FunderSupportClass.Physical => "PD", _ => "" };

    /// <summary>The unit's words — only a day has any.</summary>
    public static string UnitWord(FunderRateUnit u) => u switch { FunderRateUnit.Day => "a day", _ => "" };

    /// <summary>Started on or before the day, and not ended before it; no end means still running.</summary>
    public static bool Covers(DateTime from, DateTime? to, DateTime day) => from.Date <= day.Date && (to == null || to.Value.Date >= day.Date);

    /// <summary>
    /// The one in force on a day, or null: not withdrawn, covering the day, and the latest start
    /// wins.
    /// </summary>
    public static T? InForce<T>(IEnumerable<T> rows, Func<T, DateTime> from, Func<T, DateTime?> to, Func<T, int> withdrawnKey, DateTime day) where T : class
        => rows.Where(r => withdrawnKey(r) == 0 && Covers(from(r), to(r), day)).OrderByDescending(from).FirstOrDefault();

    /// <summary>Positive, no more than <see cref="MaxRate"/>, and at most two decimal places.</summary>
    public static bool ValidRate(decimal rate) => rate > 0m && rate <= MaxRate && Math.Round(rate, 2) == rate;

    public const decimal MaxRate = 100000m;

    /// <summary>
    /// <c>YP-GH</c>, then the first letter of the region's name uppercased (N when it is blank),
    /// then P for physical or I for intellectual disability, then the band.
    /// </summary>
    public static string ResidentialUnitCode(string regionName, FunderSupportClass support, byte band)
        => "YP-GH" + (regionName.Length > 0 ? char.ToUpperInvariant(regionName[0]) : 'N') + (support == FunderSupportClass.Physical ? "P" : "I") + band;

    /// <summary>
    /// Withdrawn is checked first; then Future for a row that starts after today, Superseded when
    /// the next row has already started, otherwise In force.
    /// </summary>
    public static string VersionState(DateTime from, bool withdrawn, DateTime? nextFrom, DateTime today)
    {
        if (withdrawn) return "Withdrawn";
        // Future is checked before Superseded, so a row that has not started is never called
        // Superseded. A next row starting today already supersedes this one.
        return from.Date > today.Date ? "Future" : nextFrom is { } n && n.Date <= today.Date ? "Superseded" : "In force";
    }
}
