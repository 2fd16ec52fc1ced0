namespace Raldalio.Core.Offline;

/// <summary>
/// The storm watch's own rules (0123): how far ahead a watch may be set, and
/// whether a watch still stands.
/// </summary>
public static class StormWatchRules
{
    /// <summary>
    /// How far ahead of now a watch's end may be set (0123): three days.
    /// </summary>
    public static readonly TimeSpan MostAhead = TimeSpan.FromHours(72);

    /// <summary>Whether a watch's end lies further ahead than <see cref="MostAhead"/>.</summary>
    public static bool TooFarAhead(DateTime untilUtc, DateTime nowUtc)
        => untilUtc - nowUtc > MostAhead;

    /// <summary>
    /// The end of a watch that has not yet passed, or none at all. A past watch
    /// counts as none, whatever is in the column.
    /// </summary>
    public static DateTime? Kept(DateTime? untilUtc, DateTime nowUtc)
        => untilUtc is { } u && u > nowUtc ? u : null;

    /// <summary>
    /// Whether a watch is running now (0125), which means it is set and its end
    /// lies after now.
    /// </summary>
    public static bool RefreshNow(DateTime? stormWatchUntilUtc, DateTime nowUtc)
        => stormWatchUntilUtc is { } until && nowUtc < until;
}
