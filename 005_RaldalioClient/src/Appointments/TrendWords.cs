using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// How Variance review reads, in words: a measure, a staff member's standing, the way a view
/// turned and what is in it. Pure: no UI.
/// </summary>
/// <remarks>
/// Rates and turn: <see cref="TrendRules"/> in Core, because they turn a count into a finding.
/// What is left here is only the words and the measures as this read takes them.
/// </remarks>
public static class TrendWords
{
    /// <summary>
    /// The viewer's own length joins the presets only within 1 to 26 weeks, and a duplicate of a
    /// preset shows once.
    /// </summary>
    public static IReadOnlyList<int> Periods(int ownWeeks) =>
        new[] { 4, 8, 13, 26 }.Append(ownWeeks).Where(w => w >= 1 && w <= 26).Distinct().Order().ToList();

    public static string Period(int weeks) => weeks switch { 1 => "1 week", 26 => "6 months", _ => weeks + " weeks" };

    /// <summary>
    /// The year is left out only when both ends fall in the current year; a range crossing a year
    /// boundary always shows years.
    /// </summary>
    public static string Dates(DateTime from, DateTime to, DateTime today) =>
        from.Year == to.Year && to.Year == today.Year
            ? from.ToString("d MMM", Nz) + " – " + to.ToString("d MMM", Nz)
            : from.ToString("d MMM yyyy", Nz) + " – " + to.ToString("d MMM yyyy", Nz);

    public static string Caption(DateTime from, DateTime to, DateTime today)
    {
        // Both ends count as days, so 1 to 28 March is 28 days and reads as 4 weeks.
        var days = (to - from).Days + 1;
        var length = days % 7 == 0 ? Period(days / 7) : days + " days";
        // The comparison window is the same length. 182 days is 26 weeks, which reads as 6 months,
        // matching Period; other whole weeks give a bare count.
        var before = days % 7 == 0 ? (days == 182 ? "6 months" : (days / 7).ToString(Nz)) : days.ToString(Nz);
        // On today the window is "the last" anything; once it has moved on it says where it begins
        return to.Date == today.Date ? $"Last {length}, against the {before} before" : $"{length}, against the {before} before";
    }

    /// <summary>
    /// A zero count shows a dash, not 0 · 0%.
    /// </summary>
    public static string Cell(int count, int of) => count == 0 ? "–" : $"{count} · {TrendRules.Percent(count, of)}%";

    public static string Standing(TrendRules.Standing s) => s switch { TrendRules.Standing.Concerning => "Needs a look", TrendRules.Standing.Thin => "Too few shifts", _ => "Fine" };

    public static string Tone(TrendRules.Standing s) => s switch { TrendRules.Standing.Concerning => "warn", TrendRules.Standing.Thin => "muted", _ => "good" };

    public static string Direction(TrendRules.Direction d) => d switch { TrendRules.Direction.Worse => "worse", TrendRules.Direction.Better => "better", _ => "steady" };

    /// <summary>
    /// Low ratings are out of rated shifts, not all shifts; every other measure is out of shifts,
    /// with FarAway as the default arm.
    /// </summary>
    public static (int Count, int Of) Of(ApptTrendStaffDto s, TrendRules.Measure m) => m switch
    {
        TrendRules.Measure.LateIn => (s.LateIn, s.Shifts),
        TrendRules.Measure.LeftEarly => (s.LeavingEarly, s.Shifts),
        TrendRules.Measure.OverEnded => (s.LeavingLate, s.Shifts),
        TrendRules.Measure.MissedTaps => (s.MissedTaps, s.Shifts),
        TrendRules.Measure.Rating => (s.LowRated, s.Rated),
        _ => (s.FarAway, s.Shifts),
    };

    /// <summary>What a week adds up to on one measure, for a hover box and a person's numbers.</summary>
    public static int Of(ApptTrendWeekDto w, TrendRules.Measure m) => m switch
    {
        TrendRules.Measure.LateIn => w.LateIn,
        TrendRules.Measure.LeftEarly => w.LeavingEarly,
        TrendRules.Measure.OverEnded => w.LeavingLate,
        TrendRules.Measure.MissedTaps => w.MissedTaps,
        TrendRules.Measure.FarAway => w.FarAway,
        _ => 0, // a week has no rating here
    };

    /// <summary>One staff member's reading in a sentence, for the row's title and the accessible name.</summary>
    public static string Line(ApptTrendStaffDto s)
    {
        // A Thin standing wins over any measure, so no direction is claimed on too few shifts.
        if (s.Standing == TrendRules.Standing.Thin)
        {
            return Shifts(s.Shifts) + " in the period · too few to judge";
        }
        if (s.Main is not { } m) { return "Nothing flagged on " + Shifts(s.Shifts); }
        var (n, of) = Of(s, m);
        // Ratings get their own wording because their base is ratings, not shifts.
        var figure = m == TrendRules.Measure.Rating ? $"{n} low client {(n == 1 ? "rating" : "ratings")} of {of}" : $"{TrendRules.Words(m)} on {n} of {Shifts(of)}";
        return figure + " · " + Direction(s.Direction);
    }

    public static string Shifts(int n) => n == 1 ? "1 shift" : n.ToString("N0", Nz) + " shifts";

    /// <summary>
    /// A no-show reads first; an empty wording for the rating falls back to a bare "Rated".
    /// </summary>
    public static string Rating(ApptTrendSaidDto s) => s.NoShow ? "They did not come" : VisitFeedbackRules.Words(s.Rating) is { Length: > 0 } w ? w : "Rated";

    public static bool Low(ApptTrendSaidDto s) => s.NoShow || VisitFeedbackRules.Low(s.Rating);

    /// <summary>What the copy offers, in prose rather than tiles.</summary>
    public static string Summary(ApptTrendStaffDto s, ApptTrendsDto read, ApptTrendPersonDto? person)
    {
        var lines = new List<string> { $"{s.Name}: shift times, {read.From.ToString("d MMMM yyyy", Nz)} to {read.To.ToString("d MMMM yyyy", Nz)} ({Shifts(s.Shifts)})." };
        // FarAway is appended to the shown measures so the copy can include it; it is skipped
        // again when the read does not count far taps.
        foreach (var m in TrendRules.Shown.Append(TrendRules.Measure.FarAway))
        {
            if (m == TrendRules.Measure.Rating && !read.ClientSaid) { continue; }
            if (m == TrendRules.Measure.FarAway && !read.CountFar) { continue; }
            var (n, of) = Of(s, m);
            if (m == TrendRules.Measure.Rating)
            {
                // With no ratings in the period, the ratings line is left out rather than printed
                // as 0 of 0.
                if (of > 0) { lines.Add($"Client ratings: {n} low of {of}."); }
            }
            else
            {
                lines.Add(n == 0 ? TrendRules.Words(m) + ": none." : $"{TrendRules.Words(m)}: {n} of {Shifts(of)} ({TrendRules.Percent(n, of)}%).");
            }
        }
        if (s.Main is { } main) { lines.Add($"Against the period before: {Direction(s.Direction)} on {TrendRules.Words(main).ToLowerInvariant()}."); }
        // The first client with any flagged shift is named, so the order of Clients decides who is
        // named.
        if (person?.Clients.FirstOrDefault(c => c.Flagged > 0) is { } most) { lines.Add($"Most often with {most.Name}: {most.Flagged} of {Shifts(most.Shifts)} flagged."); }
        lines.Add("Counted as Variance review flags them; a shift with no time penalty is not counted late.");
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Dates and counts are formatted in en-NZ regardless of the machine's culture, so copied text
    /// reads the same everywhere.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Nz = System.Globalization.CultureInfo.GetCultureInfo("en-NZ");
}
