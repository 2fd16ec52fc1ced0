using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The named driver routes a roster screen draws as one short day bar each,
/// and the printed copy draws as table rows: the same rows, the same time
/// scale, and the same picture.
/// </summary>
public static class TimelineRoute
{
    /// <remarks>Event, Travel (the run row pointing back), LeaveRow and Gap are the names the day
    /// chart paints them under.</remarks>
    public enum RowKind
    {
        Home, Leg, Visit, Shift, Continues, Ghost, Away, Space,
        Event = Visit, Travel = Continues, LeaveRow = Away, Gap = Space,
    }

    /// <summary>One row of a day bar: its role, what it renders, and, where it
    /// is a live node, where it sits on the day in percent, so the row is placed
    /// by the same scale as the table above it.</summary>
    public sealed record Row(RowKind Kind)
    {
        public bool First { get; init; }
        public bool Last { get; init; }
        public DayChain.Node Node { get; init; }
        public string? Key { get; init; }
        public IReadOnlyList<string> Keys { get; init; } = Array.Empty<string>();
        public ApptShiftDetailDto? Visit { get; init; }
        public ApptShiftCardDto? Ghost { get; init; }
        public ApptAbsenceDto? Away { get; init; }
        public ApptShiftCardDto? Shift { get; init; }
        public ApptLegDto? Leg { get; init; }
        public string? To { get; init; }
        public bool ToHome { get; init; }
        public string? Time { get; init; }
        public string? Title { get; init; }
        public string? Line { get; init; }
        public bool Here { get; init; }
        public bool Grow { get; init; }
        public double? From { get; init; }
        public double? Until { get; init; }
    }

    /// <summary>One named driver's day bar: its rows, the headline count,
    /// the kilometre line, and the empty-day flag, plus the two facts the
    /// printed sheet's day banner needs.
    /// </summary>
    public sealed record Day(DateTime Date, IReadOnlyList<Row> Rows, string? HereTip, string Count,
        string KmLine, bool KmPending, string? TravelLine, bool TravelWarn, bool WholeDayAway, bool Empty);

    /// <summary>A stretch of spare time between two stops, and when the later one could have started.</summary>
    public sealed record Spare(DateTime From, DateTime To, int Minutes, DateTime CouldStart, string Label);

    private sealed record Item(DateTime At, int Order, ApptShiftDetailDto? Shift,
        ApptShiftCardDto? Ghost, ApptAbsenceDto? Away);

    /// <summary>
    /// One driver, one calendar day, as the same row sequence the screen's
    /// day bar and the print's table share: Home / each visit or group head
    /// and its leg / the leg home / Home; a whole-day absence wins instead of
    /// the home rows; the "back about" time shows only on a closed day.
    /// <paramref name="titleOf"/> prints a card's visit or group title;
    /// <paramref name="continuous"/> shows a run begun on an earlier day as one
    /// "continues" row; <paramref name="fill"/> is the print's wider bar.
    /// </summary>
    public static Day Build(ApptReviewDayDto day, DateTime now, bool fill, bool continuous,
        IReadOnlyDictionary<int, ApptKindDto> kinds, Func<ApptShiftCardDto, string> titleOf)
    {
        DateTime d0 = day.Date.Date;
        DateTime d1 = d0.AddDays(1);

        List<ApptAbsenceDto> absences = day.Absences.Where(a => a.Zone is
            AbsenceZone.Leave or AbsenceZone.LeaveAsked && a.Start < d1 && a.End > d0).ToList();
        // A whole-day absence must cover from no later than 06:00, where the strip begins, to at
        // least next midnight. Only the first such absence wins; any other absence is still drawn
        // as its own row.
        ApptAbsenceDto? whole = absences.FirstOrDefault(a => a.Start <= d0.AddHours(6) && a.End >= d1);

        List<ApptLegDto> legs = day.Legs.Where(l => l.Kind == JourneyRules.LegKind.Travel).ToList();
        // A day ending inside a group has no leg home and, below, no closing Home row.
        ApptLegDto? legHome = day.EndsInsideGroup ? null : legs.LastOrDefault(l => l.ToHome);
        // Only the first leg per key is kept as the leg into that stop.
        Dictionary<string, ApptLegDto> legIn = legs.Where(l => !l.ToHome).GroupBy(l => l.Key)
            .ToDictionary(g => g.Key, g => g.First());
        var midHome = legs.Where(l => l.ToHome && l != legHome).ToLookup(l => l.Key);

        // An OpensInsideGroup day's first row is the joined shift, not the step
        // home, which the group's start lifts off: showing that leg as well was
        // a second row for one drive, indistinguishable from recording it twice.
        string? firstStopKey = day.Shifts.FirstOrDefault(s => s.IsStop)?.Card.Key;

        var rows = new List<Row>();

        void StopRows(ApptShiftDetailDto stop)
        {
            // The first stop of a day opened inside a group gets no leg rows, so the one drive is
            // not listed twice.
            if (!stop.IsStop || (day.OpensInsideGroup && stop.Card.Key == firstStopKey)) return;
            // A stop can have several mid-day legs home. They are shown before the leg into the
            // stop because they happen before it.
            foreach (ApptLegDto l in midHome[stop.Card.Key])
                rows.Add(new Row(RowKind.Leg) { Key = stop.Card.Key, To = "Home", ToHome = true, Leg = l });
            if (legIn.TryGetValue(stop.Card.Key, out ApptLegDto? l2))
                rows.Add(new Row(RowKind.Leg) { Key = stop.Card.Key, To = titleOf(stop.Card), Leg = l2 });
        }

        // Order 0 puts an absence before a shift or ghost that starts at the same minute. An
        // absence begun on an earlier day is placed at midnight so it sorts first.
        var items = day.Shifts.Select(s => new Item(s.Card.Start, 1, s, null, null))
            .Concat(day.Ghosts.Select(g => new Item(g.Start, 1, null, g, null)))
            .Concat(absences.Where(a => a != whole).Select(a => new Item(a.Start < d0 ? d0 : a.Start, 0, null, null, a)))
            .OrderBy(x => x.At).ThenBy(x => x.Order).ToList();

        if (whole is not null)
            rows.Add(new Row(RowKind.Away) { First = true, Away = whole, Node = DayChain.Node.Leave, Time = "All day" });
        else if (!day.OpensInsideGroup)
        {
            DateTime? leftHome = day.LeftHomeAt;
            DateTime box = d0;
            // With no recorded departure, the opening Home node sits at 06:00, which is 0 on the
            // strip.
            double atHome = Pct(box, leftHome ?? d0.AddHours(6));
            rows.Add(new Row(RowKind.Home) { First = true, Node = DayChain.Node.Home, Time = leftHome is { } left ? $"left about {TimelineList.ClockOn(left, d0)}" : null, From = atHome, Until = atHome });
        }
        // A shift whose visits were joined into one at build time draws once, at its
        // arrival step only: the departure step and the groups section list the rest.

        var groupsDrawn = new HashSet<int>();
        foreach (Item it in items)
        {
            if (it.Away is { } away)
            {
                DateTime aw0 = away.Start < d0 ? d0 : away.Start;
                DateTime aw1 = away.End > d1 ? d1 : away.End;
                rows.Add(new Row(RowKind.Away) { Away = away, Node = DayChain.Node.Leave,
                    Time = RosterView.Span(aw0, aw1), From = Pct(d0, aw0), Until = Pct(d0, aw1) });
            }
            else if (it.Ghost is { } ghost)
            {
                rows.Add(new Row(RowKind.Ghost) { Ghost = ghost, Key = ghost.Key, Keys = [ghost.Key],
                    Node = DayChain.Node.Ghost, From = Pct(d0, ghost.Start), Until = Pct(d0, ghost.End) });
            }
            else
            {
                ApptShiftDetailDto s = it.Shift!;
                if (TimelineShift.JoinedGroup(s.Card) is { } group)
                {
                    // Every member of a joined group is an item, but Add returns false after the
                    // first one, so a group draws once however many members fall on the day.
                    if (!groupsDrawn.Add(group)) continue;
                    List<ApptShiftDetailDto> members = TimelineShift.Members(day, group);
                    // Only members starting on this calendar day count as its visits. A group
                    // wholly from an earlier day leaves visits empty, and the row falls back to
                    // the triggering shift's key and times.
                    List<ApptShiftDetailDto> visits = members.Where(m => m.Card.Start.Date == d0).ToList();
                    ApptShiftDetailDto? stop = visits.FirstOrDefault(m => m.IsStop);
                    if (stop is not null) StopRows(stop);

                    // A run begun on an earlier day shows here as one row pointing
                    // back to where it is drawn.
                    if (continuous && members[0].Card.Start.Date is var gs && gs < d0)
                    {
                        ApptShiftCardDto firstMember = members[0].Card;
                        ApptShiftCardDto lastMember = members[^1].Card;
                        rows.Add(new Row(RowKind.Continues)
                        {
                            Key = visits.FirstOrDefault()?.Card.Key ?? s.Card.Key,
                            Keys = members.Select(m => m.Card.Key).ToList(),
                            Title = "↑ " + titleOf(firstMember) + " · joined shift continues",
                            Line = "from " + firstMember.Start.ToString("ddd d MMM", RosterView.En) + " " + RosterView.Clock(firstMember.Start)
                                + " until " + RosterView.Clock(lastMember.End) + " · shown above",
                        });
                        continue;
                    }

                    rows.Add(new Row(RowKind.Shift) { Shift = s.Card, Key = visits.FirstOrDefault()?.Card.Key ?? s.Card.Key,
                        Keys = members.Select(m => m.Card.Key).ToList(),
                        Node = visits.Any(m => m.Card.AwaitsReview) ? DayChain.Node.Review : stop is not null ? DayChain.Node.Arrive : DayChain.Node.Client,
                        From = Pct(d0, visits.FirstOrDefault()?.Card.Start ?? s.Card.Start), Until = Pct(d0, Clip(visits.LastOrDefault()?.Card.End ?? s.Card.End, d1)) });
                }
                else
                {
                    StopRows(s);
                    if (TimelineShift.IsShared(s.Card))
                        rows.Add(new Row(RowKind.Shift) { Shift = s.Card, Key = s.Card.Key, Keys = [s.Card.Key],
                            Node = s.Card.AwaitsReview ? DayChain.Node.Review : s.IsStop ? DayChain.Node.Arrive : DayChain.Node.Client,
                            From = Pct(d0, s.Card.Start), Until = Pct(d0, Clip(s.Card.End, d1)) });
                    else
                        rows.Add(new Row(RowKind.Visit) { Visit = s, Key = s.Card.Key, Keys = [s.Card.Key],
                            Node = s.Card.AwaitsReview ? DayChain.Node.Review : s.IsStop ? DayChain.Node.Arrive : DayChain.Node.Client,
                            From = Pct(d0, s.Card.Start), Until = Pct(d0, Clip(s.Card.End, d1)) });
                }
            }
        }

        if (legHome is not null) rows.Add(new Row(RowKind.Leg) { Key = legHome.Key, To = "Home", ToHome = true, Leg = legHome });

        if (whole is null && !day.EndsInsideGroup)
        {
            // The "back about" time is offered only once the day is closed. An open day puts the
            // closing node at 23:00, about 94.444 on the strip.
            DateTime? backHome = day.Closed ? day.BackHomeAt : null;
            DateTime box = d0;
            double atHome = Pct(box, backHome ?? d0.AddHours(23));
            rows.Add(new Row(RowKind.Home) { Last = true, Node = DayChain.Node.Home, Time = backHome is { } back ? $"back about {TimelineList.ClockOn(back, d0)}" : null, From = atHome, Until = atHome });
        }

        bool empty = day.Shifts.Count == 0 && day.Ghosts.Count == 0 && absences.Count == 0;
        // A day with nothing on it still has an opening and a closing Home row. The closing one is
        // dropped and the remaining row becomes both First and Last.
        if (empty && rows.Count == 2) { rows.RemoveAt(1); rows[0] = rows[0] with { Last = true }; }
        // Covers a whole-day absence, or a group-bounded day, that leaves a single row.
        if (rows.Count == 1) rows[0] = rows[0] with { First = true, Last = true };

        List<ApptShiftDetailDto> stops = day.Shifts.Where(s => s.IsStop).ToList();
        string? herePin = MarkHere(rows, stops, d0, now, whole is not null, titleOf);

        if (fill)
        {
            // On the print's wider bar, existing legs take the slack. With no legs, a spacer goes
            // before the last row, but only when that row is a Home or leg end, so a bar ending in
            // a visit or absence is not stretched after it.
            if (rows.Any(r => r.Kind == RowKind.Leg))
            {
                for (int n = 0; n < rows.Count; n++)
                    if (rows[n].Kind == RowKind.Leg) rows[n] = rows[n] with { Grow = true };
            }
            else if (rows.Count > 1 && rows[^1].Kind is not (RowKind.Away or RowKind.Shift or RowKind.Visit or RowKind.Ghost or RowKind.Continues))
                rows.Insert(rows.Count - 1, new Row(RowKind.Space) { Grow = true });
        }

        int shown = day.Shifts.Count;
        // A whole-day absence headlines with its own label, not a shift count, even if shifts
        // exist.
        string count = whole is not null ? whole.Label
            : shown == 1 ? "1 shift" : shown == 0 ? "No shifts" : shown + " shifts";
        var (kmw, kmPending) = KmLine(day, stops.Count);
        var (travel, travelWarn) = DayChain.TravelLine(legs);
        return new Day(d0, rows, herePin, count, kmw, kmPending, travel, travelWarn, whole is not null, empty);
    }

    public static (string Line, bool Pending) KmLine(ApptReviewDayDto day, int stops)
    {
        if (stops == 0) return ("No km", false);

        // Km is derived only from Travel legs here, so a Breakdown leg never counts as driven;
        // breakdown distance appears only as the "extra" figure below.
        var legs = day.Legs.Where(l => l.Kind == JourneyRules.LegKind.Travel).ToList();
        if (!day.Closed)
            return ("Km waits for the day to close" + (day.ClosesAt is { } a ? " at " + RosterView.Clock(a) : ""), true);
        // Order matters: a day with no stops says "No km" even when open, and an open day waits
        // for closing before any routing question is asked. "Not routed" needs every leg to be a
        // Travel leg with no Km; one other kind of leg, such as a Breakdown, lets the figures
        // print.
        if (day.Legs.Count == 0 || (legs.All(l => l.Km is null) && legs.Count == day.Legs.Count))
            return ("Km not routed yet", true);

        // Example: legs of 12.0 and 8.5 km, with a 12.0 home deduction, read "20.5 km driven · −
        // 12.0 km home legs · … paid". The paid figure is the engines' NetKm over every leg, not
        // driven minus home, so it is never recomputed here.
        decimal driven = legs.Sum(l => l.Km ?? 0);
        decimal home = legs.Where(l => l.Policy == WorkKmPolicy.DeductHomeLeg).Sum(l => l.DeductionKm);
        decimal extra = day.Legs.Where(l => l.Kind == JourneyRules.LegKind.Breakdown).Sum(l => l.NetKm);
        decimal paid = day.Legs.Sum(l => l.NetKm);
        string routed = legs.Any(l => l.Estimated) ? " · some legs estimated" : "";

        return (Km(driven) + " driven · − " + Km(home) + " home legs"
            + (extra > 0 ? " · + " + Km(extra) + " extra" : "")
            + " · " + Km(paid) + " paid" + routed, false);
    }

    /// <summary>
    /// A leg's two concrete cells. Pool-car legs carry no personal mileage,
    /// so this readback must not print a paid-km figure the engine zeroed.
    /// </summary>
    public static DayChain.LegText LegWords(ApptLegDto leg, string to, bool hasHome, int capMinutes)
    {
        DayChain.LegText words = DayChain.Words(leg, to, hasHome, capMinutes);
        // Only pool-car legs lose the km figures. A drive of zero or unknown minutes keeps the
        // original drive wording.
        if (!leg.PoolCar) return words;
        // A pool car is free to drive: no paid-km figure, line, or deduction.
        return words with
        {
            Km = null, Net = null,
            Less = "Pool car · no personal mileage",
            Drive = leg.DriveMinutes is { } drive and > 0 ? $"{drive} min drive" : words.Drive,
        };
    }

    /// <summary>
    /// The manual action's question-word tag, or a plain state word once nothing is
    /// left to decide.
    /// </summary>
    public static (string? Tag, string Tone) Tag(ApptShiftDetailDto s, DateTime now)
    {
        ApptShiftCardDto x = s.Card;

        // Checks run in order: a review first, then not attended, then timing. A card awaiting
        // review never reads "Planned" or "On now".
        if (x.AwaitsReview)
            return (s.Module is not null ? "Sign-off" : "Review", "warn");
        if (DayChain.NotThere(x))
            return (IsCancellation(x) ? "Cancelled" : RosterView.Short(RosterView.OutcomeWords(x) ?? "Not there"), "");

        // Not yet happened.
        if (x.Start > now) return ("Planned", "");

        // Under way and not decided yet: the card is on, the questions are waiting.
        if (x.End > now) return ("On now", "");

        // Past its end: decided and done, or not yet asked.
        if (x.State is ShiftState.Approved || x.Auto)
            return x.Fenced
                ? ("Closed", "")
                : x.Auto && x.State is not ShiftState.Approved ? ("Auto", "ok")
                : ("Approved", "ok");

        // Null means the shift is past its end and still neither approved nor auto-settled.
        return (null, "");
    }

    private static bool LeftEarly(ApptShiftCardDto c)
        => c.Outcome == VisitOutcome.EarlyEnd
           || (c.Clients.Any(v => v.Outcome == VisitOutcome.EarlyEnd) && c.Clients.All(v => v.Outcome != VisitOutcome.Attended));

    /// <summary>
    /// Why the worker is there, with the public-holiday word in front when the
    /// shift has one. Null on an ordinary visit.
    /// </summary>
    public static (string Fact, bool Warn)? Fact(ApptShiftDetailDto s, int workerId, DateTime now)
    {
        (string, bool)? got = FactOf(s, workerId, now);
        string? holiday = HolidayWord(s.Card);
        if (holiday is null)
            return got;
        // The holiday word replaces "Not started" rather than joining it, and the combined fact
        // carries no warning then.
        return got is { } f && f.Item1 != "Not started"
            ? ($"{holiday} · {f.Item1}", f.Item2)
            : (holiday, false);
    }

    /// <summary>The public-holiday leg of <see cref="Fact"/>: stated once, never twice for one shift.</summary>
    public static string? HolidayWord(ApptShiftCardDto c) => c.Holiday switch
    {
        HolidayDecision.Paid => "Public holiday taken",
        _ => null
    };

    private static (string, bool)? FactOf(ApptShiftDetailDto s, int workerId, DateTime now)
    {
        ApptShiftCardDto x = s.Card;
        string why = string.IsNullOrEmpty(s.OutcomeWhy?.Reason) ? "" : $" · {s.OutcomeWhy!.Reason}";
        // A stop recorded as not attended warns until the shift is approved.
        if (DayChain.NotThere(x) && s.IsStop)
            return ((RosterView.OutcomeWords(x) ?? "Did not go") + why + " · checked in anyway", x.State is not ShiftState.Approved);
        if (DayChain.NotThere(x))
            return ((RosterView.OutcomeWords(x) ?? "Did not go") + why + " · not a stop", false);
        if (x.Start > now) return ("Not started", false);

        if (x.AwaitsReview && !s.IsStop)
            return ("No check-in or check-out · no km until what happened is picked", true);

        if (x.AwaitsReview && ShiftRoutines.FirstAndMore(s) is { } first) return (first, true);

        DateTime? cut = RosterView.EndedEarlyCut(x, s.Attendance?.OutAt);
        // An early cut is reported only when it falls before the rostered end. The remainder is
        // rounded to whole minutes.
        if (cut is { } c && c < x.End)
            return ($"{(LeftEarly(x) ? "Left early " : "Ended early ")}{RosterView.Clock(c)}{why} · remainder {DayChain.Minutes((int)Math.Round((x.End - c).TotalMinutes))}", false);

        if (RosterView.OutcomeWords(x) is { } settled)
            return (settled + why + (s.Attendance?.InAt is { } inAt ? $" · in {RosterView.Clock(inAt)}" : ""), false);

        if (x.VacatedWorkerId is { } v && v != workerId && x.VacatedWorkerName is { } vn)
            return ("Covering for " + vn, false);

        return null;
    }

    /// <summary>The shift's check-in and check-out cells: with no GPS shown their
    /// sub lines are dropped, and a check-in far from the place says how far.</summary>
    public static (DayChain.Cell In, DayChain.Cell Out) Cells(ApptShiftDetailDto s, string kindName, DateTime now)
    {
        (DayChain.Cell inCell, DayChain.Cell outCell) = DayChain.Cells(s, kindName, now);
        // With GPS hidden, no distance words are added either.
        if (s.Attendance is { GpsShown: false })
            return (inCell with { Sub = null }, outCell with { Sub = null });
        AttendanceVerdicts.Verdict verdicts = AttendanceVerdicts.Of(s.Attendance, s.Card.Start, s.Card.End);
        return (Over(inCell, verdicts.InFar, verdicts.FarMetres), Over(outCell, verdicts.OutFar, verdicts.FarMetres));
    }

    /// <summary>
    /// The day's unavailability shown once, across the top of the timeline,
    /// each absence in its own zone kind.
    /// </summary>
    public static IReadOnlyList<RosterZones.Band> Zones(ApptReviewDayDto day)
        => RosterZones.On(day.Date, day.WorkerId, false, day.Absences.Where(a => !a.IsClient).Select(a =>
            LayoutVisits.FromAbsence(a) with { Kind = ZoneOf(a) }));

    /// <summary>Where one zone band sits on the day strip: its percentages
    /// start and width, so the reviewer's strip places a zone exactly where
    /// the floor's does.</summary>
    public static (double At, double Width) BandPlace(DateTime day, RosterZones.Band b)
    {
        double at = Pct(day, day.Date.AddMinutes(b.Start));
        // A zero- or near-zero-length band still gets 0.5 percent of width so it stays visible.
        // Example: 12:00 to 12:00 sits at 33.333 with width 0.5.
        return (at, Math.Max(0.5, Pct(day, day.Date.AddMinutes(b.End)) - at));
    }

    /// <summary>
    /// The headline a strip drawn for a joined shift carries: the shared title, not
    /// one person's name; ordinary shifts pass unchanged.
    /// </summary>
    public static (string Title, string Tip) StripTitle(RosterView.Card card)
    {
        ApptShiftCardDto c = card.Shift;
        // A single-client shift keeps its own title and tip.
        if (c.Clients.Count < 2) return (card.Title, card.Tip);

        string shared = ReviewList.SharedTitle(c);
        // The tip is rewritten only when it begins with the card's title, so the shared title
        // replaces exactly that prefix.
        string tip = card.Tip.StartsWith(card.Title, StringComparison.Ordinal)
            ? shared + card.Tip[card.Title.Length..]
            : card.Tip;
        return (shared, tip);
    }

    /// <summary>
    /// The tag a strip drawn for a shift wears: a clash, an open shift, a
    /// cancellation, a review, a miss, or that it is on now.
    /// </summary>
    public static (string? Tag, string Tone) StripTag(ApptShiftCardDto c, ApptShiftDetailDto? s, DateTime now)
    {
        // The first matching state wins: a clash outranks an open shift, which outranks every
        // attendance state.
        if (c.Clash) return ("Clash", "err");
        if (c.OpenLapsed) return (OpenShiftCause.Word(c.OpenWhy, c.VacatedWorkerName, c.WorkerName), "");
        if (c.WorkerId is null) return ("Open shift", "");
        if (DayChain.NotThere(c)) return (RosterView.Short(RosterView.OutcomeWords(c) ?? "Not there"), "");
        if (c.AwaitsReview) return (s?.Module is not null ? "Sign-off" : "Review", "warn");
        if (c.Missed) return ("Missed", "err");
        return c.Start <= now && c.End > now ? ("On now", "") : (null, "");
    }

    /// <summary>
    /// Each paid stretch of touring as a blue band on the day: from home before the
    /// first stop, from each stop back home, or gap by gap between stops. A drive
    /// with no minutes has no band.
    /// </summary>
    public static List<DayChain.Band> Bands(ApptReviewDayDto day)
    {
        List<DayChain.Band> bands = [];
        // Keys must be unique here, because ToDictionary throws on a repeated key.
        Dictionary<string, ApptShiftDetailDto> stops = day.Shifts.ToDictionary(s => s.Card.Key);
        List<ApptLegDto> travel = day.Legs.Where(l => l.Kind == JourneyRules.LegKind.Travel).ToList();
        ApptLegDto? home = travel.LastOrDefault(l => l.ToHome);

        foreach (ApptLegDto leg in travel)
        {
            if (leg.DriveMinutes is not > 0 || !stops.TryGetValue(leg.Key, out ApptShiftDetailDto? s)) continue;

            bool driven = leg.FromHome || leg.ToHome;
            // Legs to or from home are paid by drive minutes. Between stops, travel minutes are
            // paid unless they are zero or less, in which case the drive minutes are used.
            int paid = driven || leg.TravelMinutes <= 0 ? leg.DriveMinutes ?? 0 : leg.TravelMinutes;

            string what = driven ? $"{leg.DriveMinutes} min drive"
                : leg.TravelOn ? $"{DayChain.Minutes(leg.TravelMinutes)} travel"
                : $"{DayChain.Minutes(leg.TravelMinutes)} travel · not paid";

            if (ReferenceEquals(leg, home))
            {
                // The final leg home is drawn after the stop, starting at check-out if there is
                // one, otherwise at the rostered end.
                DateTime back = s.Attendance?.OutAt ?? s.Card.End;
                bands.Add(new DayChain.Band(back, back.AddMinutes(paid), what, true, false, false));
            }
            else if (leg.ToHome)
            {
                // A mid-day trip home is placed before the matching drive back out. Example: the
                // stop starts at 14:00 and the drive out is 20 min, so home is reached by 13:40,
                // and a 15 min paid leg home is drawn from 13:25 to 13:40.
                ApptLegDto? backward = travel.FirstOrDefault(x => x.Key == leg.Key && x.FromHome && !x.ToHome);
                int start = backward?.DriveMinutes ?? 0;
                DateTime midHome = s.Card.Start.AddMinutes(-start);
                bands.Add(new DayChain.Band(midHome.AddMinutes(-paid), midHome, what, true, false, false));
            }
            else
            {
                bands.Add(new DayChain.Band(s.Card.Start.AddMinutes(-paid), s.Card.Start, what, driven, leg.GapTooShort, !driven && !leg.TravelOn));
            }
        }

        return bands;
    }

    /// <summary>Spare time between stops where a shorter one would have fit, each as its
    /// own pale band. Nothing for a step from or to home: that is a rest before home
    /// rather than a gap one stop could have been moved into.</summary>
    /// <remarks>
    /// Skipped for a leg whose Key is in <paramref name="explained"/>.
    /// </remarks>
    public static List<Spare> Spares(ApptReviewDayDto day, IReadOnlySet<string>? explained = null)
    {
        List<Spare> spares = [];
        Dictionary<string, ApptShiftDetailDto> stops = day.Shifts.ToDictionary(s => s.Card.Key);

        foreach (ApptLegDto l in day.Legs.Where(l => l.Kind == JourneyRules.LegKind.Travel && !l.FromHome && !l.ToHome))
        {
            if (explained is not null && explained.Contains(l.Key)) continue;

            // A leg needs a known gap and a positive minimum gap, and its stop must be on this
            // day, before any spare time is measured.
            if (l.GapMinutes is not { } gap || l.MinimumGapMinutes <= 0 || !stops.TryGetValue(l.Key, out ApptShiftDetailDto? s)) continue;
            if (BookingRules.SpareMinutes(gap, l.TravelMinutes) is not { } spare) continue;

            DateTime to = s.Card.Start;
            // The later stop could have begun as early as the gap allowed above its minimum.
            // Example: at 11:00 with a 90 min gap and a 30 min minimum, it could start at 10:00.
            // The pale band runs from the gap's start (09:30) to where travel begins.
            DateTime couldStart = to.AddMinutes(-(gap - l.MinimumGapMinutes));
            spares.Add(new Spare(to.AddMinutes(-gap), to.AddMinutes(-l.TravelMinutes), spare, couldStart,
                              $"{DayChain.Minutes(spare)} spare · could start {RosterView.Clock(couldStart)}"));
        }

        return spares;
    }

    /// <summary>
    /// Show-or-hide variant: nothing at all when gaps are turned off for this day.
    /// </summary>
    public static List<Spare> Spares(ApptReviewDayDto day, bool shown, IReadOnlySet<string>? explained = null)
        => shown ? Spares(day, explained) : [];

    private static ZoneKind ZoneOf(ApptAbsenceDto a) => a.Zone switch
    {
        AbsenceZone.Leave => ZoneKind.Leave,
        AbsenceZone.LeaveAsked => ZoneKind.LeaveAsked,
        AbsenceZone.Lunch => ZoneKind.Lunch,
        AbsenceZone.Reserved => ZoneKind.Reserved,
        AbsenceZone.ClientAway => ZoneKind.ClientAway,
        AbsenceZone.Unavailable => ZoneKind.Unavailable,
        AbsenceZone.Available => ZoneKind.Available,
        AbsenceZone.CouldCover => ZoneKind.CouldCover,
        AbsenceZone.NotOffered => ZoneKind.NotOffered,
        _ => LayoutVisits.FromAbsence(a).Kind,
    };

    /// <summary>A time's place on the 06:00 to 24:00 strip, as a 0 to 100 percentage.</summary>
    public static double Pct(DateTime day, DateTime t)
        => Math.Round(Math.Clamp((t - day.Date.AddHours(6)).TotalMinutes / 1080 * 100, 0, 100), 3);

    /// <summary>
    /// Formatted with the invariant culture so the CSS always uses a dot decimal point. At most
    /// three places are kept, matching Pct's rounding.
    /// </summary>
    public static string Css(double pct) => pct.ToString("0.###", CultureInfo.InvariantCulture) + "%";

    /// <summary>The visit's distance in km, or null while the day is open and the
    /// route has not settled yet.</summary>
    public static string? KmChip(ApptReviewDayDto day, string key)
        => day.Closed && day.KmByStop.TryGetValue(key, out decimal km) ? Km(km) : null;

    /// <summary>
    /// Always one decimal place with a dot, for example "12.0 km".
    /// </summary>
    public static string Km(decimal km) => km.ToString("0.0", CultureInfo.InvariantCulture) + " km";

    /// <summary>
    /// Visit ends past midnight are cut to the day's end, so a bar never runs past 100.
    /// </summary>
    private static DateTime Clip(DateTime end, DateTime dayEnd) => end > dayEnd ? dayEnd : end;

    private static bool IsCancellation(ApptShiftCardDto c)
        => IsCancelled(c.Outcome) || (c.Clients.Count > 0 && c.Clients.All(v => IsCancelled(v.Outcome)));

    /// <summary>The over-distance sub line a failed verdict puts under its
    /// leg: said as distance, and nothing at all when no metres were earned.</summary>
    private static DayChain.Cell Over(DayChain.Cell cell, bool far, int? farMetres)
        => far && farMetres is not null && cell.Sub?.EndsWith("from the place", StringComparison.Ordinal) is true
            ? cell with { Sub = cell.Sub + AttendanceVerdicts.OverWords(farMetres) }
            : cell;

    /// <summary>
    /// Puts the marker on the row the worker is actually at or heading for. Inside a
    /// shift that is its row; between shifts it is the leg to the next one; before the
    /// first shift it is home, after the last it is home again. Null when the day has
    /// no row for where they are.
    /// </summary>
    private static string? MarkHere(List<Row> rows, List<ApptShiftDetailDto> stops, DateTime d0, DateTime now, bool wholeAway, Func<ApptShiftCardDto, string> titleOf)
    {
        // The marker is shown only on today's bar and never on a whole-day absence.
        if (d0 != now.Date || wholeAway || rows.Count == 0) return null;

        ApptShiftDetailDto? on = stops.FirstOrDefault(s => s.Card.Start <= now && s.Card.End > now);
        ApptShiftDetailDto? next = stops.FirstOrDefault(s => s.Card.Start > now);
        ApptShiftDetailDto? last = stops.LastOrDefault(s => s.Card.End <= now);

        string? tip = null;
        int at = -1;

        if (on is not null)
        {
            at = rows.FindIndex(r => r.Kind is RowKind.Visit or RowKind.Shift or RowKind.Continues && r.Keys.Contains(on.Card.Key));
            tip = $"With {titleOf(on.Card)} since {RosterView.Clock(on.Attendance?.InAt ?? on.Card.Start)}";
        }
        else if (next is not null && last is not null)
        {
            // Between two stops the marker prefers the leg into the next stop. Where that leg has
            // no row, it falls back to any row carrying the next stop's key. If neither is found,
            // no marker is set.
            at = rows.FindIndex(r => r.Kind == RowKind.Leg && !r.ToHome && r.Key == next.Card.Key);
            if (at < 0) at = rows.FindIndex(r => r.Keys.Contains(next.Card.Key));
            tip = $"Between shifts · next {titleOf(next.Card)} at {RosterView.Clock(next.Card.Start)}";
        }
        else if (next is not null)
        {
            // Before the first stop the marker sits on row 0, and after the last stop on the final
            // row, whatever kind those rows are.
            at = 0;
            tip = $"At home · first shift {RosterView.Clock(next.Card.Start)}";
        }
        else if (last is not null)
        {
            at = rows.Count - 1;
            tip = "Home";
        }

        if (at < 0) return null;
        rows[at] = rows[at] with { Here = true };
        return tip;
    }

    internal static bool IsCancelled(VisitOutcome? o)
        => o is VisitOutcome.ClientCancelled or VisitOutcome.StaffCancelled or VisitOutcome.OfficeCancelled;
}
