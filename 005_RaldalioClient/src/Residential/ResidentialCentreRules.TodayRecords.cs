namespace Raldalio.Client.Residential;

public static partial class ResidentialCentreRules
{
    /// <summary>one row of the site list: a site, or a single house, with its occupancy and staffing.</summary>
    public sealed record SiteListRow(string Key, int? SiteId, int? HouseId, string Name, string Code,
        string Suburb, string Houses, int HouseCount, int Current, int MovingIn, int Capacity, int AwayNow,
        int Staff, string Managers);

    /// <summary>one entry on today's timeline.</summary>
    public abstract record TodayEntry;

    /// <summary>an empty stretch of the timeline; <c>Grow</c> is how much room it takes.</summary>
    public sealed record TodayGap(int Grow, string Label) : TodayEntry;

    /// <summary>the "now" marker.</summary>
    public sealed record TodayNow(string Time) : TodayEntry;

    /// <summary>a care round on the timeline.</summary>
    public sealed record TodayRound(string Time, string Title, string Sub, string State, string Tag, string Tip)
        : TodayEntry;

    /// <summary>a plain timeline item; <c>Shift</c> marks a shift change.</summary>
    public sealed record TodayItem(string Time, string Title, string Sub, bool Past, bool Shift = false)
        : TodayEntry;

    public sealed partial record Event(int? Minute, bool Fixed, TodayEntry Entry);
}
