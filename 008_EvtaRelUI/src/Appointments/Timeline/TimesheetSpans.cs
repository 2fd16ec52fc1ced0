using Raldalio.Application.DTOs.AppointmentCentre;

using Raldalio.Client.Appointments;

using Raldalio.Core.Roster;

using System.Linq;

namespace EvtaRel.UI.Appointments.Timeline;



/// <summary>The named spans a timesheet reads across and the words every screen agrees on for them.</summary>
public static class TimesheetSpans
{
    /// <summary>Most days a timesheet reads at once (≈5 years).</summary>
    public const int MaxDays = 365 * 5 + 2;

    /// <summary>What the header says while a span is loading.</summary>
    public const string LoadingWords = " · Loading…";

    /// <summary>The first and last day of the span of `unit` that holds the anchor.</summary>
    public static (DateTime From, DateTime To) Span(TimesheetUnit unit, DateTime anchor, ApptPayRunDto? run, DateTime? customFrom = null, DateTime? customTo = null)
    {
        var day = anchor.Date;
        switch (unit)
        {
            case TimesheetUnit.Day:
                return (day, day);

            case TimesheetUnit.Week:
                {
                    var from = RosterView.WeekStart(day);
                    return (from, from.AddDays(6));
                }

            case TimesheetUnit.PayRun:
                if (Holds(run, day))
                {
                    // The run is known to be non-null here because Holds has just checked it.
                    return (run!.Start.Date, run.End.Date);
                }

                // Off the known run: the fortnight holding the day.
                return Fortnight(day);

            case TimesheetUnit.FourWeeks:
                return FourWeekBlock(day);

            case TimesheetUnit.Month:
                {
                    var from = new DateTime(day.Year, day.Month, 1);
                    // The 1st of the next month minus one day gives the last day whether the month
                    // has 28, 29, 30 or 31 days.
                    return (from, from.AddMonths(1).AddDays(-1));
                }

            case TimesheetUnit.ThirtyDays:
                // This covers thirty days counting both ends, with the anchor day as the last one:
                // 29 days back plus the anchor.
                return (day.AddDays(-29), day);

            default:
                {
                    // Explicit custom ends win, then the run's ends, then the anchor day alone.
                    // Ends given in reverse are swapped, so From is never after To.
                    var from = customFrom ?? run?.Start ?? day;
                    var to = customTo ?? run?.End ?? day;
                    if (to.Date < from.Date)
                    {
                        (from, to) = (to, from);
                    }

                    return (from.Date, to.Date);
                }
        }
    }

    /// <summary>Moves the anchor one span of `unit` in the direction of `dir`.</summary>
    public static DateTime Step(TimesheetUnit unit, DateTime anchor, ApptPayRunDto? run, int dir)
    {
        var day = anchor.Date;
        // Only the sign is used, so any positive dir moves exactly one span forward and 0 leaves
        // the anchor in place.
        var direction = Math.Sign(dir);
        return unit switch
        {
            TimesheetUnit.Day => day.AddDays(direction),
            TimesheetUnit.Week => day.AddDays(7 * direction),
            TimesheetUnit.PayRun when Holds(run, day) => direction > 0 ? run!.End.Date.AddDays(1) : run!.Start.Date.AddDays(-1),
            TimesheetUnit.PayRun => day.AddDays(14 * direction),
            TimesheetUnit.FourWeeks => day.AddDays(28 * direction),
            TimesheetUnit.Month => new DateTime(day.Year, day.Month, 1).AddMonths(direction),
            TimesheetUnit.ThirtyDays => day.AddDays(30 * direction),
            _ => day,
        };
    }

    /// <summary>The span's name. One or two dates: "Monday 4 May 2026", "12 – 25 May 2026"; a whole month
    /// on the Month unit reads as the month.</summary>
    public static string Label(TimesheetUnit unit, DateTime from, DateTime to)
    {
        var (f, t) = Ordered(from, to);
        if (f == t)
        {
            return f.ToString("dddd d MMMM yyyy", RosterView.En);
        }

        if (unit == TimesheetUnit.Month && IsWholeMonth(f, t))
        {
            return f.ToString("MMMM yyyy", RosterView.En);
        }

        if (f.Year != t.Year)
        {
            return f.ToString("d MMM yyyy", RosterView.En) + " – " + t.ToString("d MMM yyyy", RosterView.En);
        }

        // Both ends share a year here, so the year is written once, at the end.
        return Range(f, t) + " " + t.Year.ToString(RosterView.En);
    }

    /// <summary>The spans either side of the anchor's, named short.</summary>
    public static (string Before, string Next) SideLabels(TimesheetUnit unit, DateTime anchor, ApptPayRunDto? run)
    {
        if (unit == TimesheetUnit.Custom)
        {
            // Custom spans have no neighbours to step to, so both labels are empty.
            return ("", "");
        }

        var (from, to) = Span(unit, anchor, run);

        (DateTime, DateTime) before, next;
        if (unit == TimesheetUnit.PayRun)
        {
            // The runs either side, as long as the one holding the anchor.
            var days = (to - from).Days + 1;
            // Neighbouring runs are taken to be as long as the anchor's run. Stepping off the
            // known run would fall back to the fixed fortnight grid, and that grid need not line
            // up with the run.
            before = (from.AddDays(-days), from.AddDays(-1));
            next = (to.AddDays(1), to.AddDays(days));
        }
        else
        {
            // Passing no run makes the neighbouring spans fall on the plain grid for the unit, not
            // on the anchor's run.
            before = Span(unit, Step(unit, anchor, run, -1), null);
            next = Span(unit, Step(unit, anchor, run, 1), null);
        }

        // The current span's year is passed in, so a neighbouring month shows its year only when
        // it crosses into another year.
        return (Short(unit, before, from.Year), Short(unit, next, from.Year));
    }

    /// <summary>How far from now the span is, in the units it counts in: "These 4 weeks", "2 weeks ahead",
    /// "3 weeks back".</summary>
    public static string Caption(TimesheetUnit unit, DateTime from, DateTime to, DateTime today)
    {
        var (f, t) = Ordered(from, to);
        var now = today.Date;

        if (unit == TimesheetUnit.Custom)
        {
            return Plural(Days(f, t), "day");
        }

        if (f <= now && now <= t)
        {
            return NowWords(unit);
        }

        // How many of the unit lie between the span and now.
        var (back, noun) = unit switch
        {
            TimesheetUnit.Day => ((f - now).Days, "day"),
            TimesheetUnit.Week => ((RosterView.WeekStart(f) - RosterView.WeekStart(now)).Days / 7, "week"),
            TimesheetUnit.PayRun => (f > now ? (int)Math.Ceiling((f - now).Days / 14d) : -(int)Math.Ceiling((now - t).Days / 14d), "pay run"),
            TimesheetUnit.FourWeeks => ((FourWeekBlock(f).From - FourWeekBlock(now).From).Days / 7, "week"),
            TimesheetUnit.Month => ((f.Year - now.Year) * 12 + f.Month - now.Month, "month"),
            _ => ((t - now).Days, "day"),
        };

        // A span that doesn't hold today but measures 0 units away is forced to ±1, so the caption
        // never reads "0 … ahead".
        if (back == 0)
        {
            back = f > now ? 1 : -1;
        }

        return Plural(Math.Abs(back), noun) + (back < 0 ? " back" : " ahead");
    }

    /// <summary>How many shifts, days of leave and days away the span holds: " · 5 shifts · 2 days of leave".
    /// Leave and days away are said only where there are some; "" while the shifts are not known.</summary>
    public static string CountWords(int? appointments, int? leaveDays, int? awayDays = null)
    {
        if (appointments is not int visits)
        {
            return "";
        }

        // N0 groups thousands, so 1200 reads "1,200 shifts".
        var words = " · " + visits.ToString("N0", RosterView.En) + (visits == 1 ? " shift" : " shifts");
        if (leaveDays is int days && days > 0)
        {
            words += " · " + days.ToString("N0", RosterView.En) + (days == 1 ? " day of leave" : " days of leave");
        }

        if (awayDays is int away && away > 0)
        {
            words += " · " + away.ToString("N0", RosterView.En) + (away == 1 ? " day away" : " days away");
        }

        return words;
    }

    /// <summary>What the header says after the caption: `LoadingWords` while loading, the counts once the
    /// sheet is the span's, and nothing otherwise.</summary>
    public static string HeaderCounts(bool loading, bool sheetIsForSpan, int? appointments, int? leaveDays, int? awayDays = null) =>
        loading ? LoadingWords
            : sheetIsForSpan ? CountWords(appointments, leaveDays, awayDays)
            : "";

    /// <summary>The ends a date input allows, as the input reads them (`yyyy-MM-dd`).</summary>
    public static string FirstDateValue => FirstDate.ToString("yyyy-MM-dd", RosterView.En);
    public static string LastDateValue => LastDate.ToString("yyyy-MM-dd", RosterView.En);

    /// <summary>Whether a day is one a date input can hold.</summary>
    public static bool InRange(DateTime day) => day.Date >= FirstDate && day.Date <= LastDate;

    /// <summary>The words saying which dates can be read.</summary>
    public static string RangeNote =>
        "Dates run from " + FirstDate.ToString("d MMM yyyy", RosterView.En) + " to " + LastDate.ToString("d MMM yyyy", RosterView.En);

    /// <summary>The days of leave and the days away the absences hold in the span; masked absences count
    /// as days away, the rest as leave.</summary>
    public static (int LeaveDays, int AwayDays) LeaveAndAway(IReadOnlyList<ApptAbsenceDto> absences, DateTime from, DateTime to)
    {
        var masked = absences.Where(GridVisits.Masked).ToList();
        // When nothing is masked, every absence is leave and the list isn't split.
        return masked.Count == 0
            ? (TimelineSheet.LeaveDays(absences, from, to), 0)
            : (TimelineSheet.LeaveDays(absences.Where(a => !GridVisits.Masked(a)).ToList(), from, to),
               TimelineSheet.LeaveDays(masked, from, to));
    }

    /// <summary>The caption for a span that holds today: "This pay run", "These 4 weeks".</summary>
    public static string NowWords(TimesheetUnit unit) => unit switch
    {
        TimesheetUnit.Day => "Today",
        TimesheetUnit.Week => "This week",
        TimesheetUnit.PayRun => "This pay run",
        TimesheetUnit.FourWeeks => "These 4 weeks",
        TimesheetUnit.Month => "This month",
        TimesheetUnit.ThirtyDays => "Last 30 days",
        _ => "These dates",
    };

    /// <summary>Whether `today` is one of the span's days.</summary>
    public static bool HoldsToday(DateTime from, DateTime to, DateTime today)
    {
        var (f, t) = Ordered(from, to);
        return f <= today.Date && today.Date <= t;
    }

    /// <summary>The span's length in days, counting both ends: a day counts 1, a week 7.</summary>
    public static int Days(DateTime from, DateTime to) => Math.Abs((to.Date - from.Date).Days) + 1;

    /// <summary>What the header says of the pay runs the span reaches; null where none is known.</summary>
    public static string? RunLine(TimesheetUnit unit, DateTime from, DateTime to, ApptPayRunDto? run, IReadOnlyList<ApptPayRunDto>? runs)
    {
        var (f, t) = Ordered(from, to);

        // The runs overlapping the span, earliest first.
        var reached = (runs ?? Array.Empty<ApptPayRunDto>())
            .Where(r => r.End.Date >= f && r.Start.Date <= t)
            .OrderBy(r => r.Start)
            .ToList();

        // Else the anchor's run, where it overlaps the span.
        if (reached.Count == 0 && run is not null && run.End.Date >= f && run.Start.Date <= t)
        {
            reached.Add(run);
        }

        if (reached.Count == 0)
        {
            return null;
        }

        // On the pay-run unit only the earliest run reached is named.
        if (unit == TimesheetUnit.PayRun)
        {
            return "Pay run " + reached[0].Label;
        }

        if (reached.Count == 1)
        {
            return "Inside pay run " + reached[0].Label;
        }

        // The range runs from the earliest run's start to the latest run's end, even where the
        // runs leave gaps.
        return "Pay runs " + Range(reached[0].Start.Date, reached[^1].End.Date);
    }

    /// <summary>The run's header chip: the words for its state and a tone; null where there is no run.</summary>
    public static (string Chip, string Tone)? RunChip(ApptPayRunDto? run)
    {
        return run is null
            ? null
            : (ReviewRules.Words(run.State),
               run.State is ReviewRules.PayRunState.Approved or ReviewRules.PayRunState.Finalised ? "ok"
                   : run.State == ReviewRules.PayRunState.Pending ? "muted"
                   : "");
    }

    /// <summary>Two dates in short form, sharing the month where they can: "12 – 25 May", "28 Apr – 3 May".</summary>
    public static string Range(DateTime from, DateTime to)
    {
        var (f, t) = Ordered(from, to);
        if (f == t)
        {
            return f.ToString("d MMM", RosterView.En);
        }

        // Years are compared too, so the same month in different years is not merged into "d – d
        // MMM".
        if (f.Month != t.Month || f.Year != t.Year)
        {
            return f.ToString("d MMM", RosterView.En) + " – " + t.ToString("d MMM", RosterView.En);
        }

        return f.Day.ToString(RosterView.En) + " – " + t.ToString("d MMM", RosterView.En);
    }

    /// <summary>A side label: the day, the month (with its year when not `year`), or the range.</summary>
    private static string Short(TimesheetUnit unit, (DateTime From, DateTime To) span, int year)
    {
        var (from, to) = Ordered(span.From, span.To);
        if (unit == TimesheetUnit.Day)
        {
            return from.ToString("ddd d MMM", RosterView.En);
        }

        if (unit == TimesheetUnit.Month)
        {
            return from.Year != year ? from.ToString("MMMM yyyy", RosterView.En) : from.ToString("MMMM", RosterView.En);
        }

        return Range(from, to);
    }

    /// <summary>Whether the run holds the day, both ends included.</summary>
    private static bool Holds(ApptPayRunDto? run, DateTime day) => run is not null && day >= run.Start.Date && day <= run.End.Date;

    /// <summary>The fortnight `d` falls in, counted from `FortnightOrigin`.</summary>
    private static (DateTime From, DateTime To) Fortnight(DateTime d)
    {
        // Math.Floor rounds days before the origin down, so the block still holds d. Three days
        // before the origin gives -3/14 → -1, so the fortnight starts 14 days before the origin.
        // Plain int casting would give 0 and a block that starts after d.
        var steps = (int)Math.Floor((d - FortnightOrigin).TotalDays / 14);
        var from = FortnightOrigin.AddDays(14 * steps);
        return (from, from.AddDays(13));
    }

    /// <summary>Whether `a` to `b` is exactly one calendar month.</summary>
    private static bool IsWholeMonth(DateTime a, DateTime b) =>
        a.Day == 1 && b == new DateTime(a.Year, a.Month, 1).AddMonths(1).AddDays(-1);

    /// <summary>
    /// Times of day are dropped, so callers can compare the ends as whole days.
    /// </summary>
    private static (DateTime, DateTime) Ordered(DateTime from, DateTime to) => from.Date <= to.Date ? (from.Date, to.Date) : (to.Date, from.Date);

    /// <summary>
    /// Only 1 takes the singular, so 0 reads "0 days".
    /// </summary>
    private static string Plural(int n, string noun) => n + " " + noun + (n == 1 ? "" : "s");

    private static readonly DateTime FortnightOrigin = new(2024, 1, 1);

    /// <summary>The day the four-week blocks are counted from.</summary>
    public static readonly DateTime FourWeekOrigin = new(2026, 8, 31);

    /// <summary>The four-week block `date` falls in, counted from `FourWeekOrigin`.</summary>
    public static (DateTime From, DateTime To) FourWeekBlock(DateTime date)
    {
        // Dividing the whole days by 28d keeps the fraction so that Floor, not truncation, picks
        // the block. A day 1 day before the origin gives step -1, which is the block 28 days
        // earlier.
        var steps = (int)Math.Floor((date.Date - FourWeekOrigin).Days / 28d);
        var from = FourWeekOrigin.AddDays(28 * steps);
        return (from, from.AddDays(27));
    }

    /// <summary>The units a timesheet offers, with their names.</summary>
    public static IReadOnlyList<(TimesheetUnit, string)> Units { get; } =
    [
        (TimesheetUnit.Day, "Day"),
        (TimesheetUnit.Week, "Week"),
        (TimesheetUnit.PayRun, "Pay run"),
        (TimesheetUnit.FourWeeks, "4 weeks"),
        (TimesheetUnit.Month, "Month"),
        (TimesheetUnit.ThirtyDays, "30 days"),
        (TimesheetUnit.Custom, "Custom"),
    ];

    /// <summary>The earliest day a date input can hold.</summary>
    public static readonly DateTime FirstDate = new(2000, 1, 1);

    /// <summary>The latest day a date input can hold.</summary>
    public static readonly DateTime LastDate = new(2099, 12, 31);
}
