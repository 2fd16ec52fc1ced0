using System.Globalization;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Where things go on the roster's time axis. Every size below is a plain function of the
/// quarter-hour height and nothing else, so resizing the window re-scales it.
/// </summary>
public static class RosterGeometry
{
    /// <summary>Quarter hours in a day.</summary>
    public const int DayQuarters = 96;

    /// <summary>Minutes in a day: the whole scale is this tall.</summary>
    public const double DayMinutes = 60d * 24d;

    /// <summary>The smallest a quarter gets.</summary>
    public const double MinQuarterPx = 4d;

    /// <summary>The largest a quarter gets when zooming.</summary>
    public const double MaxQuarterPx = 60d;

    /// <summary>
    /// From this quarter height up the time column shows every quarter and drags snap to 15
    /// minutes; below it, hours only and 30 minutes.
    /// </summary>
    public const double FineQuarterPx = 28d;

    public const double RunsBelowQuarterPx = 24d;

    /// <summary>The hour the scale opens on.</summary>
    public const int OpensAtHour = 6;

    /// <summary>What a quarter is before the available height has been measured.</summary>
    public const double UnmeasuredQuarterPx = 18d;

    /// <summary>A 100px wheel detent scales a quarter by a factor of about 1.28 either way.</summary>
    private const double WheelRate = 0.0025;

    /// <summary>
    /// The whole of the day fitted to the available height: once measured, the smallest a quarter
    /// is allowed to get.
    /// </summary>
    public static double FitQuarterPx(double availPx)
    {
        return Math.Max(MinQuarterPx, availPx / DayQuarters);
    }

    /// <summary>Eleven hours in view, never smaller than the whole day fitted.</summary>
    public static double DefaultQuarterPx(double availPx)
    {
        // 44 quarters make eleven hours.
        return Math.Max(FitQuarterPx(availPx), availPx / 44d);
    }

    public static double QuarterPx(double availPx, double? zoomed)
    {
        // Before measuring, any zoom is kept as it is. Afterwards a zoom can never shrink the day
        // below the available height.
        return availPx <= 0d
            ? zoomed ?? UnmeasuredQuarterPx
            : Math.Max(FitQuarterPx(availPx), zoomed ?? DefaultQuarterPx(availPx));
    }

    public static double Zoom(double quarterPx, double wheelDeltaY, double availPx)
    {
        // Negative wheel deltas zoom in. The result stays between the fitted day (or MinQuarterPx
        // while unmeasured) and MaxQuarterPx.
        return Math.Min(MaxQuarterPx, Math.Max(availPx > 0d ? FitQuarterPx(availPx) : MinQuarterPx,
            quarterPx * Math.Exp(-wheelDeltaY * WheelRate)));
    }

    /// <summary>
    /// The same instant below the pointer after the zoom as before it, so the sheet does not leap
    /// away from what you were zooming in on.
    /// </summary>
    public static double ScrollKeepingPointer(double scrollTop, double pointerY, double gridTop,
        double fromQuarterPx, double toQuarterPx)
    {
        // Measured in quarters from the grid top rather than pixels, so it can be re-scaled by the
        // new quarter height. With scrollTop 400, pointer 300, grid top 100 and 20px going to
        // 40px, 600/20 = 30 quarters gives 30*40 + 100 - 300 = 1000.
        double minuteUnderPointer = (scrollTop + pointerY - gridTop) / fromQuarterPx;
        return minuteUnderPointer * toQuarterPx + gridTop - pointerY;
    }

    public static double OpenScrollTop(double quarterPx)
    {
        // Four quarters an hour puts the scale's opening hour at the top of the view.
        return quarterPx * 4d * OpensAtHour;
    }

    public static bool IsFine(double quarterPx)
    {
        return quarterPx >= FineQuarterPx;
    }

    public static int SnapMinutes(double quarterPx)
    {
        return IsFine(quarterPx) ? 15 : 30;
    }

    public static double Px(double minutes, double quarterPx)
    {
        return quarterPx * minutes / 15d;
    }

    public static double TopPx(double minutes, double quarterPx)
    {
        // A visit that starts on the boundary would draw across the line above it.
        return Px(minutes, quarterPx) + (minutes > 0d ? 1 : 0);
    }

    public static double HeightPx(double minutes, double quarterPx)
    {
        // Even the shortest visit is drawn a quarter tall. The 2px taken off, with the 1px TopPx
        // adds, leaves a gap between back-to-back visits.
        return Px(Math.Max(15d, minutes), quarterPx) - 2;
    }

    public static double GridPx(double quarterPx)
    {
        return quarterPx * DayQuarters;
    }

    public static string Css(double px)
    {
        // The invariant culture keeps a decimal point, never a comma, in the CSS value.
        return px.ToString("0.##", CultureInfo.InvariantCulture) + "px";
    }

    /// <summary>Where a minute falls on that day's axis, clamped: a visit that began the night before is measured from its midnight, not -60.</summary>
    public static double MinutesInto(DateTime day, DateTime t)
    {
        // A visit running past midnight ends at 1440, the bottom of the scale.
        return Math.Clamp((t - day.Date).TotalMinutes, 0d, DayMinutes);
    }

    public static DateTime At(DateTime day, double minutes)
    {
        return day.Date.AddMinutes(minutes);
    }

    /// <summary>
    /// What the time column has to say: a label on every hour and, on the fine grid, one on every
    /// quarter, the quarters between the hours being the `Minor` ones.
    /// </summary>
    public static IReadOnlyList<GutterLabel> Gutter(double quarterPx)
    {
        bool fine = IsFine(quarterPx);
        // Only the time of day is formatted, so the date here has no bearing on the labels.
        DateTime origin = new(2000, 1, 1);
        return Enumerable.Range(0, fine ? DayQuarters : 24).Select(i =>
        {
            int minutes = fine ? i * 15 : i * 60;
            bool quarter = fine && i % 4 != 0;
            // The day's first line is left unlabelled.
            string label = i == 0 ? "" : quarter ? ":" + (i % 4 * 15).ToString(CultureInfo.InvariantCulture)
                : RosterView.Clock(origin.AddMinutes(minutes));
            return new GutterLabel(minutes, label, quarter);
        }).ToList();
    }

    /// <summary>
    /// A visit's part on this day, clamped to it: a visit that runs over midnight is one booking
    /// but two pieces. Null when the visit does not touch the day.
    /// </summary>
    public static Piece? PieceOn(DateTime day, LayoutVisit v)
    {
        DateTime midnight = day.Date;
        // Both ends are exclusive, so a visit ending exactly at midnight gives this day no piece.
        if (v.End <= midnight || v.Start >= midnight.AddDays(1))
        {
            return null;
        }
        return new Piece(v, midnight, MinutesInto(midnight, v.Start), MinutesInto(midnight, v.End));
    }

    public static IReadOnlyList<Piece> PiecesOn(DateTime day, IEnumerable<LayoutVisit> visits)
    {
        return visits.Where(v => v.Phase != VisitPhase.Removed)
            .Select(v => PieceOn(day, v))
            .OfType<Piece>()
            .OrderBy(p => p.Start)
            .ThenBy(p => p.Visit.Key, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Where the present is, as the roster marks it, from the clock reading it is given.
    /// </summary>
    public static NowMark Now(DateTime now, IEnumerable<DateTime> days)
    {
        DateTime today = now.Date;
        // Minutes come from the clock's own date, whether or not that day is shown.
        return new NowMark(today, days.Any(d => d.Date == today), (now - today).TotalMinutes);
    }

    /// <summary>
    /// The span a drag covers, both ends snapped to the zoom's grid and at least one step long.
    /// </summary>
    public static (double From, double To) DragSpan(double fromPx, double toPx, double quarterPx)
    {
        int step = SnapMinutes(quarterPx);
        // Math.Round rounds halves to even, so a pointer exactly midway between two steps does not
        // always go up.
        double Snap(double px) => Math.Clamp(Math.Round(px / quarterPx * 15d / step) * step, 0d, DayMinutes);
        double origin = Snap(fromPx);
        double a = origin, b = Snap(toPx);
        double lo = Math.Min(a, b);
        // The start is held at least one step before midnight and the end at least one step after
        // the start, capped at day end, so the span is never empty or off the day. At 20px a
        // quarter (30-minute step), 200px to 200px snaps to 150 and 150, giving 150 to 180.
        return (Math.Min(lo, DayMinutes - step), Math.Min(DayMinutes, Math.Max(Math.Max(a, b), lo + step)));
    }

    /// <summary>The click form: the start of the half hour the pointer is in.</summary>
    public static double ClickAt(double yPx, double quarterPx)
    {
        // Floors rather than rounds, and clamps so the half hour never runs past midnight. At 20px
        // a quarter, y = 100 is 75 minutes, which floors to 60; the latest start is 1410.
        return Math.Clamp(Math.Floor(yPx / quarterPx * 15d / 30d) * 30d, 0d, DayMinutes - 30d);
    }

    /// <summary>
    /// The window being dragged, with a heads-up when it lands on another of the same worker's
    /// visits.
    /// </summary>
    public static string DragLabel(DateTime day, double from, double to, IEnumerable<LayoutVisit> sameWorker)
    {
        DateTime a = At(day, from), b = At(day, to);
        List<string> over = sameWorker
            .Where(v => v.Phase != VisitPhase.Removed && !v.AllCancelled && v.Start < b && v.End > a)
            .OrderBy(v => v.Start)
            .SelectMany(v => v.Clients.Count > 0 ? v.Clients.Select(c => c.Name) : [v.Title])
            .Distinct()
            .ToList();
        return $"{RosterView.Span(a, b)}{(over.Count > 0 ? $" · overlaps {string.Join(", ", over)}" : "")}";
    }

    /// <summary>One line of the time column.</summary>
    public sealed record GutterLabel(double Minutes, string Label, bool Minor)
    {
        public double TopPx(double quarterPx)
        {
            return RosterGeometry.TopPx(Minutes, quarterPx);
        }
    }

    /// <summary>
    /// A visit as it is drawn on one day: whole, or its part of a run over midnight.
    /// `Counted` is true only on the day the visit began, so a run over midnight sums once.
    /// </summary>
    public sealed record Piece(LayoutVisit Visit, DateTime Day, double Start, double End)
    {
        public bool Continued => Visit.Start < Day;

        public bool Continues => Visit.End > Day.AddDays(1);

        /// <summary>
        /// Compared by date, so a visit starting at any time that day is counted there.
        /// </summary>
        public bool Counted => Visit.Start.Date == Day;

        public double Minutes => End - Start;
    }

    /// <summary>Where the present is, as the roster marks it. `Shown` is false when none of the days shown is today.</summary>
    public sealed record NowMark(DateTime Today, bool Shown, double Minutes)
    {
        public double TopPx(double quarterPx)
        {
            return Px(Minutes, quarterPx);
        }

        /// <summary>Where it falls across the day, as a percentage.</summary>
        public double LeftPercent
        {
            get
            {
                return Minutes / DayMinutes * 100d;
            }
        }

        public bool On(DateTime day)
        {
            return day.Date == Today;
        }
    }
}
