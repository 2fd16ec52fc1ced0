using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The shell's one window arithmetic: what a surface reads for what it is
/// laying out, and every shape of the shell's picking of its own days.
/// </summary>
public static class ShellWindow
{
    /// <summary>
    /// The most days any one read may span.
    /// </summary>
    public const int MaxDays = 43;

    /// <summary>
    /// What a refusal to pick words as: the window never widens to hide
    /// a year one side over, and says what the limit is instead.
    /// </summary>
    public const string RefusedWords = "Dates run from 1 Jan 2000 to 31 Dec 2099.";

    /// <summary>
    /// What is laid out: the named range from the anchor, and where a grid
    /// has been scrolled by width, the days the scroll reaches.
    /// </summary>
    public static IReadOnlyList<DateTime> Shown(RosterView.Range range, DateTime anchor, double scrollPx, bool byWidth = true) =>
        RosterWidth.Days(range, anchor, byWidth ? scrollPx : 0);

    /// <summary>
    /// The seven days of the week the anchor falls in.
    /// </summary>
    public static IReadOnlyList<DateTime> Week(DateTime anchor)
    {
        // The week begins wherever RosterView.WeekStart puts it, so the seven days always hold the
        // anchor.
        var from = RosterView.WeekStart(anchor);
        return Enumerable.Range(0, 7).Select(i => from.AddDays(i)).ToList();
    }

    /// <summary>
    /// What is read for a range: the range's window, the days laid out and
    /// the anchor's week together, no longer than <see cref="MaxDays"/> from
    /// its first day, and clipped to the supported calendar.
    /// </summary>
    public static (DateTime From, DateTime To) Read(RosterView.Range range, DateTime anchor, double scrollPx, bool byWidth = true)
    {
        // The read covers three spans at once: the range's own window, the days laid out after
        // scrolling, and the anchor's week. That way a scrolled grid never shows a day with no
        // data.
        var (from, to) = RosterView.Window(range, anchor);
        var shown = Shown(range, anchor, scrollPx, byWidth);
        var week = Week(anchor);
        // Taking the earliest start and the latest end keeps all three spans covered, even when
        // scrolling moves the shown days outside the range's window.
        var readFrom = new[] { from, shown[0], week[0] }.Min();
        var readTo = new[] { to, shown[^1], week[^1] }.Max();
        // The cap counts from the read's first day, so at most 43 days are read. For example, a 1
        // Mar start caps at 12 Apr. Days shown past the cap go unread, and Holds then reports
        // false.
        var cap = readFrom.AddDays(MaxDays - 1);
        // Clipping comes after capping, so a start below the supported calendar is raised, and the
        // read can end up shorter than 43 days.
        return Clip(readFrom, readTo > cap ? cap : readTo);
    }

    /// <summary>
    /// A pair of days cut to the supported calendar, never crossing.
    /// </summary>
    public static (DateTime From, DateTime To) Clip(DateTime from, DateTime to)
    {
        var lo = RosterDates.First;
        var hi = RosterDates.Last;
        // Each end is clamped on both sides, so a from date past the last supported day becomes
        // that last day and not something outside the range.
        var a = from.Date < lo ? lo : from.Date > hi ? hi : from.Date;
        var b = to.Date > hi ? hi : to.Date < lo ? lo : to.Date;
        // If both ends were clamped into a reversed pair, the end is pulled up to the start, so
        // the result is always at least one day.
        return (a, b < a ? a : b);
    }

    /// <summary>
    /// The window a pay period's registers are read over: its own days,
    /// cut to the supported calendar.
    /// </summary>
    public static (DateTime From, DateTime To)? RunRead(ApptPayRunDto? run) =>
        run is null ? null : Clip(run.Start, run.End);

    /// <summary>
    /// Whether the days a surface lays out all fall inside the read.
    /// </summary>
    public static bool Holds(DateTime readFrom, DateTime readTo, IReadOnlyList<DateTime> shown)
    {
        // An empty layout is treated as not held, so the caller reads again instead of assuming it
        // already has the data.
        if (shown.Count == 0) return false;
        // The shown days are clipped the same way the read was, so days outside the supported
        // calendar do not alone make the read look short.
        var (lo, hi) = Clip(shown[0], shown[^1]);
        return lo >= readFrom.Date && hi <= readTo.Date;
    }

    /// <summary>
    /// The days a drive-quote request's pool car figures are held against:
    /// the first laid-out day, and up to seven of them.
    /// </summary>
    public static (DateTime Start, int Days) CarDays(IReadOnlyList<DateTime> shown)
    {
        // With no days there is nothing to anchor on, so the result is the smallest date and a
        // single day.
        if (shown.Count == 0) return (DateTime.MinValue, 1);
        var (lo, hi) = Clip(shown[0], shown[^1]);
        // The day count is inclusive and kept between 1 and 7. For example, shown days 1 Mar to 14
        // Mar give 7 days from 1 Mar.
        return (lo, Math.Clamp((hi - lo).Days + 1, 1, 7));
    }

    private static readonly CultureInfo En = NzCulture.Nz;

    /// <summary>
    /// The first day any surface reads, held as ISO text.
    /// </summary>
    public static readonly string FirstIso = RosterDates.First.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// The last.
    /// </summary>
    public static readonly string LastIso = RosterDates.Last.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Caption text for a day.
    /// </summary>
    public static string DayLabel(DateTime day) => day.ToString("dddd d MMMM", En);

    /// <summary>
    /// The days on either side of the one being reviewed, named as the book
    /// reads them.
    /// </summary>
    public static (string Yesterday, string Tomorrow) DaySideLabels(DateTime day)
        => (day.AddDays(-1).ToString("ddd d MMM", En), day.AddDays(1).ToString("ddd d MMM", En));

    /// <summary>
    /// Words for a book's day: today says so, any other day says nothing
    /// about itself.
    /// </summary>
    public static string? DayCaption(DateTime day, DateTime today) =>
        day.Date == today.Date ? "Today" : null;

    /// <summary>
    /// A day's hop's heading: a weekday name, marked where it is today.
    /// </summary>
    public static string GoToDay(DateTime day, DateTime today) =>
        day.ToString("ddd", En) + (day.Date == today.Date ? " · today" : "");

    /// <summary>
    /// A custom span with its edges in order, whichever was picked first.
    /// </summary>
    public static (DateTime From, DateTime To) CustomSpan(DateTime a, DateTime b)
        => a.Date <= b.Date ? (a.Date, b.Date) : (b.Date, a.Date);

    /// <summary>
    /// Why the picked span is refused, by the timesheet's span rule; null
    /// where it is not.
    /// </summary>
    public static string? CustomRefusal(DateTime a, DateTime b)
        => TimesheetSpanRules.Refusal(a, b);

    /// <summary>
    /// What the window is set to with the button pressed, and whether the
    /// edges had to be put in order.
    /// </summary>
    public static (DateTime From, DateTime To, bool Reordered) CustomCommit(DateTime from, DateTime to)
    {
        var (a, b) = CustomSpan(from, to);
        // Reordered is true when either edge moved. Because only dates are compared, a time of day
        // on the input does not mark the span as reordered.
        return (a, b, a != from.Date || b != to.Date);
    }

    /// <summary>
    /// One number's words for a noun, so a span spoken of is never "1 days".
    /// </summary>
    public static string DaysWord(DateTime from, DateTime to)
    {
        // The count is inclusive, so a span from a day to the same day is one day.
        var n = (to.Date - from.Date).Days + 1;
        return n + (n == 1 ? " day" : " days");
    }

    /// <summary>
    /// A day picked as ISO text, where it parses and falls in the supported
    /// calendar.
    /// </summary>
    public static DateTime? PickedDay(string? iso) =>
        DateTime.TryParseExact(iso, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
        && RosterDates.Supported(d) ? d : null;

    /// <summary>
    /// Whether both ends of a span fall in the supported calendar.
    /// </summary>
    public static bool Takes(DateTime from, DateTime to)
        => RosterDates.Supported(from) && RosterDates.Supported(to);

    /// <summary>
    /// The two calendar steps either side of a custom span, named as the
    /// steps themselves fetch them ("7 Aug – 13 Aug"), so a range spoken of
    /// is never a bare "–".
    /// </summary>
    public static (string Before, string After) CustomSideLabels(DateTime from, DateTime to)
    {
        // Both ends are written with the Nz culture's month names, in day-month order.
        string Of(DateTime a, DateTime b) =>
            a.ToString("d MMM", En) + " – " + b.ToString("d MMM", En);
        // Each side step is the same length as the span. For example, 14 Aug to 20 Aug is 7 days,
        // giving 7 Aug – 13 Aug before and 21 Aug – 27 Aug after.
        var days = (to.Date - from.Date).Days + 1;
        // Add clamps at the edges of DateTime, so a span near the ends of the calendar still gets
        // a label and does not throw.
        return (Of(Add(from, -days), Add(from, -1)), Of(Add(to, 1), Add(to, days)));
    }

    /// <summary>
    /// Adds days, clipped to the ends of the DateTime range.
    /// </summary>
    private static DateTime Add(DateTime d, int days) =>
        days < 0 && (d - DateTime.MinValue).TotalDays < -days ? DateTime.MinValue.Date
        : days > 0 && (DateTime.MaxValue - d).TotalDays < days + 1 ? DateTime.MaxValue.Date
        : d.AddDays(days);
}
