namespace Raldalio.Core.Plan;

/// <summary>
/// The two numbers the cycle timer is steered by, chosen where the timer is
/// ticked rather than by its settings screen.
/// </summary>
public static class PlanCycleRules
{
    /// <summary>The interval a fresh install and Editor's reset both seed.</summary>
    public const int SeedCycleMonths = 12;

    /// <summary>The carry end a fresh install and Editor's reset both seed.</summary>
    public const int SeedCarryMonths = 3;

    /// <summary>
    /// The effective cycle interval, falling back to the seed when unset.
    /// </summary>
    /// <remarks>
    /// Reading 0, or any value the picker does not offer, as the seed is
    /// deliberate.
    /// </remarks>
    public static int Cycle(int? months)
        => months is { } m && AllCycleMonths.Contains(m) ? m : SeedCycleMonths;

    /// <summary>
    /// The effective carry-until window, falling back to the seed when unset.
    /// </summary>
    /// <remarks>
    /// 0 (never) is a real stored value for carry, so it stays 0 - the fallback
    /// applies only to unset.
    /// </remarks>
    public static int Carry(int? months)
        => months is { } m && AllCarryMonths.Contains(m) ? m : SeedCarryMonths;

    /// <summary>
    /// Whether the previous assessment still counts towards the next
    /// appointment, so the next one starts at the first appointment rather than
    /// at the assessment.
    /// </summary>
    /// <remarks>
    /// It counts when it was done no earlier than <paramref name="carryMonths"/>
    /// before the review; a carry of 0 never counts.
    /// </remarks>
    public static bool Carries(DateTime doneOn, DateTime reviewOn, int carryMonths)
        => carryMonths > 0 && doneOn.Date >= reviewOn.Date.AddMonths(-carryMonths);

    /// <summary>
    /// Only 1 takes the singular; 0 would read "0 months", which CarryLabel intercepts first.
    /// </summary>
    public static string MonthsLabel(int months) =>
        months == 1 ? "1 month" : $"{months} months";

    /// <summary>
    /// 0 is a stored choice meaning never, and Carry keeps it because 0 is on the carry list.
    /// Example: 3 gives "Within 3 months".
    /// </summary>
    public static string CarryLabel(int months) =>
        months == 0 ? "Never" : "Within " + MonthsLabel(months);

    /// <summary>Every value the picker offers for the interval.</summary>
    public static readonly IReadOnlyList<int> AllCycleMonths = [6, 12, 18, 24];

    /// <summary>Every value the picker offers for carry-until. 0 is "Never".</summary>
    public static readonly IReadOnlyList<int> AllCarryMonths = [0, 1, 2, 3, 4, 5, 6];
}
