namespace Raldalio.Core.Roster;

/// <summary>
/// The travel pay settings.
/// </summary>
/// <remarks>
/// The settings are ordinary organisation-setting rows, each shown on the
/// screen.
///
/// The travel pay code is a number: the ID of a pay code row. The screen
/// only checks what it can see with no database.
/// </remarks>
public static class TravelPayRules
{
    /// <summary>
    /// Every setting the travel pay section writes, in the order the
    /// screen shows them.
    /// </summary>
    public static readonly IReadOnlyList<string> SettingKeys =
    [
        "PayTravelTime", "TravelPayCodeId", "TravelCapMinutes", "TravelRoundUpMinutes",
    ];

    /// <summary>
    /// The smallest and largest each may be.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, (int Min, int Max)> SettingRanges =
        new Dictionary<string, (int, int)>(StringComparer.Ordinal)
        {
            // Pay travel time is held as 0 or 1, matching ValueOf turning the flag into a number.
            ["PayTravelTime"] = (0, 1),
            ["TravelPayCodeId"] = (0, int.MaxValue),
            ["TravelCapMinutes"] = (5, 120),
            ["TravelRoundUpMinutes"] = (1, 15),
        };

    /// <summary>
    /// What the screen calls a setting.
    /// </summary>
    public static string Label(string key) => key switch
    {
        "PayTravelTime" => "Pay travel time",
        "TravelPayCodeId" => "Travel pay code",
        "TravelCapMinutes" => "Travel paid up to this many minutes a shift",
        "TravelRoundUpMinutes" => "Drive time is rounded up to this many minutes",
        _ => key,
    };

    /// <summary>
    /// The value from the objects already holding the settings, for the
    /// save to decide what changed.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">When the key is not
    /// one of ours, which is a wiring mistake not a user input.</exception>
    public static int ValueOf(RosterSettings s, string key) => key switch
    {
        "PayTravelTime" => s.PayTravelTime ? 1 : 0,
        "TravelPayCodeId" => s.TravelPayCodeId,
        "TravelCapMinutes" => s.TravelCapMinutes,
        "TravelRoundUpMinutes" => s.TravelRoundUpMinutes,
        _ => throw new ArgumentOutOfRangeException(nameof(key), key, "Not a travel setting"),
    };

    /// <summary>
    /// What is wrong with one value, or `null` if nothing: kept with the
    /// rule so the screen and the save agree.
    /// </summary>
    public static string? RangeProblem(string key, int value)
    {
        // Reported as a problem instead of thrown, unlike ValueOf, so an unknown key from the
        // screen comes back as words.
        if (!SettingRanges.TryGetValue(key, out var range)) return key + " is not a travel setting.";

        return value < range.Min || value > range.Max
            ? $"{Label(key)}: choose {range.Min} to {range.Max}."
            : null;
    }

    /// <summary>
    /// What to say before turning travel pay on without saying what it is
    /// paid under.
    /// </summary>
    public static string? OnWithoutCode(bool on, int payCodeId)
        => on && payCodeId <= 0
            ? "Choose the pay code travel is paid under before turning travel pay on."
            : null;

    /// <summary>
    /// Minutes up to a quarter hour, as hours. A quarter hour is exact in
    /// binary, so sums of these carry no rounding error.
    /// </summary>
    public static double QuarterHoursUp(int minutes)
        => minutes <= 0 ? 0 : Math.Ceiling(minutes / 15.0) * 0.25;
}
