namespace Raldalio.Client.Appointments;

using System.Globalization;
using System.Text.RegularExpressions;
using Raldalio.Core.Roster;

// What the add box's two time fields say, as values: 7:20, 7.20, 7:20 pm, 19:20, noon, midnight,
// and what is put back in the fields afterwards.
public static partial class AvailabilityTime
{
    // The days in the order the week is shown
    public static readonly IReadOnlyList<DayOfWeek> MondayFirst =
        [DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday,
            DayOfWeek.Saturday, DayOfWeek.Sunday];

    // The time a field says, or nothing where it says nothing usable.
    //
    // midnight is accepted on either side and is midnight at the start of the day; at the end of
    // one it means the start of the next, which is how a weekly pattern runs through the small
    // hours of a night shift.
    public static TimeSpan? Parse(string? text, bool end = false)
    {
        // Spaces are dropped and case folded first, so "7:20 PM" and "7:20pm" match alike.
        var s = (text ?? "").Trim().ToLowerInvariant().Replace(" ", "", StringComparison.Ordinal);
        if (s is "noon" or "midday") { return TimeSpan.FromHours(12); }
        if (s is "midnight") { return end ? TimeSpan.FromDays(1) : TimeSpan.Zero; }
        var match = Typed().Match(s);
        if (!match.Success) { return null; }
        var h = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
        var m = match.Groups[2].Success ? int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
        // The pattern allows two minute digits up to 99, so anything past 59 is turned away here.
        if (m > 59) { return null; }
        if (match.Groups[3].Success)
        {
            if (h is < 1 or > 12) { return null; }
            // On the 12-hour clock 12 wraps to 0, so 12am is midnight and 12pm is noon; 7pm
            // becomes 19.
            h = (h % 12) + (match.Groups[3].Value[0] == 'p' ? 12 : 0);
        }
        else switch (h)
        {
            // "24" or "24:00" only means the end of the day, in the end field.
            case 24 when m == 0 && end: return TimeSpan.FromDays(1);
            case 24 when m == 0: return null;
            case > 23: return null;
        }
        var t = new TimeSpan(h, m, 0);
        // An end of 0:00 is read as the next midnight, so a pattern ending then never runs
        // backwards from its start.
        return end && t == TimeSpan.Zero ? (TimeSpan?)TimeSpan.FromDays(1) : t;
    }

    public static string Format(TimeSpan t) => BlockRules.Clock(t);
    public static string Short(DayOfWeek day) => day.ToString()[..3];

    // What a days field holds, as bits.
    public static bool Has(byte mask, DayOfWeek day) => (mask & SeriesRules.Bit(day)) != 0;
    /// <summary>
    /// Toggling twice returns the field it started from.
    /// </summary>
    public static byte Toggle(byte mask, DayOfWeek day) => (byte)(mask ^ SeriesRules.Bit(day));

    // A days field holding just the one day
    public static byte Only(DayOfWeek day) => SeriesRules.Bit(day);

    /// <summary>
    /// One or two digits for the hour, an optional ':' or '.' with two minute digits, and an
    /// optional a, p, am or pm.
    /// </summary>
    [GeneratedRegex(@"^(\d{1,2})(?:[:.](\d{2}))?(am|pm|a|p)?$", RegexOptions.CultureInvariant)]
    private static partial Regex Typed();
}
