namespace Raldalio.Core.Roster;

/// <summary>
/// How the annual leave settings are named and checked, kept in Core so the tenant settings editor and
/// the API agree about them.
/// </summary>
public static class AnnualLeaveSettingRules
{
    /// <summary>The annual leave settings, in order of how they are presented.</summary>
    public static readonly IReadOnlyList<string> SettingKeys =
    [
        nameof(RosterSettings.AnnualLeaveKeepBackHalfWeeks),
        nameof(RosterSettings.AnnualLeaveAnniversaryHold),
    ];

    /// <summary>The highest and lowest values the editor accepts, per setting.</summary>
    public static readonly IReadOnlyDictionary<string, (int Minimum, int Maximum)> SettingRanges =
        new Dictionary<string, (int, int)>(StringComparer.Ordinal)
        {
            // The range is in half weeks, so 0 to 8 means 0 to 4 weeks. The anniversary hold is a
            // yes/no flag carried as 0 or 1.
            [nameof(RosterSettings.AnnualLeaveKeepBackHalfWeeks)] = (0, 8),
            [nameof(RosterSettings.AnnualLeaveAnniversaryHold)] = (0, 1),
        };

    /// <summary>The name shown for a setting, or the key itself for one this build does not recognise.</summary>
    public static string Label(string key) => key switch
    {
        nameof(RosterSettings.AnnualLeaveKeepBackHalfWeeks) => "Keep back from leave still building up",
        nameof(RosterSettings.AnnualLeaveAnniversaryHold) => "Keep it all back in the anniversary fortnight",
        _ => key,
    };

    /// <summary>The current value of a setting, reported as a whole number.</summary>
    public static int ValueOf(RosterSettings s, string key) => key switch
    {
        nameof(RosterSettings.AnnualLeaveKeepBackHalfWeeks) => s.AnnualLeaveKeepBackHalfWeeks,
        nameof(RosterSettings.AnnualLeaveAnniversaryHold) => s.AnnualLeaveAnniversaryHold ? 1 : 0,
        _ => throw new ArgumentOutOfRangeException(nameof(key), key, "Not an annual leave setting"),
    };

    /// <summary>The reason a value is not a permitted one, or <c>null</c> when it is.</summary>
    public static string? RangeProblem(string key, int value)
    {
        // Keys missing from SettingRanges are refused before any range is read, so a new setting
        // must be added to both SettingKeys and SettingRanges.
        if (!SettingRanges.TryGetValue(key, out var range))
            return key + " is not an annual leave setting.";
        // Both bounds are inclusive, so 0 and 8 are accepted for the keep-back.
        if (value >= range.Minimum && value <= range.Maximum) return null;
        // Every key other than the keep-back falls into the Yes/No wording, which fits only while
        // the rest are flags.
        return key switch
        {
            nameof(RosterSettings.AnnualLeaveKeepBackHalfWeeks) => "Keep back 0 to 4 weeks, in half weeks.",
            _ => Label(key) + ": choose Yes or No.",
        };
    }

    /// <summary>The keep-back, in weeks (stored in half-week steps).</summary>
    public static double KeepBackWeeks(RosterSettings s) => Math.Clamp(s.AnnualLeaveKeepBackHalfWeeks, 0, 8) / 2.0;

    /// <summary>The <see cref="AnnualLeaveHold"/> a tenant's current settings imply.</summary>
    public static AnnualLeaveHold HoldOf(RosterSettings s)
        => new(KeepBackWeeks(s), s.AnnualLeaveAnniversaryHold);

    /// <summary>Weeks as the words the statement uses.</summary>
    public static string WeeksWords(double weeks) => weeks.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)
        + (weeks == 1 ? " week" : " weeks");

    /// <summary>
    /// The example line driven by the current settings, as the figures it names.
    /// </summary>
    public static (double Entitled, double Carried, double Held) Example(double entitled, double accrued, double keepBackWeeks)
    {
        // Only accrued leave above the keep-back carries over, and never below zero. For example,
        // entitled 4, accrued 3 and keep-back 2 give carried 1, entitled 5 and held 2; with
        // accrued 1.5, carried is 0 and held is 1.5, since Min caps the hold at what has accrued.
        var carried = Math.Max(0, accrued - keepBackWeeks);
        return (
            Math.Round(entitled + carried, 2),
            Math.Round(carried, 2),
            Math.Round(Math.Min(accrued, keepBackWeeks), 2));
    }
}
