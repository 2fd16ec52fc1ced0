using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The day as a journey, and everything the screen says about it — pure, over the server's
/// walked DTO.
/// </summary>
public static class DayChain
{
    /// <summary>Zoom rungs. Auto picks 9 above eight visits.</summary>
    public static readonly int[] Zooms = [18, 9, 6];

    public enum RowKind { Home, Leg, Visit, Ghost, Away, Space }

    /// <summary>What the rail stone says.</summary>
    public enum Node
    {
        None, Home, Stop, Review, Ghost, Leave, Client,
        // other names the strip and the cards use: a stop reached, a visit that is not one,
        // a shift to review
        Arrive = Stop, Km = Stop, Work = Client, Warn = Review, Rev = Review,
    }

    /// <summary>One step down the page. The head and the tail are the home endpoints, and
    /// every leg sits just above the stop it reaches.</summary>
    public sealed record Row(RowKind Kind)
    {
        public bool First { get; init; }

        /// <summary>The closing endpoint.</summary>
        public bool Last { get; init; }
        public Node Node { get; init; }
        public string? Key { get; init; }

        public ApptShiftDetailDto? Visit { get; init; }
        public ApptShiftCardDto? Ghost { get; init; }
        public ApptAbsenceDto? Away { get; init; }
        public ApptLegDto? Leg { get; init; }
        public string? To { get; init; }
        public bool ToHome { get; init; }

        /// <summary>An endpoint's own line: "left about 08:10".</summary>
        public string? Time { get; init; }

        /// <summary>Where I am right now.</summary>
        public bool Here { get; init; }
        public bool Grow { get; init; }
    }

    /// <summary>Risk is a reading still to come on a running shift; Alert and Empty are other
    /// names of Warn and Muted.</summary>
    public enum CellTone { None, Warn, Muted, Risk, Alert = Warn, Empty = Muted }

    /// <summary>The chain, its tip, the words the figures slot into, and the net km per
    /// stop key.</summary>
    public sealed record Chain(
        List<Row> Rows, string? HereTip, string? Count, string? KmLine, bool KmPending,
        string? TravelLine, bool TravelWarn, bool WholeDayAway,
        IReadOnlyDictionary<string, decimal> KmByStop);

    public sealed record Cell(string Label, string Value, string? Sub, CellTone Tone);

    /// <summary>One shift's own check-in and check-out cells.</summary>
    public static (Cell In, Cell Out) Cells(ApptShiftDetailDto s, string kindName, DateTime now)
    {
        var started = s.Card.Start <= now;
        var d0 = s.Card.Start.Date;
        return (TimelineShift.ShiftCell(s, kindName, "Check-in", s.Attendance?.InAt, started, now, kindName, d0),
            TimelineShift.ShiftCell(s, kindName, "Check-out", s.Attendance?.OutAt, started, now, kindName, d0));
    }

    /// <summary>One shaded piece of the 06:00–24:00 line: the drive or travel into a stop,
    /// or the drive home after the last one.</summary>
    public sealed record Band(DateTime From, DateTime To, string Label, bool Home, bool Warn, bool Off);

    public static Chain Build(ApptReviewDayDto day, DateTime now, bool fill, Func<ApptShiftCardDto, string> titleOf)
    {
        var d0 = day.Date.Date;
        var d1 = d0.AddDays(1);

        // The first absence that covers the day from 06:00 on stands in for the whole day.
        var away = day.Absences.Where(a => a.Start < d1 && a.End > d0).ToList();
        // An absence counts as the whole day only if it reaches back to 06:00 and runs to
        // midnight.
        var whole = away.FirstOrDefault(a => a.Start <= d0.AddHours(6) && a.End >= d1);

        // Shifts, open shifts and part-day absences in time order; an absence that began
        // before the day sits at midnight, and an absence goes before a shift starting with it.
        var all = day.Shifts.Select(s => (s.Card.Start, VisitRow(s)))
            .Concat(day.Ghosts.Select(g => (g.Start, new Row(RowKind.Ghost)
            {
                Ghost = g,
                Key = g.Key,
                Node = Node.Ghost,
            })))
            .Concat(away.Where(a => !ReferenceEquals(a, whole)).Select(a => (
                a.Start < d0 ? d0 : a.Start,
                new Row(RowKind.Away) { Away = a, Node = Node.Leave })))
            .OrderBy(x => x.Item1).ThenBy(x => x.Item2.Kind == RowKind.Away ? 0 : 1)
            .Select(x => x.Item2).ToList();

        var stops = day.Shifts.Where(s => s.IsStop).ToList();
        // When the server sent no legs, they are built from the stop cards. These carry no km, so
        // the km line reads as not routed.
        var legs = day.Legs.Count > 0 ? day.Legs : Unrouted(stops);
        // Only the first leg per key counts. The home leg is left out because it carries the last
        // stop's key and would otherwise take that stop's place.
        var byStop = legs.Where(l => !l.ToHome).GroupBy(l => l.Key).ToDictionary(g => g.Key, g => g.First());
        var home = legs.FirstOrDefault(l => l.ToHome);

        var rows = new List<Row>();
        rows.Add(whole is not null
            ? new Row(RowKind.Away) { Away = whole, Node = Node.Leave }
            : new Row(RowKind.Home)
            {
                First = true,
                Node = Node.Home,
                Time = day.LeftHomeAt is { } l ? $"left about {RosterView.Clock(l)}" : null,
            });

        foreach (var r in all)
        {
            // A leg row goes just before the visit it reaches, and only stops with a leg get one.
            // Ghosts and absences never get a leg.
            if (r.Kind == RowKind.Visit && r.Visit is { IsStop: true } s && byStop.TryGetValue(s.Card.Key, out var leg))
            {
                rows.Add(new Row(RowKind.Leg) { Key = s.Card.Key, To = titleOf(s.Card), Leg = leg });
            }

            rows.Add(r);
        }

        if (home is not null)
        {
            rows.Add(new Row(RowKind.Leg) { Key = home.Key, To = "Home", ToHome = true, Leg = home });
        }

        if (whole is null)
        {
            rows.Add(new Row(RowKind.Home)
            {
                Last = true,
                Node = Node.Home,
                Time = day.BackHomeAt is { } b && day.Closed ? $"back about {RosterView.Clock(b)}" : null,
            });
        }

        // Where I am right now, on today's chain only.
        string? here = null;
        // Dates are compared by day only, so any time today counts.
        if (day.Date.Date == now.Date && whole is null)
        {
            var on = stops.FirstOrDefault(s => s.Card.Start <= now && s.Card.End > now);
            var next = stops.FirstOrDefault(s => s.Card.Start > now);
            var by = stops.LastOrDefault(s => s.Card.End <= now);
            var at = -1;

            if (on is not null)
            {
                // If the row is not found, this gives -1, and then nothing is marked.
                at = rows.FindIndex(r => r.Kind == RowKind.Visit && r.Key == on.Card.Key);
                here = $"With {titleOf(on.Card)} since {RosterView.Clock(on.Attendance?.InAt ?? on.Card.Start)}";
            }
            else if (next is not null && by is not null)
            {
                // This marks the leg into the next stop. If that stop has no leg row, the result
                // is -1 and only the tip is shown.
                at = rows.FindIndex(r => r.Kind == RowKind.Leg && !r.ToHome && r.Key == next.Card.Key);
                here = $"Between shifts · next {titleOf(next.Card)} at {RosterView.Clock(next.Card.Start)}";
            }
            else if (next is not null)
            {
                at = 0;
                here = $"At home · first shift {RosterView.Clock(next.Card.Start)}";
            }
            else if (by is not null)
            {
                // With no whole-day absence, the last row is always the closing Home endpoint.
                at = rows.Count - 1;
                here = "Home";
            }

            if (at >= 0)
            {
                rows[at] = rows[at] with { Here = true };
            }
        }

        // Legs take up the spare height; a day with no leg gets a spacer above the closing
        // endpoint instead.
        if (fill)
        {
            if (rows.Any(r => r.Kind == RowKind.Leg))
            {
                for (var i = 0; i < rows.Count; i++)
                {
                    if (rows[i].Kind == RowKind.Leg)
                    {
                        rows[i] = rows[i] with { Grow = true };
                    }
                }
            }
            else if (rows.Count > 0 && rows[^1].Kind == RowKind.Home)
            {
                // The spacer goes just before the closing endpoint, so that endpoint stays last.
                rows.Insert(rows.Count - 1, new Row(RowKind.Space) { Grow = true });
            }
        }

        // The count includes every shift, stops and non-stops alike.
        var count = whole is not null
            ? whole.Label
            : day.Shifts.Count == 1 ? "1 shift" : day.Shifts.Count + " shifts";

        var (kmLine, pending) = KmLine(day, legs, stops.Count);
        var (travelLine, travelWarn) = TravelLine(legs);

        // Net km summed per stop key.
        var kmByStop = legs.GroupBy(l => l.Key).ToDictionary(g => g.Key, g => g.Sum(l => l.NetKm));

        return new Chain(rows, here, count, kmLine, pending, travelLine, travelWarn, whole is not null, kmByStop);
    }

    /// <summary>Unrouted legs built from the cards when the day came without legs: one into
    /// each stop with its gap, and one home.</summary>
    private static List<ApptLegDto> Unrouted(List<ApptShiftDetailDto> stops)
    {
        var legs = new List<ApptLegDto>();
        DateTime? prev = null;

        foreach (var s in stops)
        {
            legs.Add(new ApptLegDto
            {
                Key = s.Card.Key,
                FromHome = prev is null,
                GapMinutes = prev is { } e ? (int)Math.Round((s.Card.Start - e).TotalMinutes) : null,
            });
            prev = s.Card.End;
        }

        if (stops.Count > 0)
        {
            // The home leg is keyed to the last stop.
            legs.Add(new ApptLegDto { Key = stops[^1].Card.Key, ToHome = true });
        }

        return legs;
    }

    private static Row VisitRow(ApptShiftDetailDto s) => new(RowKind.Visit)
    {
        Visit = s,
        Key = s.Card.Key,
        Node = s.Card.AwaitsReview ? Node.Review : s.IsStop ? Node.Stop : Node.Ghost,
    };

    public static (string? Text, bool Pending) KmLine(ApptReviewDayDto day, IReadOnlyList<ApptLegDto> legs, int stops)
    {
        if (stops == 0)
        {
            return ("No km", false);
        }

        // If no leg has been routed, the figures are pending rather than zero.
        if (legs.All(l => l.Km is null))
        {
            return ("Km not routed yet", true);
        }

        var drive = legs.Sum(l => l.Km ?? 0);

        // Only legs under the Omit policy carry a deduction.
        var less = legs.Where(l => l.Policy == WorkKmPolicy.Omit).Sum(l => l.DeductionKm);
        var net = legs.Sum(l => l.NetKm);
        var est = legs.Any(l => l.Estimated) ? " · some legs estimated" : "";

        return day.Closed
            ? ($"{Km(drive)} driven · − {Km(less)} home legs · {Km(net)} paid{est}", false)
            : ($"{Km(net)} on the roster · settles {(day.ClosesAt is { } c ? "at " + RosterView.Clock(c) : "when the day closes")}{est}", true);
    }

    public static (string? Text, bool Warn) TravelLine(IReadOnlyList<ApptLegDto> legs)
    {
        var paid = legs.Sum(l => l.PaidTravelMinutes);
        var over = legs.Sum(l => l.ExceptionMinutes);
        var asking = legs.Where(l => !l.ExceptionApproved).Sum(l => l.ExceptionMinutes);
        var tight = legs.Count(l => l.GapTooShort);

        if (paid == 0 && over == 0 && tight == 0)
        {
            return (null, false);
        }

        var parts = new List<string>();

        if (paid > 0)
        {
            parts.Add($"Travel {Minutes(paid)}");
        }

        if (over > 0)
        {
            parts.Add($"{Minutes(over)} over the cap" +
                (asking == 0 ? ", approved" : asking == over ? ", to approve" : $" ({Minutes(asking)} to approve)"));
        }

        if (tight > 0)
        {
            parts.Add(tight == 1 ? "1 gap too short" : $"{tight} gaps too short");
        }

        // An approved overage alone does not warn. Only unapproved minutes or a gap that is too
        // short do.
        return (string.Join(" · ", parts), asking > 0 || tight > 0);
    }

    /// <summary>A shift with two or more clients as its separate visits, in the order they
    /// happen, each with its own outcome.</summary>
    public static List<(string Name, string When, string? Outcome)> Slices(ApptShiftCardDto c)
        => c.Clients.Count < 2
            ? []
            : c.Clients.OrderBy(v => v.Start)
                .Select(v => (v.ClientName, RosterView.Span(v.Start, v.End),
                    RosterView.OutcomeWords(new ApptShiftCardDto { Clients = [v] }) is { } o ? RosterView.Short(o) : null))
                .ToList();

    /// <summary>Overlapping visits lie side by side, each an equal share of the lane.
    /// Empty for a single occupant, so a normal shift's grid stays untouched.</summary>
    public static string LaneStyle(int lane, int of) => of <= 1
        ? ""
        : $"left:calc(3px + {lane} * (100% - 13px) / {of});right:auto;width:calc((100% - 13px) / {of} - 3px);";

    /// <summary>The bar at the right edge of an occupant's share of the lane; empty for a
    /// single occupant.</summary>
    public static string LaneBarStyle(int lane, int of) => of <= 1
        ? ""
        : $"right:auto;left:calc(3px + {lane + 1} * (100% - 13px) / {of} - 9px);";

    /// <summary>The whole leg's words, in one place: the page joins the slots it cannot be
    /// told apart by, and both renderings of the chain name the same two blanks — never an
    /// invented figure, and never the same blank said twice, which read as a mistake.</summary>
    public sealed record LegText(
        string? Km, string? Drive, string? Less, string? Net, string For,
        string? Travel, bool TravelOff, string? Over, bool OverWarn, string? Gap, bool GapWarn);

    public static LegText Words(ApptLegDto l, string to, bool hasHome, int capMinutes)
    {
        string? km = null, drive = null, less = null, net = null;

        if (l.NoPlace)
        {
            less = "No place · no km";
        }
        else if (l.Km is not { } k)
        {
            // A leg from or to home with no home place on record says so, instead of "Not routed
            // yet".
            less = (l.FromHome || l.ToHome) && !hasHome ? "No home place recorded" : "Not routed yet";
        }
        else if (k == 0 && l.DriveMinutes == 0)
        {
            // Zero km and zero minutes: the two stops are at the same place.
            drive = "Same place";
        }
        else
        {
            km = l.Estimated ? "about " + Km(k) : Km(k);
            drive = l.DriveMinutes + " min drive";

            if (l.Policy == WorkKmPolicy.Omit)
            {
                if (l.DeductionKm > 0)
                {
                    less = "− " + Km(l.DeductionKm) + " home leg";
                }

                net = "= " + Km(l.NetKm);
            }
            else
            {
                // Any other policy bills no km; an unresolved one says so.
                less = (l.Policy == WorkKmPolicy.Unresolved ? "not routed · " : "no km · ") +
                    (l.KindName ?? "this kind");
            }
        }

        string? travel = null, over = null, gap = null;
        var travelOff = false;

        if (l.TravelMinutes > 0)
        {
            if (l.TravelOn)
            {
                travel = "Travel " + Minutes(l.PaidTravelMinutes);
                if (l.ExceptionMinutes > 0)
                {
                    over = $"+{Minutes(l.ExceptionMinutes)} over the {Minutes(capMinutes)} cap · " +
                        (l.ExceptionApproved ? "approved" : "to approve");
                }
            }
            else
            {
                travel = Minutes(l.TravelMinutes) + " travel · not paid";
                travelOff = true;
            }
        }

        gap = GapWords(l.GapMinutes);
        // An overlap already says how much it overlaps, so "needs" is added only to a real gap.
        if (gap is not null && l.GapTooShort && l.GapMinutes >= 0)
        {
            gap += " · needs " + Minutes(l.MinimumGapMinutes);
        }

        return new LegText(km, drive, less, net, l.ToHome ? "home" : "on " + to,
            travel, travelOff, over, l.ExceptionMinutes > 0 && !l.ExceptionApproved, gap, l.GapTooShort);
    }

    /// <summary>
    /// This uses one decimal and an invariant culture, so 12.34 gives "12.3 km" whatever the
    /// locale.
    /// </summary>
    private static string Km(decimal km) => km.ToString("0.0", global::System.Globalization.CultureInfo.InvariantCulture) + " km";

    /// <summary>Whether the stop did not happen, judged from the card's outcome and each
    /// client's.</summary>
    public static bool NotThere(ApptShiftCardDto c)
        => JourneyRules.Gone(c.Outcome, [.. c.Clients.Select(x => x.Outcome)]);

    /// <summary>A gap between two shifts, in words (<c>null</c> when there is none).</summary>
    public static string? GapWords(int? minutes) => minutes switch
    {
        null => null,
        < 0 => "Overlaps by " + Minutes(-minutes.Value),
        0 => "Back to back",
        _ => Minutes(minutes.Value) + " gap",
    };

    /// <summary>
    /// For example, 45 gives "45 min", 120 gives "2 h", and 125 gives "2 h 5 min".
    /// </summary>
    public static string Minutes(int m) => m < 60
        ? m + " min"
        : m / 60 + " h" + (m % 60 > 0 ? " " + m % 60 + " min" : "");

    /// <summary>How far from the place a check-in was, or that there was no GPS fix.</summary>
    private static string Distance(bool gps, int? metres) => gps && metres is { } m
        ? (m < 1000 ? m + " m" : (m / 1000.0).ToString("0.0", RosterView.En) + " km") + " from the place"
        : "No GPS fix";

    /// <summary>The worked window as percentages of the window it stands on.</summary>
    public static (int Left, int Width, bool OnLive)? Attended(ApptShiftDetailDto s, DateTime now)
    {
        if (s.Attendance?.InAt is not { } inAt)
        {
            return null;
        }

        var v = s.Card;
        // If the worker is still checked in, the bar ends at now, but never past the shift's end.
        var end = s.Attendance.OutAt ?? (v.End > now ? now : v.End);
        var left = Pct(inAt, v.Start, v.End);
        // An end before the check-in is held at the check-in, so the width never goes negative.
        var right = Pct(end > inAt ? end : inAt, v.Start, v.End);

        // The width is at least 1%, so a check-in with no time worked still shows. OnLive is true
        // while there is no check-out.
        return (left, Math.Max(1, right - left), s.Attendance.OutAt is null);
    }

    /// <summary>The shift from a proposed cut onwards, as percentages.</summary>
    public static (int Left, int Width)? Remainder(ApptShiftDetailDto s)
    {
        if (s.Card.State == ShiftState.Completed || s.ProposedCut is not { } cut || cut >= s.Card.End)
        {
            return null;
        }

        var left = Pct(cut, s.Card.Start, s.Card.End);
        return (left, 100 - left);
    }

    /// <summary>
    /// This returns a whole percentage of t inside [a, b], clamped to 0–100. It returns 0 when the
    /// window has no length, so nothing divides by zero. For 09:00–11:00 with t at 09:30, that is
    /// 30 / 120, giving 25.
    /// </summary>
    private static int Pct(DateTime t, DateTime a, DateTime b)
        => b <= a ? 0 : (int)Math.Round(Math.Clamp((t - a).TotalMinutes / (b - a).TotalMinutes, 0, 1) * 100);

    /// <summary>The line of fact under a card, and whether it is flagged.</summary>
    public static (string Text, bool Flag)? Fact(ApptShiftDetailDto s, int workerId, DateTime now)
    {
        var c = s.Card;

        // Did-not-go is checked first. A stop with a check-in flags the contradiction until the
        // shift is completed.
        if (NotThere(c) && s.IsStop)
        {
            return ((RosterView.OutcomeWords(c) ?? "Did not go") + " · checked in anyway",
                c.State != ShiftState.Completed);
        }

        if (NotThere(c))
        {
            return ((RosterView.OutcomeWords(c) ?? "Did not go") + " · not a stop", false);
        }

        if (c.Start > now)
        {
            return ("Not started", false);
        }

        if (c.AwaitsReview && !s.IsStop)
        {
            return ("No check-in or check-out · no km until what happened is picked", true);
        }

        if (c.AwaitsReview && ShiftRoutines.FirstAndMore(s) is { } f)
        {
            return (f, true);
        }

        if (RosterView.OutcomeWords(c) is { } words)
        {
            return (words + (s.Attendance?.InAt is { } inAt ? " · in " + RosterView.Clock(inAt) : ""), false);
        }

        // This shows only when someone other than this worker vacated the shift and a name is
        // known.
        if (c.VacatedWorkerId is { } from && from != workerId && c.VacatedWorkerName is { } who)
        {
            return ("Covering for " + who, false);
        }

        return null;
    }

    /// <summary>What the open-shift card says, by why the shift is open.</summary>
    public static (string Title, string Sub) GhostWords(ApptShiftCardDto g) => g.OpenReason switch
    {
        OpenReason.Leave => ("On leave", "Taken by leave · open for cover"),
        OpenReason.NoShow => ("Open shift", "Could not come · open for cover"),
        OpenReason.OffShift => ("Open shift", "Came off it · open for cover"),
        OpenReason.DidNotAttend => ("Open shift", "Did not attend · open for cover"),
        OpenReason.Handover => ("Open shift", "Handed over · open for cover"),
        OpenReason.SupportStopped => ("Open shift", "Left · open for cover"),
        _ => ("Open shift", "Open for cover"),
    };

    public static string Initials(string name) => Funding.FundingText.Initials(name);

    /// <summary>The opening zoom for a day: 18, or 9 for more than eight visits.</summary>
    public static int AutoZoom(int visits) => visits > 8 ? 9 : 18;

    /// <summary>
    /// The finer rungs show fewer quarter lines: 4 at 18, 2 at 9, and 1 below that.
    /// </summary>
    public static int ShortQuarters(int zoom) => zoom >= 18 ? 4 : zoom >= 9 ? 2 : 1;

    public static int TinyQuarters(int zoom) => zoom >= 18 ? 1 : 0;

    /// <summary>
    /// The line runs from 06:00 to 24:00, which is 1080 minutes, and times outside it are clamped
    /// to its ends. For example, 09:00 is 180 minutes in, so 180 × 100 / 1080 gives "16.667%".
    /// </summary>
    public static string PctAt(DateTime day, DateTime t)
        => (Math.Clamp((t - day.Date.AddHours(6)).TotalMinutes, 0, 1080) * 100 / 1080)
            .ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "%";

    /// <summary>The zoom button's word: an hours count below 18, "Day" at the whole.</summary>
    public static string ZoomWords(int hours) => hours < 18 ? hours + " h" : "Day";

    /// <summary>
    /// The 18-hour line holds 72 quarters. Four quarters (one hour) give 4 × 100 / 72, which is
    /// "5.556%".
    /// </summary>
    public static string Pct(int quarters)
        => (quarters * 100.0 / 72).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "%";

    /// <summary>The shaded pieces of the day's line: the drive or travel into each stop,
    /// ending at its start, and the drive home from the last check-out or shift end.</summary>
    public static List<Band> Bands(ApptReviewDayDto day)
    {
        var result = new List<Band>();
        // ToDictionary throws if two shifts share a key.
        var into = day.Shifts.ToDictionary(s => s.Card.Key);

        foreach (var leg in day.Legs)
        {
            // A leg is skipped when its key matches no shift or it has no positive drive time, so
            // unrouted legs draw nothing.
            if (!into.TryGetValue(leg.Key, out var stop) || leg.DriveMinutes is not > 0)
            {
                continue;
            }

            var home = leg.FromHome || leg.ToHome;
            // Between two stops the band spans the travel minutes when there are any, and the
            // drive minutes otherwise. Home legs always use drive minutes. The cast is safe
            // because the check above skips legs whose drive minutes are not above zero.
            var drive = !home && leg.TravelMinutes > 0 ? leg.TravelMinutes : leg.DriveMinutes!.Value;
            var why = home
                ? leg.DriveMinutes + " min drive"
                : leg.TravelOn ? Minutes(leg.TravelMinutes) + " travel" : Minutes(leg.TravelMinutes) + " travel · not paid";

            if (leg.ToHome)
            {
                // The drive home starts at the last check-out, or at the shift end if there was
                // none.
                var start = stop.Attendance?.OutAt ?? stop.Card.End;
                result.Add(new Band(start, start.AddMinutes(drive), why, true, false, false));
            }
            else
            {
                // An incoming band ends exactly at the shift start. Off is set only for travel
                // between stops that is not paid.
                result.Add(new Band(stop.Card.Start.AddMinutes(-drive), stop.Card.Start, why,
                    home, leg.GapTooShort, !home && !leg.TravelOn));
            }
        }

        return result;
    }
}
