namespace Raldalio.Core.Roster;

/// <summary>
/// What the roster has always meant by a date, in one place. The boundary DATES
/// HAVE TO MATCH the database's entities.time_range (1 Jan 2000 to 31 Dec 2099):
/// a date outside it cannot be saved, so checking here gives the same error, told
/// the same way, wherever a date is picked.
/// </summary>
public static class RosterDates
{
    /// <summary>
    /// The same two dates, for the page to show before it asks.
    /// </summary>
    public const string RangeWords =
        "Dates run from 1 Jan 2000 to 31 Dec 2099.";

    /// <summary>
    /// These two dates must stay in step with RangeWords and the database range.
    /// </summary>
    public static readonly DateTime First = new(2000, 01, 01);
    public static readonly DateTime Last = new(2099, 12, 31);

    /// <remarks>31 Dec 2099 is the largest date that fits.</remarks>
    public static bool Supported(DateTime value) => value >= First && value < Last.AddDays(1);

    /// <summary>
    /// Dates on or after the open-end marker are treated as having no end, whatever time of day
    /// they carry.
    /// </summary>
    public static bool IsOpenEnd(DateTime value) => value.Date >= BlockRules.OpenEnd;
}
