using System.Globalization;
using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Property;

namespace Raldalio.Client.Property;

/// <summary>How the Cars page's view choice is read and kept, and how its calendar is laid out.</summary>
public static class PropertyCarViews
{
    /// <summary>The key the page's choice is kept under: view, range and office together.</summary>
    public const string Reading = "property.cars";
    /// <summary>
    /// Written in place of an office id when no office is chosen, and read back as no office rather
    /// than parsed as a number.
    /// </summary>
    private const string AllOffices = "all";

    // The schedule is the movie listing: a screen held hour by hour from <see cref="FirstHour"/>
    // to <see cref="LastHour"/>, <see cref="HourPx"/> to the hour.
    /// <summary>The first hour on screen.</summary>
    public const double FirstHour = 6;
    /// <summary>The last hour on screen.</summary>
    public const double LastHour = 22;
    /// <summary>Pixels per hour.</summary>
    public const int HourPx = 40;
    /// <summary>The narrowest a block is drawn, so a short booking still reads as a block.</summary>
    private const double MinBlockPct = 3.125;
    /// <summary>Lines to a month block.</summary>
    public const int MonthLines = 3;

    /// <summary>The width at which a week block shows a first name; below it, initials.</summary>
    public const double WeekNamePct = 40;
    /// <summary>The ranges a view offers, in order. The Cars view has no month.</summary>
    public static IReadOnlyList<PropertyCarRange> Ranges(PropertyCarView view)
        => view != PropertyCarView.Cars ? [PropertyCarRange.Day, PropertyCarRange.Week, PropertyCarRange.Month]
        : [PropertyCarRange.Day, PropertyCarRange.Week];

    /// <summary>The range's button text, and its fact's label.</summary>
    public static string RangeLabel(PropertyCarRange range) => range switch
    {
        PropertyCarRange.Week => "Week",
        PropertyCarRange.Month => "Month",
        _ => "Day"
    };

    /// <summary>
    /// A choice whose range its view does not offer falls back to the week.
    /// </summary>
    public static PropertyCarChoice Fit(PropertyCarChoice choice)
        => Ranges(choice.View).Contains(choice.Range) ? choice
        : choice with { Range = PropertyCarRange.Week };

    /// <summary>The bare page: the cars view, one day, the caller's own office.</summary>
    public static PropertyCarChoice Default(int? ownOffice = null) =>
        new(PropertyCarView.Cars, PropertyCarRange.Day, ownOffice);

    /// <summary>
    /// A kept choice read back. An unreadable one is the bare page.
    /// <para>
    /// An office the viewer can no longer see falls back to their own; <em>all offices</em> stays
    /// all offices.
    /// </para>
    /// </summary>
    public static PropertyCarChoice Read(string kept, int? ownOffice,
        IEnumerable<int> offices)
    {
        // Every unreadable kept string returns this same bare page, so a corrupt or foreign value
        // never surfaces as an error.
        var d = Default(ownOffice);
        // Needs exactly three dot-separated parts; a null, an extra dot or a missing part gives
        // the bare page.
        if (kept?.Split('.') is not [var view, var range, var office]) return d;
        PropertyCarView? wanted = view switch
        {
            "c" => PropertyCarView.Cars,
            "k" => PropertyCarView.Calendar,
            "s" => PropertyCarView.Sheet,
            _ => null
        };
        PropertyCarRange? asked = range switch
        {
            "d" => PropertyCarRange.Day,
            "w" => PropertyCarRange.Week,
            "m" => PropertyCarRange.Month,
            _ => null
        };
        // Both letters must be known. One bad letter discards the whole kept value, including an
        // office that would have parsed.
        if (wanted is not { } v2 || asked is not { } r2) return d;
        // NumberStyles.None rejects signs, spaces and separators, so only plain digits such as
        // "12" become an office id.
        int? bits = office == AllOffices ? null
            : int.TryParse(office, NumberStyles.None, CultureInfo.InvariantCulture, out var id)
              && offices.Contains(id) ? id
            : ownOffice;   // not theirs to see: the bare page's answer, neither silence nor all
        // Fit still applies here, because a kept "c.m.…" names a month the Cars view does not
        // offer and becomes the week.
        return Fit(new PropertyCarChoice(v2, r2, bits));
    }

    /// <summary>What <see cref="Reading"/> keeps for the page as it stands:
    /// <c>view.range.office</c>, with <c>all</c> for all offices.</summary>
    public static string Write(PropertyCarChoice c) =>
        $"{c.View switch { PropertyCarView.Calendar => "k", PropertyCarView.Sheet => "s", _ => "c" }}.{
            c.Range switch { PropertyCarRange.Week => "w", PropertyCarRange.Month => "m", _ => "d" }}.{
            c.OfficeId?.ToString(CultureInfo.InvariantCulture) ?? AllOffices}";

    /// <summary>The half-open span the view asks for: one day, the seven days from the day, or
    /// the displayed month.</summary>
    public static (DateTime From, DateTime To) Span(DateTime day, PropertyCarRange range) => range switch
    {
        PropertyCarRange.Week => (day.Date, day.Date.AddDays(7)),
        PropertyCarRange.Month => (FirstOfMonth(day), FirstOfMonth(day).AddMonths(1)),
        _ => (day.Date, day.Date.AddDays(1))
    };

    /// <summary>What an arrow does: one day, seven days, or a month's first.</summary>
    public static DateTime Move(DateTime day, PropertyCarRange range, int by) => range switch
    {
        PropertyCarRange.Week => day.Date.AddDays(7 * by),
        PropertyCarRange.Month => FirstOfMonth(day).AddMonths(by),
        _ => day.Date.AddDays(by)
    };

    /// <summary>The heading between the arrows.</summary>
    public static string Label(DateTime day, PropertyCarRange range) => range switch
    {
        PropertyCarRange.Week =>
            $"{PropertyRules.Day(day)} – {PropertyRules.Day(day.AddDays(6))}",
        PropertyCarRange.Month => day.ToString("MMMM yyyy", Words),
        _ => day.ToString("dddd d MMMM", Words)
    };

    /// <summary>Each day of the span.</summary>
    public static IReadOnlyList<DateTime> Days(DateTime day, PropertyCarRange range)
    {
        // The span is half-open, so its length in days is the number of columns: 1, 7, or 28 to 31
        // for a month.
        var (from, to) = Span(day, range);
        return Enumerable.Range(0, (to - from).Days).Select(i => from.AddDays(i)).ToList();
    }

    /// <summary>The month and then some, Monday to Sunday, so each row stays a week.</summary>
    public static IReadOnlyList<DateTime> MonthGrid(DateTime day)
    {
        var first = FirstOfMonth(day);
        // This shifts DayOfWeek so Monday is 0 and Sunday is 6. If the first is a Wednesday (3),
        // (3+6)%7 = 2, so the grid starts two days earlier on the Monday.
        var start = first.AddDays(-(((int)first.DayOfWeek + 6) % 7));
        var last = first.AddMonths(1).AddDays(-1);
        // Runs forward to the Sunday on or after the month's last day. A last day that is already
        // Sunday adds 6 - 6 = 0.
        var end = last.AddDays(6 - ((int)last.DayOfWeek + 6) % 7);
        // The + 1 keeps the end day, because end is inclusive here, unlike in Span.
        return Enumerable.Range(0, (end - start).Days + 1).Select(i => start.AddDays(i)).ToList();
    }

    /// <summary>The office filter: a car shows when no office is chosen, or it is in the chosen one.</summary>
    public static bool Shows(PropertyItemRowDto car, int? officeId) => !officeId.HasValue || car.OfficeId == officeId;

    /// <summary>One day's bookings, ordered by start and then end.</summary>
    public static IEnumerable<PropertyBookingDto> OnDay(IEnumerable<PropertyBookingDto> bookings, DateTime day)
        => bookings.Where(b => PropertyBookingRules.OnDay(b, day))
            .OrderBy(b => b.Start).ThenBy(b => b.End);

    /// <summary>Every booking the span overlaps, cancelled ones left out, ordered by start and then
    /// end. Unlike <see cref="OnDay"/>, which belongs to one column: a booking shown once.</summary>
    public static List<PropertyBookingDto> InSpan(IEnumerable<PropertyBookingDto> bookings, DateTime from, DateTime to)
        => bookings.Where(b => b.State != PropertyBookingState.Cancelled && PropertyRules.Overlaps(b.Start, b.End, from, to))
            .OrderBy(b => b.Start).ThenBy(b => b.End)
            .ToList();

    /// <summary>The calendar's fixed pixel width: 16 hours at 40px.</summary>
    public static int CalendarPx => (int)(LastHour - FirstHour) * HourPx;

    /// <summary>
    /// One day's bookings as the movie listing: a block at <c>left</c>/<c>width</c> as percentages
    /// of the day's hours, and the lane it was given. Ordered as <see cref="OnDay"/>; times clamp
    /// into the day's own hours.
    /// </summary>
    public static List<PropertyCalendarBlock> Calendar(IEnumerable<PropertyBookingDto> bookings, DateTime day)
    {
        // Bars are placed against the on-screen hours, not midnight. Time before 6am or after 10pm
        // is cut off the bar.
        var dayStart = day.Date.AddHours(FirstHour);
        var dayEnd = day.Date.AddHours(LastHour);
        // This is 960 minutes. A booking from 8:00 to 10:00 gives left = 120/960*100 = 12.5 and
        // width 12.5.
        var span = (dayEnd - dayStart).TotalMinutes;
        var bars = OnDay(bookings, day)
            .Select(b => (b, s: b.Start < dayStart ? dayStart : b.Start, e: b.End > dayEnd ? dayEnd : b.End))
            .Where(x => x.e > x.s)      // nothing left of it inside the day's hours: no bar
            .ToList();
        var result = new List<PropertyCalendarBlock>();
        // First-fit lanes within a run of overlapping bookings; every block of a run shares the
        // run's lane count.
        var run = new List<(PropertyBookingDto b, DateTime s, DateTime e, int lane)>();
        // Each entry is the end time of the last bar placed in that lane. A lane is reused once
        // its end is at or before a new start.
        var lanesEnd = new List<DateTime>();
        // This resets together with the run. Bars arrive sorted by start, so a start at or past
        // runEnd begins a new cluster.
        var runEnd = DateTime.MinValue;
        foreach (var x in bars)
        {
            // A bar that starts exactly as the run ends does not overlap it, so the run is flushed
            // before lanes are chosen.
            if (run.Count > 0 && x.s >= runEnd) Emit();
            // First fit takes the lowest free lane, so sorting by start keeps the result the same
            // for the same input.
            var lane = lanesEnd.FindIndex(end => end <= x.s);
            if (lane < 0) { lane = lanesEnd.Count; lanesEnd.Add(x.e); }
            else lanesEnd[lane] = x.e;
            run.Add((x.b, x.s, x.e, lane));
            // The first bar sets runEnd outright, because a stale runEnd left over from the
            // previous run must not carry over.
            runEnd = run.Count == 1 ? x.e : x.e > runEnd ? x.e : runEnd;
        }
        if (run.Count > 0) Emit();
        return result;

        void Emit()
        {
            // Every block in the run is drawn at the same height split, even one that never
            // overlapped the widest moment.
            var lanes = Math.Max(1, lanesEnd.Count);
            foreach (var (b, s, e, lane) in run)
            {
                var left = (s - dayStart).TotalMinutes / span * 100;
                // The width floor is 3.125% of 960 minutes, which is 30 minutes, so a 10-minute
                // booking still shows as a clickable block.
                var width = Math.Max((e - s).TotalMinutes / span * 100, MinBlockPct);
                // The width is trimmed so a floored block near 10pm cannot spill past the right
                // edge. Both values are rounded to 3 places for stable markup.
                result.Add(new PropertyCalendarBlock(b,
                    Math.Round(left, 3), Math.Round(Math.Min(width, 100 - left), 3), lane, lanes));
            }
            // Lanes are cleared along with the run, so the next cluster's lane numbering starts
            // again at 0.
            run.Clear();
            lanesEnd.Clear();
        }
    }

    /// <summary>What a click on the board's clock means: the position under the cursor rounded
    /// down to the half hour, kept within the hours on screen.</summary>
    public static DateTime TimeAt(DateTime day, double offsetPx)
    {
        var start = FirstHour + Math.Floor(offsetPx / WeekNamePct * 2) / 2;
        return day.Date.AddHours(Math.Clamp(start, FirstHour, LastHour - 0.5));
    }

    /// <summary>The hour marks: 6am at the top, noon as 12.</summary>
    public static IReadOnlyList<(double Pct, string Text)> HourMarks()
    {
        var marks = new List<(double, string)>();
        for (var h = (int)FirstHour; h < LastHour; h++)
            marks.Add(((h - FirstHour) * WeekNamePct, $"{(h % 12 == 0 ? 12 : h % 12)}{(h < 12 ? "am" : "pm")}"));
        return marks;
    }

    /// <summary>A month block's line: the start time, or "All day" for a booking begun on an
    /// earlier day; the car's plate or ident; the booker's first name.</summary>
    public static string MonthLine(PropertyBookingDto b, string? plate, DateTime day)
        => $"{(b.Start.Date < day.Date ? "All day" : ShortTime(b.Start))} {plate ?? b.CarIdent} {FirstName(b.BookedBy)}".Trim();

    /// <summary>6am, 11:30am, 9pm.</summary>
    public static string ShortTime(DateTime t) =>
        $"{(t.Hour % 12 == 0 ? 12 : t.Hour % 12)}{(t.Minute == 0 ? "" : ":" + t.Minute.ToString("00", CultureInfo.InvariantCulture))}{(t.Hour < 12 ? "am" : "pm")}";

    /// <summary>The booker's first name.</summary>
    public static string FirstName(string name) => name.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries) is [var f, ..] ? f : name;

    /// <summary>The booker's initials, first letters of first and last name: <c>Jane Doe</c>
    /// is <c>JD</c>. A single word gives its first letter.</summary>
    public static string Initials(string name) => name.Split(' ', StringSplitOptions.RemoveEmptyEntries) switch
    {
        [var one] => one[..1].ToUpperInvariant(),
        [var f, .., var l] => (f[..1] + l[..1]).ToUpperInvariant(),
        _ => ""
    };

    /// <summary>The hour bar's words: initials until the block is at least
    /// <see cref="WeekNamePct"/> wide, then the first name.</summary>
    public static string WeekBarWords(string bookedBy, double widthPct)
        => widthPct >= WeekNamePct ? FirstName(bookedBy) : Initials(bookedBy);

    /// <summary>A booking block's accessible name: the plate, the booker, when, its state word,
    /// and its purpose if any.</summary>
    public static string Spoken(PropertyBookingDto b, string? plate)
        => $"{plate ?? b.CarIdent}, {b.BookedBy}, {PropertyBookingRules.When(b)}, {PropertyBookingRules.StateWord(b)}"
            + (b.Purpose.Length > 0 ? ", " + b.Purpose : "");

    private static DateTime FirstOfMonth(DateTime d) => new(d.Year, d.Month, 1);

    /// <summary>The view tabs: text and hint for each.</summary>
    public static readonly IReadOnlyList<(PropertyCarView View, string Text, string Hint)> Views =
    [
        (PropertyCarView.Cars, "Cars", "A row for each car, its bookings along the hours"),
        (PropertyCarView.Calendar, "Calendar", "Days across and hours down, each booking a block"),
        (PropertyCarView.Sheet, "Timesheet", "The bookings as a list, to search, filter and export")
    ];

    // The words Label uses for days and months.
    private static readonly CultureInfo Words = CultureInfo.GetCultureInfo("en-NZ");
}
