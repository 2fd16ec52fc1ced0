using System.Globalization;

namespace Raldalio.Client.Appointments;

/// <summary>What the timesheet team rows print from: the shapes the rows need, the hour scale they are
/// drawn on, and where each person stands against the signed-in person.</summary>
public static class RosterTeamLayout
{
    /// <summary>Width taken by everything on a row that is not the day's lane.</summary>
    public const double FixedPx = 368;

    /// <summary>Width of the sticky name column the lane scrolls under.</summary>
    public const double StickyPx = 272;

    /// <summary>The widest an hour may be zoomed to.</summary>
    public const double MaxHourPx = 240;

    /// <summary>From this width on an hour is wide enough for the fine layout.</summary>
    public const double FineHourPx = 160;

    /// <summary>Palette handed out in order so people and bars stay the same colour over a week.</summary>
    public static readonly IReadOnlyList<string> PersonColours =
        ["teal", "indigo", "rose", "amber", "violet", "blue", "green", "orange"];

    /// <summary>
    /// Double modulo keeps negative indexes in range: C# % keeps the sign of the left side, so -1
    /// gives -1 % 8 = -1, then (-1 + 8) % 8 = 7, "orange".
    /// </summary>
    public static string PersonColour(int index) =>
        PersonColours[((index % PersonColours.Count) + PersonColours.Count) % PersonColours.Count];

    /// <summary>Hour pixels used before the signed-in user zooms: half a day across the pane.</summary>
    public static double DefaultHourPx(double scrollPx) => Math.Max(0, (scrollPx - FixedPx) / 12);

    /// <summary>Hour pixels that fit the whole day into the pane.</summary>
    public static double FitHourPx(double scrollPx) => Math.Max(0, (scrollPx - FixedPx) / 24);

    /// <summary>
    /// A null zoom means the user has not zoomed, and the half-day default is worked out from the
    /// current pane width.
    /// </summary>
    public static double HourPx(double scrollPx, double? zoomed) => zoomed ?? DefaultHourPx(scrollPx);

    /// <summary>The hour width after a wheel step, or 0 once the day fits again.</summary>
    public static double Zoom(double laneWidthPx, double wheelDeltaY, double scrollPx)
    {
        var fit = FitHourPx(scrollPx);
        // The wheel scales the current lane width, not the stored hour width, so the step
        // compounds on whatever is drawn: at 0.0025 per unit a delta of 100 shrinks by e^-0.25,
        // about 0.78, and -100 grows by about 1.28. The result is held between the fit width and
        // MaxHourPx.
        var next = Math.Min(MaxHourPx, Math.Max(fit, laneWidthPx / 24 * Math.Exp(-wheelDeltaY * 0.0025)));
        // Within half a pixel of the fit width the zoom is dropped to 0, so HourPx falls back to
        // the default and MinWidth returns plain "100%". A caller should treat 0 as "no zoom" and
        // not as an hour width.
        return next <= fit + 0.5 ? 0 : next;
    }

    /// <summary>The scroll offset that keeps the time under the pointer in place across a zoom.</summary>
    public static double ScrollKeepingPointer(double scrollLeft, double pointerX, double fromLanePx, double toLanePx) =>
        (scrollLeft + pointerX - StickyPx) * (toLanePx / Math.Max(1, fromLanePx)) + StickyPx - pointerX;

    /// <summary>
    /// A zero or negative hour width means no zoom, so the lane fills the pane. Otherwise the row
    /// is at least the fixed columns plus 24 hours, e.g. 368 + 100 × 24 = 2768px.
    /// </summary>
    public static string MinWidth(double hourPx) => hourPx <= 0
        ? "100%"
        : "max(100%, " + RosterGeometry.Css(FixedPx + hourPx * 24) + ")";

    /// <summary>Where the lane opens: at six in the morning.</summary>
    public static double OpenScrollLeft(double laneWidthPx) => laneWidthPx * 6 / 24;

    public static bool IsFine(double hourPx) => hourPx >= FineHourPx;

    /// <summary>One time mark along the top of the lane.</summary>
    public sealed record Tick(double LeftPercent, string Label);

    /// <summary>The time marks for an hour width: quarter hours when wide, every two hours when narrow.</summary>
    public static IReadOnlyList<Tick> Ticks(double hourPx)
    {
        // The step has to divide 1440 evenly or the last mark goes missing; 15, 60 and 120 give
        // 96, 24 and 12 marks. No mark is drawn at 24:00.
        var step = hourPx >= 200 ? 15 : hourPx >= 60 ? 60 : 120;
        // Only the time of day is read from this date; it gives Clock a DateTime to format.
        var origin = new DateTime(2000, 1, 1);
        return Enumerable.Range(0, (int)(1440d / step))
            .Select(i => new Tick(i * step / 1440d * 100, RosterView.Clock(origin.AddMinutes(i * step))))
            .ToList();
    }

    /// <summary>Left and width of a block, in percent of the day, from its minutes since midnight.
    /// A block is never drawn shorter than a quarter hour.</summary>
    public static (double Left, double Width) Span(double start, double end) =>
        (start / 1440 * 100, Math.Max(15, end - start) / 1440 * 100);

    /// <summary>A person already reduced to what the row needs to say.
    /// <para><paramref name="Position"/> is shown only for staff who are not shared with the viewer.</para></summary>
    public sealed record Person(int Id, string Name, bool IsClient, string? Position = null, bool Inert = false, bool Shared = false);

    /// <summary>One block drawn on a row, already cut into days.</summary>
    public sealed record Bar(RosterCardModel.Content Content, RosterCardModel.Face Face,
        double LeftPercent, double WidthPercent)
    {
        /// <summary>
        /// Built through Percent so the style carries invariant-culture decimals; a comma decimal
        /// would break the CSS.
        /// </summary>
        public string Style => "left:" + Percent(LeftPercent) + ";width:" + Percent(WidthPercent);
    }

    public sealed record Row
    {
        public required string Key { get; init; }
        public required string Name { get; init; }
        public required string Sub { get; init; }
        public int? PersonId { get; init; }
        public bool IsClient { get; init; }
        public bool OpenSeats { get; init; }
        public bool Inert { get; init; }
        public bool Shared { get; init; }
        public IReadOnlyList<Bar> Bars { get; init; } = [];
        /// <summary>The day's total, shown as text so a people change is never mistaken for an hour change.</summary>
        public string Hours { get; init; } = "";
        /// <summary>The week's total on this row so far. Given to a row only when the week is the period on
        /// screen, so a day's timesheet never carries the column.</summary>
        public string? Week { get; init; }
    }

    /// <summary>A share written as a CSS percent.
    /// <para>Percent strings rather than numbers to the last digit, because widths come from division and a
    /// full float repr only buys noise into the page.</para></summary>
    public static string Percent(double value) => value.ToString("0.###", CultureInfo.InvariantCulture) + "%";

    /// <summary>What the sub-line shows: a client says so plainly, a shared row says it is shared, and a staff
    /// member's rank when there is one — otherwise plainly who they are.</summary>
    public static string SubOf(Person p) => p.IsClient ? "Client" : p.Shared ? "Shared with you" : p.Position ?? "Staff";

    /// <summary>Who a picker line counts: “3 staff · 1 client”, or “Nobody” when the room empties.</summary>
    public static string PeopleLabel(IEnumerable<Person> people)
    {
        var all = people.ToList();
        var staff = all.Count(p => !p.IsClient);
        var clients = all.Count - staff;
        var parts = new[]
        {
            staff > 0 ? staff + " staff" : null,
            clients > 0 ? clients + (clients == 1 ? " client" : " clients") : null,
        }.OfType<string>().ToList();
        return parts.Count == 0 ? "Nobody" : string.Join(" · ", parts);
    }

    /// <summary>The staff timesheet: open shifts first, then on to whoever the picker named.</summary>
    public static IReadOnlyList<Row> Day(
        DateTime day,
        IReadOnlyList<Person> people,
        IReadOnlyList<LayoutVisit> visits,
        RosterContext ctx,
        DateTime? weekFrom = null)
    {
        var dateOnly = day.Date;
        var rows = new List<Row>();

        // Open seats are always drawn from the staff side.
        var staffCtx = ctx with { Side = RosterSide.Staff, ClientId = null };
        // Open visits are counted here on their own row. They also go through VisitsOf, but a null
        // WorkerId never matches a staff Id, so they stay off staff rows.
        var seats = visits.Where(v => v.IsOpen).ToList();
        // The count is of pieces that fall on this day, so a visit crossing midnight counts on
        // each day it touches. The row is left out entirely when the count is 0.
        var open = RosterGeometry.PiecesOn(dateOnly, seats).Count;
        if (open > 0)
        {
            rows.Add(new Row
            {
                Key = "open",
                Name = "Open shifts",
                Sub = open + " to fill",
                OpenSeats = true,
                Bars = Bars(dateOnly, seats, staffCtx),
                Hours = open.ToString(CultureInfo.InvariantCulture),
            });
        }

        foreach (var p in people)
        {
            var key = "p" + p.Id.ToString(CultureInfo.InvariantCulture);
            // Inert people get a row with no bars and no hours, and the Row defaults leave Hours
            // as "" rather than the dash.
            if (p.Inert)
            {
                // Shown by name only, so the lock is visible rather than implied.
                rows.Add(new Row { Key = key, Name = p.Name, Sub = "Not shown · same rank or higher",
                    PersonId = p.Id, IsClient = p.IsClient, Inert = true });
                continue;
            }
            var side = SideFor(p, ctx);
            var theirs = VisitsOf(p, visits);
            // Hours are summed in the person's own side view, so a client row never takes a
            // colleague's section.
            double HoursOnDay(DateTime x) => theirs.Sum(v => HoursOn(x, v, side));
            rows.Add(new Row
            {
                Key = key,
                Name = p.Name,
                Sub = SubOf(p),
                PersonId = p.Id,
                IsClient = p.IsClient,
                Shared = p.Shared,
                Bars = Bars(dateOnly, theirs, side),
                Hours = HoursText(HoursOnDay(dateOnly)),
                Week = weekFrom is { } monday
                    ? "Week " + HoursText(Enumerable.Range(0, Math.Max(0, (dateOnly - monday.Date).Days) + 1)
                        .Sum(i => HoursOnDay(monday.Date.AddDays(i))))
                    : null,
            });
        }

        return rows;
    }

    /// <summary>Whose view a row is cut for — staff see the staff side, a client only their own part.</summary>
    public static RosterContext SideFor(Person p, RosterContext ctx) => p.IsClient
        ? ctx with { Side = RosterSide.Client, ClientId = p.Id }
        : ctx with { Side = RosterSide.Staff, ClientId = null };

    /// <summary>The visits a person appears on — staff as the worker, clients on the visit's client list.</summary>
    public static IReadOnlyList<LayoutVisit> VisitsOf(Person p, IEnumerable<LayoutVisit> visits) => p.IsClient
        ? visits.Where(v => v.Clients.Any(c => c.Id == p.Id)).ToList()
        : visits.Where(v => v.WorkerId == (int?)p.Id).ToList();

    private static IReadOnlyList<Bar> Bars(DateTime day, IReadOnlyList<LayoutVisit> visits, RosterContext ctx) =>
        RosterGroups.Fold(day, visits, ctx, false)
            .Select(i =>
            {
                var (left, width) = Span(i.Start, i.End);
                return new Bar(i.Content, RosterCardModel.BarFace(i.Content), left, width);
            })
            .ToList();

    /// <summary>A day's total on one row, for the side it is viewed from.
    ///
    /// In a side's view — not the whole shift: a client sees only their own section run, so summing the
    /// shift would put a colleague's hours on their row.</summary>
    public static double HoursOn(DateTime day, LayoutVisit v, RosterContext ctx)
    {
        // Only the start date is checked, so a visit crossing midnight counts all its hours on the
        // day it starts and none on the next. Bars, by contrast, are cut into days.
        if (v.Phase == VisitPhase.Removed || v.Start.Date != day.Date || RosterWidth.ClientToldCancelled(v, ctx))
            return 0;
        if (ctx.Side == RosterSide.Client)
        {
            var theirs = RosterCardModel.DrawnClient(v, ctx);
            // A cancellation on the whole visit or on the client's own section both zero the
            // hours. Where the section has no times of its own, it takes the visit's.
            return theirs is null || LayoutVisit.IsCancellation(v.Outcome) ||
                   LayoutVisit.IsCancellation(theirs.Outcome)
                ? 0
                : ((theirs.End ?? v.End) - (theirs.Start ?? v.Start)).TotalHours;
        }
        // The staff side counts the whole shift unless every part is cancelled.
        return v.AllCancelled ? 0 : (v.End - v.Start).TotalHours;
    }

    /// <summary>A total as text, rounded to a tenth of an hour, or a dash where there is none.</summary>
    public static string HoursText(double h) => !(h > 1e-6)
        ? "–"
        : (Math.Round(h * 10, MidpointRounding.AwayFromZero) / 10).ToString("0.0", RosterView.En) + " h";

    /// <summary>What the month grid's column heads say: a two-letter weekday and the day of the month.</summary>
    public sealed record MonthHead(DateTime Date, string Weekday, int Day, bool Weekend, bool Today);

    public static IReadOnlyList<MonthHead> MonthHeads(DateTime anchor, DateTime today) =>
        RosterView.MonthDates(anchor)
            .Select(d => new MonthHead(d, d.ToString("ddd", RosterView.En)[..2], d.Day, IsWeekend(d), d == today.Date))
            .ToList();

    /// <summary>What a month cell stands for, shown as letters rather than colour bars.</summary>
    public enum MonthMark { None, Leave, Unavailable, LeaveAsked }

    public sealed record MonthCell(DateTime Date, string Label, MonthMark Mark,
        bool Zero, bool Weekend, bool Today, string Tip)
    {
        /// <summary>
        /// Stable string keys for the mark, independent of enum names; "0" stands for no mark.
        /// </summary>
        public string MarkKey => Mark switch
        {
            MonthMark.Leave => "1",
            MonthMark.Unavailable => "2",
            MonthMark.LeaveAsked => "3",
            _ => "0",
        };
    }

    public sealed record MonthRow(string Key, string Name, string Sub, bool OpenSeats,
        IReadOnlyList<MonthCell> Cells, string Total);

    /// <summary>The people's rows for the whole month, on one side of the roster.
    ///
    /// Reuses <see cref="HoursOn"/> rather than writing a second rule for what counts, so a day's number on the
    /// timesheet and the month grid can never disagree about cancelled visits.</summary>
    public static IReadOnlyList<MonthRow> Month(DateTime anchor, IReadOnlyList<Person> people,
        IReadOnlyList<LayoutVisit> visits, IReadOnlyList<LayoutZone> zones, RosterContext ctx)
    {
        var dates = RosterView.MonthDates(anchor);
        var today = ctx.Now.Date;
        var rows = new List<MonthRow>();

        // Open seats first, as the day view does.
        var seats = visits.Where(v => v.IsOpen).ToList();
        // Computed once per date because both the cells and the row's total text read it.
        var seatCounts = dates.Select(d => RosterGeometry.PiecesOn(d, seats).Count).ToList();
        if (seatCounts.Any(n => n > 0))
        {
            var staffSide = ctx with { Side = RosterSide.Staff, ClientId = null };
            rows.Add(new MonthRow("open", "Open shifts", seatCounts.Sum() + " to fill", true,
                dates.Select((d, i) => new MonthCell(d, seatCounts[i] > 0 ? seatCounts[i].ToString(CultureInfo.InvariantCulture) : "·",
                    MonthMark.None, seatCounts[i] == 0, IsWeekend(d), d == today, d.ToString("ddd d MMM", RosterView.En) + " · " + seatCounts[i] + " open shifts")).ToList(),
                HoursText(dates.Sum(d => seats.Sum(v => HoursOn(d, v, staffSide))))));
        }

        foreach (var p in people)
        {
            var key = "p" + p.Id.ToString(CultureInfo.InvariantCulture);
            var sub = p.Inert ? "Not shown · same rank or higher" : SubOf(p);
            if (p.Inert)
            {
                rows.Add(new MonthRow(key, p.Name, sub, false,
                    dates.Select(d => new MonthCell(d, "", MonthMark.None, true, IsWeekend(d), d == today, "")).ToList(), ""));
                continue;
            }
            var side = SideFor(p, ctx);
            var theirs = VisitsOf(p, visits);
            var cells = dates.Select(d =>
            {
                var hours = theirs.Sum(v => HoursOn(d, v, side));
                // Clients have no leave or availability zones, so they get no bands and their
                // cells show only hours.
                var bands = p.IsClient ? Array.Empty<RosterZones.Band>() : RosterZones.On(d, p.Id, false, zones);
                return Cell(d, hours, bands, today);
            }).ToList();
            rows.Add(new MonthRow(key, p.Name, sub, false, cells,
                HoursText(dates.Sum(d => theirs.Sum(v => HoursOn(d, v, side))))));
        }

        return rows;
    }

    /// <summary>What one member's day cell shows.
    ///
    /// Requested leave comes first, then decided leave, then unavailability. Unavailability on a day that
    /// also has hours is not marked, so the hours still show.</summary>
    public static MonthCell Cell(DateTime date, double hours, IReadOnlyList<RosterZones.Band> bands, DateTime today)
    {
        // Only whole-day bands mark a cell. Part-day bands only reach the tip, and only when
        // nothing is marked.
        var leave = bands.FirstOrDefault(b => b.Zone.Kind == ZoneKind.Leave && b.WholeDay);
        // Requested leave is looked for only when no decided leave exists, so decided leave wins
        // even though requested leave is tested first below.
        var leaveAsked = leave is null
            ? bands.FirstOrDefault(b => b.Zone.Kind == ZoneKind.LeaveAsked && b.WholeDay) : null;
        var unavailable = bands.FirstOrDefault(b => b.Zone.Kind == ZoneKind.Unavailable && b.WholeDay);
        var (mark, label, note) = leaveAsked is not null
            ? (MonthMark.LeaveAsked, Letters(leaveAsked.Zone), leaveAsked.Zone.Label + " · requested, not decided")
            : leave is not null
            ? (MonthMark.Leave, Letters(leave.Zone), leave.Zone.Label + (leave.Zone.CancelAsked ? " · cancellation requested" : ""))
            : unavailable is not null
                ? (MonthMark.Unavailable, "–", "Unavailable")
                : (MonthMark.None, null, bands.Count > 0
                    ? string.Join(" · ", bands.Select(b => b.Label))
                    : null);

        var hasHours = hours > 1e-6;
        if (mark == MonthMark.Unavailable && hasHours)
            mark = MonthMark.None; // unavailability with hours on it is reported, not styled as a booking
        var marked = mark != MonthMark.None;
        // label is non-null whenever mark is not None, since every marked branch above sets it.
        var text = marked ? label! : hasHours
            ? (Math.Round(hours * 10, MidpointRounding.AwayFromZero) / 10).ToString("0.#", RosterView.En)
            : "·";

        var tip = date.ToString("ddd d MMM", RosterView.En) + " · "
            + (hasHours ? RosterView.HoursText(hours) : marked ? "" : "Nothing rostered") + (note == null ? "" : (hasHours || !marked ? " · " : "") + note);
        return new MonthCell(date.Date, text, mark, !hasHours, IsWeekend(date), date.Date == today.Date, tip);
    }

    /// <summary>
    /// Order of choice: the zone's own abbreviation, then a known leave name, then the first two
    /// letters of the trimmed label in upper case. A label shorter than two characters is used
    /// whole.
    /// </summary>
    private static string Letters(LayoutZone z) =>
        !string.IsNullOrWhiteSpace(z.Abbreviation) ? z.Abbreviation!
            : KnownLetters.TryGetValue(z.Label.Trim(), out var known) ? known
            : z.Label.Trim().Length >= 2 ? z.Label.Trim()[..2].ToUpperInvariant()
            : z.Label.Trim().ToUpperInvariant();

    /// <summary>
    /// Matched case-insensitively against the trimmed label.
    /// </summary>
    private static readonly Dictionary<string, string> KnownLetters = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Annual leave"] = "AL", ["Sick leave"] = "SL", ["Alternative leave"] = "ALT",
        ["Bereavement leave"] = "BL", ["Parental leave"] = "PL", ["Unpaid leave"] = "UL",
    };

    private static bool IsWeekend(DateTime d) => d.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;
}
