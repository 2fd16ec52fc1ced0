namespace Raldalio.Client.Appointments;

using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

// The layout of the week calendar: where each pattern's interval sits down a day's column and
// what it says, read from the same rows the settings list shows so the two can never disagree
// about what is on the diary.
//
// It returns typed bars rather than markup: the colours are the page's to say, and this is tested
// without rendering anything.
public static class AvailabilityWeekGrid
{
    /// <summary>
    /// The column runs from 6am to midnight; a bar is never drawn under 3% of it, so a short one
    /// still shows.
    /// </summary>
    public const double FromHour = 6, ToHour = 24, MinHeightPercent = 3;

    // Bars shorter than this many hours carry no label of their own
    public const double LabelFromHours = 1.5;

    // The gutter's labels at each six-hourly mark, as a percentage of the column's height, which
    // is what every bar's own position is measured against. 0% and 100% are 6am and midnight
    public static IReadOnlyList<(string Text, double Percent)> Gutter { get; } =
    [
        ("6am", Percent(TimeSpan.FromHours(6))), ("12pm", Percent(TimeSpan.FromHours(12))),
        ("6pm", Percent(TimeSpan.FromHours(18))), ("12am", Percent(TimeSpan.FromHours(24))),
    ];

    /// <summary>
    /// Times outside the column are pinned to its edges: 3am sits at 0%, and noon at (12 - 6) / 18
    /// × 100 ≈ 33.3%.
    /// </summary>
    public static double Percent(TimeSpan t) => (Math.Clamp(t.TotalHours, FromHour, ToHour) - FromHour)
        / (ToHour - FromHour) * 100.0;

    // The bars a day's column shows: each weekly pattern that falls on the day, placed by its
    // times, coloured by its zone and titled with its name and its hours.
    public static IReadOnlyList<Bar> On(DayOfWeek day, IEnumerable<ApptWeeklyBlockDto> weekly,
        Func<ApptWeeklyBlockDto, AbsenceZone> zoneOf) => [.. weekly
        .Where(b => AvailabilityTime.Has(b.WeekDays, day))
        .Select(b =>
        {
            var zone = zoneOf(b);
            // The height is measured from the clamped top, so a bar starting before 6am keeps its
            // drawn end where it should be.
            var top = Percent(b.StartTime);
            // The bar's text comes from Label, while the tip holds the full name with its line, or
            // its span of hours where there is no line.
            return new Bar(b.SeriesId, AvailabilityWords.ZoneKey(zone), top,
                Math.Max(MinHeightPercent, Percent(b.EndTime) - top),
                Label(zone, b.Label, b.StartTime, b.EndTime),
                b.Label + " · " + (string.IsNullOrEmpty(b.Line) ? BlockRules.Span(b.StartTime, b.EndTime) : b.Line),
                AvailabilityWords.WeeksApart(b));
        })];

    // The kept-apart legend: the gaps that differ from one another, said once for every pattern
    // that has one rather than on each bar carrying it.
    //
    // The legend names the gaps rather than counting the patterns.
    public static string? ApartLegend(IEnumerable<ApptWeeklyBlockDto> weekly)
    {
        // Patterns that keep no week days are left out, so they add no gap to the legend.
        var gaps = weekly.Where(b => BlockRules.WeekDays(b.WeekDays) != 0)
            .Select(AvailabilityWords.WeeksApart).Where(n => n > 1).Distinct().Order().Select(n =>
                n.ToString(CultureInfo.InvariantCulture)).ToArray();
        // Gaps come sorted and each said once: one gives "Every 2 weeks", several give "Every 2, 3
        // or 4 weeks".
        return gaps.Length switch
        {
            0 => null,
            1 => "Every " + gaps[0] + " weeks",
            _ => $"Every {string.Join(", ", gaps[..^1])} or {gaps[^1]} weeks",
        };
    }

    // The bar's own words: 'Rsvd' for a reserved block, 'Unav.' where its name would say
    // 'Unavailable', and otherwise the block's name. A block too small to tell what it is
    // carries nothing at all: its own title says what it is.
    public static string Label(AbsenceZone zone, string label, TimeSpan start, TimeSpan end) =>
        (end - start).TotalHours < LabelFromHours
            ? ""
            : zone == AbsenceZone.Avoid
                ? "Rsvd"
                : string.Equals(label, "Unavailable", StringComparison.OrdinalIgnoreCase)
                    ? "Unav."
                    : label;

    // What the page draws for one interval: where it sits (percentages of the column, so it works
    // at any size), which colour (a class the page owns) and what it says.
    //
    // WeeksApart is the distance the interval's days sit from one another in a pattern that keeps
    // to a pace.
    public sealed record Bar(int SeriesId, string ZoneKey, double TopPercent, double HeightPercent,
        string Label, string Tip, int WeeksApart = 0);
}
