using System.Globalization;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Houses;

/// <summary>
/// The rules about how many staff a house needs and what night means there — kept apart from <see cref="HouseRules"/>,
/// which is about placing <i>residents</i>.
/// </summary>
public static class HouseStaffingRules
{
    /// <summary>
    /// Bounds on staff numbers, notes and the weekly hour budget.
    /// </summary>
    public const int MinOnSiteDefault = 1;
    public const int MinOnSiteMax = 20;
    public const int OwnStaffMax = 4;
    public const int NoteMax = 500;

    public const int WeeklyBudgetMax = 9999;

    /// <summary>
    /// Whether a clock time falls in the night window. A window that runs past midnight — 22:00 to 06:00 — is the usual
    /// shape; one that does not is accepted the same way.
    /// </summary>
    public static bool AtNight(TimeSpan t, TimeSpan from, TimeSpan to) =>
        from <= to ? t >= from && t < to : t >= from || t < to;

    /// <summary>What the requirement of a house says, in words a user can be asked to confirm.</summary>
    public static string Words(int dayAwake, int nightAwake, int nightAsleep, TimeSpan from, TimeSpan to) =>
        $"{(dayAwake == 0 ? "nobody" : dayAwake + " awake")} by day, {Night(nightAwake, nightAsleep, " and ")} " +
        $"at night ({BlockRules.Clock(from)} to {BlockRules.Clock(to)})";

    /// <summary>The same, short.</summary>
    public static string Short(int dayAwake, int nightAwake, int nightAsleep) =>
        $"{(dayAwake == 0 ? "Nobody" : dayAwake.ToString(CultureInfo.InvariantCulture))} by day · " +
        $"{Night(nightAwake, nightAsleep, ", ")} at night";

    /// <summary>
    /// If both counts are zero the result is "nobody". The join is placed only when both counts are
    /// non-zero, e.g. (1, 2, " and ") gives "1 awake and 2 asleep".
    /// </summary>
    private static string Night(int awake, int asleep, string join) =>
        awake == 0 ? asleep == 0 ? "nobody" : $"{asleep} asleep"
            : asleep == 0 ? $"{awake} awake"
            : $"{awake} awake{join}{asleep} asleep";

    /// <summary>The default night window, 22:00 to 06:00.</summary>
    public static readonly TimeSpan NightFromDefault = TimeSpan.FromHours(22);

    /// <summary>
    /// The window end is exclusive in AtNight, so 06:00 itself counts as day.
    /// </summary>
    public static readonly TimeSpan NightToDefault = TimeSpan.FromHours(6);
}
