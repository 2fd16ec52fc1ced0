namespace Raldalio.Core.Roster;

/// <summary>
/// Extension methods, so a decision that may or may not be null reads the same either way.
/// </summary>
public static class HolidayDecisions
{
    // A decision is worked or not worked in exactly one place.
    public static bool IsWorked(this HolidayDecision? decision) =>
        decision is HolidayDecision.Worked or HolidayDecision.WorkedNotWorkingDay;

    /// <summary>
    /// This delegates to the nullable form so the rule lives in one place.
    /// </summary>
    public static bool IsWorked(this HolidayDecision decision) => new HolidayDecision?(decision).IsWorked();
}
