using System.Globalization;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Pure geometry of the roster's column set: how many days a range shows at a measured width,
/// each day column's width and grid template, and the labels around the axis.
/// </summary>
public static class RosterWidth
{
    /// <summary>The leading axis column.</summary>
    public const double GutterPx = 56;

    /// <summary>A slimmed day column — an empty weekend day collapsed to a rail.</summary>
    public const double SlimPx = 60;

    /// <summary>At or past this width (or before the first measurement) a week shows all seven days.</summary>
    public const double SevenDaysFromPx = 900;

    /// <summary>At or past this width the columns are all wide enough — nothing to spare.</summary>
    public const double FullWeekendFromPx = 1150;

    /// <summary>Before the first measurement: a guess at a typical width.</summary>
    public const double UnmeasuredPx = 1200;

    /// <summary>Extra share of the free width each lane past the first adds to a day's column.</summary>
    public const double WeightPerLane = 0.45;

    /// <summary>The caption's words while the visit count is not yet known.</summary>
    public const string LoadingWords = "Loading shifts";

    /// <summary>The line that centres the view on today: "This week · 20 shifts". <c>visits</c> null means
    /// "not counted" — the loading words show until the count lands.</summary>
    public static string Caption(RosterView.Range range, DateTime anchor, double scrollPx, DateTime today, int? visits)
    {
        // When the window holds today it gets a name; otherwise the caption is only the count.
        // Month is tested before the day count, since a month never has one day.
        string? away = AwayFromToday(range, anchor, scrollPx, today) ? null
            : range == RosterView.Range.Month ? "This month"
            : Days(range, anchor, scrollPx).Count == 1 ? "Today" : "This week";
        // A count of exactly 1 takes the singular word. Null shows LoadingWords instead of 0.
        var kept = visits is { } n ? $"{n} {(n == 1 ? "shift" : "shifts")}" : LoadingWords;
        return away is null ? kept : $"{away} · {kept}";
    }

    /// <summary>One column of the roster: a day, or a slimmed weekend rail.</summary>
    public sealed record DayColumn(
        DateTime Date,
        bool Slim,
        bool Today,
        string Head,
        string? SlimTip,
        double WidthPx)
    {
        /// <summary>Relative share of the week's free width — see WeightOf.</summary>
        public double Weight { get; init; } = 1;

        /// <summary>Floor the column can't shrink below — 0 where no lane floor was asked for.</summary>
        public double MinPx { get; init; }
    }

    /// <summary>The logical days for a range: one, three or seven for a week depending on the
    /// measured width, or the calendar month.</summary>
    public static IReadOnlyList<DateTime> Days(RosterView.Range range, DateTime anchor, double scrollPx)
    {
        // The time of day is dropped so every range works on whole dates.
        var day = anchor.Date;
        return range switch
        {
            RosterView.Range.Day => new[] { day },
            RosterView.Range.Month => RosterView.MonthDates(day),
            _ => DaysFor(scrollPx) switch
            {
                3 => new List<DateTime> { day.AddDays(-1), day, day.AddDays(1) },
                7 => Enumerable.Range(0, 7).Select(i => RosterView.WeekStart(day).AddDays(i)).ToList(),
                _ => new List<DateTime> { day },
            },
        };
    }

    /// <summary>How many days one page of a week shows at the measured width.
    /// <c>scrollPx</c> is the measured viewport, 0 before the first measurement.</summary>
    public static int DaysFor(double scrollPx)
    {
        // A width of zero or less means not yet measured and shows the full week, like any width
        // of SevenDaysFromPx or more.
        if (scrollPx <= 0 || scrollPx >= SevenDaysFromPx) return 7;
        if (scrollPx >= ThreeDaysFromPx) return 3;
        return 1;
    }

    /// <summary>At or past this width (and below seven days' width) a week page shows three days.</summary>
    public const double ThreeDaysFromPx = 390;

    /// <summary>A step by the range's whole window: a day, a full run of days, or a month.</summary>
    public static DateTime Step(RosterView.Range range, DateTime anchor, double scrollPx, int dir) => range switch
    {
        RosterView.Range.Day => anchor.Date.AddDays(dir),
        RosterView.Range.Week => anchor.Date.AddDays(DaysFor(scrollPx) * dir),
        _ => new DateTime(anchor.Year, anchor.Month, 1).AddMonths(dir),
    };

    /// <summary>A day column's weight: one, plus <see cref="WeightPerLane"/> for each lane past the first.</summary>
    public static double WeightOf(int lanes) => 1 + Math.Max(0, lanes - 1) * WeightPerLane;

    /// <summary>Whether the shown window does not contain today — for a month, whether it is another month.</summary>
    public static bool AwayFromToday(RosterView.Range range, DateTime anchor, double scrollPx, DateTime today)
        => range == RosterView.Range.Month
            ? anchor.Year != today.Year || anchor.Month != today.Month
            : !Days(range, anchor, scrollPx).Contains(today.Date);

    /// <summary>How many visits on the shown days are not cancelled — the caption's count.</summary>
    public static int VisitsIn(IEnumerable<LayoutVisit> visits, IReadOnlyCollection<DateTime> days, RosterContext ctx)
        => visits.Where(v => v.Phase != VisitPhase.Removed && !v.Moved && days.Contains(v.Start.Date) && !LayoutVisit.IsCancellation(v.Outcome) && !ClientToldCancelled(v, ctx))
                 .Sum(v => ctx.Side == RosterSide.Client
                     ? RosterCardModel.DrawnClient(v, ctx) is {} c && !LayoutVisit.IsCancellation(c.Outcome) ? 1 : 0
                     : v.Clients.Count == 0 ? 1 : v.Clients.Count(c => !LayoutVisit.IsCancellation(c.Outcome)));

    /// <summary>A client reading a visit whose open window lapsed — left out of the count.</summary>
    public static bool ClientToldCancelled(LayoutVisit v, RosterContext ctx) => ctx.ReaderIsClient && v.OpenLapsed;

    /// <summary>The end caps — <c>Left</c> names the previous page, <c>Right</c> the next one.</summary>
    public static (string Left, string Right) SideLabels(RosterView.Range range, DateTime anchor, double scrollPx)
    {
        string Of(DateTime a)
            => range == RosterView.Range.Month ? a.ToString("MMM yyyy", RosterView.En)
               : Days(range, a, scrollPx) is { Count: 1 } d ? d[0].ToString("ddd d MMM", RosterView.En)
               : string.Create(RosterView.En, $"{Days(range, a, scrollPx)[0]:d MMM} – {Days(range, a, scrollPx)[^1]:d MMM}");
        // The end caps name the pages one Step back and one Step forward. A seven-day step lands
        // in another week, and Days realigns it to that week's start.
        return (Of(Step(range, anchor, scrollPx, -1)), Of(Step(range, anchor, scrollPx, 1)));
    }

    /// <summary>A page's name: the month, the single day, or the first and last day shown.</summary>
    public static string Label(RosterView.Range range, DateTime anchor, double scrollPx)
        => range == RosterView.Range.Month ? anchor.ToString("MMMM yyyy", RosterView.En)
           : Days(range, anchor, scrollPx) is { Count: 1 } d
                 ? d[0].ToString("dddd d MMMM", RosterView.En)
                 : string.Create(RosterView.En, $"{Days(range, anchor, scrollPx)[0]:d MMM} – {Days(range, anchor, scrollPx)[^1]:d MMM yyyy}");

    /// <summary>
    /// The columns for the shown days at a given scroller width. In a seven-day week narrower than
    /// <see cref="FullWeekendFromPx"/>, a weekend day with nothing on it slims to <see cref="SlimPx"/>.
    /// The other days share the free width left after the gutter and the slim rails by their weight
    /// (see <see cref="WeightOf"/>), never below a floor of <c>minLanePx</c> per lane where one is asked for.
    /// </summary>
    public static IReadOnlyList<DayColumn> Columns(RosterView.Range range, IReadOnlyList<DateTime> days,
        IEnumerable<LayoutVisit> visits, double scrollPx, DateTime today,
        IReadOnlyList<int>? lanes = null, double minLanePx = 0)
    {
        // Removed visits are dropped first so they cannot keep a weekend day wide.
        var shown = visits.Where(v => v.Phase != VisitPhase.Removed).ToList();
        // Slimming needs a full seven-day week at a measured width below FullWeekendFromPx. An
        // unmeasured width of 0 never slims, and neither does a requested lane floor.
        var maySlim = range == RosterView.Range.Week && days.Count == 7 && scrollPx is > 0 and < FullWeekendFromPx
            && minLanePx <= 0; // a lane floor needs every column wide enough for it
        var slim = days.Select(d =>
            maySlim && d.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday
            && !shown.Any(v => RosterGeometry.PieceOn(d, v) is not null)).ToList();
        // Each slim rail takes a fixed SlimPx out of the free width before it is shared.
        var count = slim.Count(s => s);
        // An unmeasured viewport estimates the width so the first pass shows the same rails it will once measured.
        var scroll = scrollPx > 0 ? scrollPx : UnmeasuredPx;
        // Slim days weigh 0 so they take no share of the free width. A day past the end of lanes,
        // or with no lanes given, counts as one lane and weighs 1.
        var weights = days.Select<DateTime, double>((d, i) => slim[i] ? 0 : WeightOf(lanes is not null && i < lanes.Count ? lanes[i] : 1)).ToList();
        // Free width is the scroller minus the gutter and the slim rails, split per unit of
        // weight. For example, 1000px with two rails leaves 1000 − 56 − 120 = 824px. Five days
        // where one has three lanes weigh 4 + 1.9 = 5.9, so one unit is about 139.7px. The outer
        // Max keeps the divisor at least 1, and negative free width clamps to 0.
        double share = Math.Max(0, scroll - GutterPx - count * SlimPx) / Math.Max(1, weights.Sum());
        // A lane floor of minLanePx per lane, plus 14px, rounded up. For example, 40px with two
        // lanes gives 94px. Days without a lane count use one lane. Slim days and calls without a
        // floor get 0.
        double MinFor(int i) => minLanePx <= 0 || slim[i] ? 0
            : Math.Ceiling(minLanePx * Math.Max(1, lanes is not null && i < lanes.Count ? lanes[i] : 1)
                + 14);
        // A slim column always measures SlimPx and reports weight 1. Other columns never go below
        // their floor, even if that overflows the scroller.
        return days.Select((d, i) => new DayColumn(d.Date, slim[i], d.Date == today.Date,
            slim[i] ? RosterView.DayHead(d) : Head(range, d),
            slim[i] ? RosterView.DayHead(d) + " · nothing booked · click or drag to add" : null,
            slim[i] ? SlimPx : Math.Max(share * weights[i], MinFor(i)))
        { Weight = slim[i] ? 1 : weights[i], MinPx = MinFor(i) }).ToList();
    }

    /// <summary>The <c>grid-template-columns</c> for the columns: the gutter, then a fixed rail for each
    /// slim day and a weighted <c>minmax</c> for every other.</summary>
    public static string Template(IReadOnlyList<DayColumn> columns)
    {
        // Numbers are written with the invariant culture so the CSS always gets a dot as the
        // decimal separator. A weight of 1.9 becomes "1.9fr", and a floor of 0 becomes a plain
        // "0".
        string Floor(DayColumn c) => c.MinPx > 0 ? $"{c.MinPx.ToString("0", CultureInfo.InvariantCulture)}px" : "0";
        // These fixed sizes must match GutterPx and SlimPx, or the template and the computed
        // widths drift apart.
        return "56px " + string.Join(" ", columns.Select(c => c.Slim
            ? "60px"
            : $"minmax({Floor(c)},{c.Weight.ToString("0.##", CultureInfo.InvariantCulture)}fr)"));
    }

    /// <summary>A column's header: the full date for a day view, otherwise the short day head.</summary>
    public static string Head(RosterView.Range range, DateTime d)
        => range == RosterView.Range.Day ? d.ToString("dddd d MMMM", RosterView.En) : RosterView.DayHead(d);
}
