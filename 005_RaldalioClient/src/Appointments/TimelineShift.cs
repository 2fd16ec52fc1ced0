using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// A SHIFT lane card — the time-first timeline's block for shared shifts and joined shifts.
/// </summary>
public static class TimelineShift
{
    public enum Kind { Shared, Joined }

    public sealed record Card(
        Kind Kind,
        string Key,
        IReadOnlyList<string> Keys,
        string Time,
        string Title,
        string Chip,
        string Count,
        string Address,
        string AddressSub,
        DayChain.Cell In,
        DayChain.Cell Out,
        string? Km,
        string? Tag,
        string TagTone,
        IReadOnlyList<Segment> Segments,
        (int Left, int Width, bool OpenEnd)? Attended,
        IReadOnlyList<Member> Members,
        string Foot,
        string Tip,
        DayChain.Node Node);

    /// <summary>One session bar on the card's mini axis.</summary>
    public sealed record Segment(int Left, int Width, bool Alt, bool Sleepover);

    /// <summary>One session line beneath a card — the shared shift's clients, or each joined shift. Tagged with the shift it belongs to.</summary>
    public sealed record Member(
        string Key,
        int? ClientId,
        string Time,
        string Name,
        string Sub,
        string? Km,
        string? Tag,
        bool TagWarn,
        bool Struck,
        string Tip,
        double From,
        double Until);

    /// <summary>The group id when the shift belongs to a joined pair of shifts, else null.</summary>
    public static int? JoinedGroup(ApptShiftCardDto c)
        => c.Group is { Kind: ApptGroupKind.ConsecutivePair } g ? g.Id : null;

    /// <summary>Shared by two or more clients. A client-side card never counts as shared.</summary>
    public static bool IsShared(ApptShiftCardDto c) => !c.ClientSide && c.Clients.Count + c.OtherClients >= 2;

    /// <summary>Every member of a joined group — this day's shifts plus the group's shifts
    /// elsewhere — one per shift key, in start order.</summary>
    public static List<ApptShiftDetailDto> Members(ApptReviewDayDto day, int groupId)
        => day.Shifts.Concat(day.GroupElsewhere)
            .Where(s => s.Card.Group is { Id: var id } && id == groupId)
            .GroupBy(s => s.Card.Key).Select(g => g.First())
            .OrderBy(s => s.Card.Start)
            .ToList();

    /// <summary>The lane card for a joined or shared shift; null for any other shift.</summary>
    public static Card? Of(
        ApptReviewDayDto day,
        ApptShiftCardDto shift,
        IReadOnlyDictionary<int, ApptKindDto> kinds,
        DateTime now,
        Func<ApptShiftCardDto, string> titleOf)
    {
        // Joined groups are checked first, so a joined shift never becomes a shared card even if
        // several clients share it.
        if (JoinedGroup(shift) is { } groupId)
        {
            return Joined(day, groupId, kinds, now, titleOf);
        }

        // A single-client or client-side shift has no lane card.
        if (!IsShared(shift))
        {
            return null;
        }

        // Falls back to a detail built from the card alone when the day has no matching detail, so
        // the flags and attendance read as their defaults.
        var s = day.Shifts.FirstOrDefault(x => x.Card.Key == shift.Key)
                ?? new ApptShiftDetailDto { Card = shift };

        return Shared(day, s, kinds, now);
    }

    private static Card Shared(ApptReviewDayDto day, ApptShiftDetailDto s,
        IReadOnlyDictionary<int, ApptKindDto> kinds, DateTime now)
    {
        var c = s.Card;
        var d0 = day.Date.Date;
        var kind = kinds.GetValueOrDefault(c.KindId);
        var kindName = kind?.Name ?? "Shift";
        var sleep = kind?.Category == WorkCategory.Sleepover;

        var rows = c.Clients.OrderBy(v => v.Start).ToList();
        var visits = rows.Count(v => !Gone(c.Outcome, v.Outcome));
        var people = ReviewList.SharedCount(c);
        // With client rows, the shift counts as cancelled only when every client's session is
        // gone; with none, the shift's own outcome decides.
        var cancelled = rows.Count > 0 ? visits == 0 : Gone(c.Outcome, null);
        var started = c.Start <= now;

        var (arrive, arriveTone) = Place(c);

        // Bars sit on the shift's own span and take at least 1 percent, so a very short session
        // still shows. Every other bar is marked Alt so that neighbours stand apart.
        var segments = rows.Select((v, i) => new Segment(
            Pct(v.Start, c.Start, c.End),
            Math.Max(1, Pct(v.End, c.Start, c.End) - Pct(v.Start, c.Start, c.End)),
            i % 2 == 1, sleep)).ToList();

        var members = rows.Select(v =>
        {
            var gone = Gone(c.Outcome, v.Outcome);

            return new Member(
                c.Key,
                v.ClientId,
                RosterView.Span(v.Start, v.End),
                v.ClientName,
                Duration(v.Start, v.End, sleep),
                day.Closed ? v.KmShare is { } km ? TimelineRoute.Km(km) : null : null,
                gone ? "Cancelled" : null,
                false,
                gone,
                $"{v.ClientName} · {RosterView.Span(v.Start, v.End)} · {kindName}",
                TimelineRoute.Pct(d0, v.Start),
                TimelineRoute.Pct(d0, v.End > d0.AddDays(1) ? d0.AddDays(1) : v.End));
        }).ToList();

        // The first matching tag wins, so Review outranks Cancelled, and On now outranks Planned
        // and Approved.
        var tag = s.Card.AwaitsReview ? "Review"
            : cancelled ? "Cancelled"
            : c.Start <= now && c.End > now ? "On now"
            : !started ? "Planned"
            : c.State == ShiftState.Approved || c.Auto ? "Approved"
            : null;

        var bits = new List<string>();

        if (TimelineRoute.HolidayWord(c) is { } holidayWord) bits.Add(holidayWord);

        if (s.NeedsCheckIn)
        {
            bits.Add("One check-in and one check-out for the shift");
        }

        if (s.IsStop)
        {
            bits.Add(day.Closed && day.KmByStop.TryGetValue(c.Key, out var km)
                ? $"{TimelineRoute.Km(km)} shared across {Plural(people, "client")}"
                : $"km shared across {Plural(people, "client")} when the day closes");
        }

        return new Card(
            Kind.Shared,
            c.Key,
            [c.Key],
            RosterView.Span(c.Start, c.End),
            arrive,
            "Shared shift",
            $"{Plural(people, "client")} · {kindName}",
            arrive,
            arriveTone,
            ShiftCell(s, kindName, "Check-in", s.Attendance?.InAt, started, now, ownWords: null, d0),
            ShiftCell(s, kindName, "Check-out", s.Attendance?.OutAt, started, now, ownWords: null, d0),
            s.IsStop ? TimelineRoute.KmChip(day, c.Key) : null,
            tag,
            tag == "Review" ? "warn" : tag == "Approved" ? "ok" : "",
            segments,
            Attended(s.Attendance?.InAt, s.Attendance?.OutAt, c.Start, c.End, c.End > now && started, now),
            members,
            string.Join(" · ", bits),
            $"Shared shift · {RosterView.Span(c.Start, c.End)} · {string.Join(", ", members.Select(m => $"{m.Time} {m.Name}").Concat(c.OtherClients > 0 ? [CoverBoard.Others(c.OtherClients)] : []))}",
            s.Card.AwaitsReview ? DayChain.Node.Warn : s.IsStop ? DayChain.Node.Km : DayChain.Node.Work);
    }

    /// <summary>A joined group as one card — the whole group's span, shifts and check-in/out.</summary>
    private static Card Joined(ApptReviewDayDto day, int groupId,
        IReadOnlyDictionary<int, ApptKindDto> kinds, DateTime now, Func<ApptShiftCardDto, string> titleOf)
    {
        var d0 = day.Date.Date;
        // Members is empty-safe, but first and last here assume the group holds at least one
        // shift.
        var mine = Members(day, groupId);
        var first = mine[0];
        var last = mine[^1];
        // Cancelled or not-there shifts are dropped, so check-in and check-out come from the first
        // and last shifts actually worked. When none were worked, both fall back to the group's
        // first and last shifts.
        var worked = mine.Where(m => !DayChain.NotThere(m.Card)).ToList();
        var firstWorked = worked.FirstOrDefault() ?? first;
        var lastWorked = worked.LastOrDefault() ?? last;
        var a0 = first.Card.Start;
        // The end is the latest end, not the last shift's end, because a shift that starts earlier
        // can still end later.
        var a1 = mine.Max(m => m.Card.End);
        var started = a0 <= now;
        var running = mine.Any(m => m.Card.Start <= now && m.Card.End > now);
        var group = first.Card.Group;
        // Km and the node state count only shifts starting on this day, so a group's shifts
        // elsewhere do not add their km or review state twice.
        var stops = mine.Where(m => m.Card.Start.Date == d0).ToList();
        var stop = stops.FirstOrDefault(m => m.IsStop);
        Func<ApptShiftDetailDto, ApptKindDto?> kindOf = m => kinds.GetValueOrDefault(m.Card.KindId);
        var kindName = kindOf(firstWorked)?.Name ?? "Shift";
        var arrive = Place(first.Card);
        // Subtract one tick so a group ending exactly at midnight still counts as one day; a span
        // from Mon 22:00 to Tue 00:00 gets no date note.
        var spanNote = a1.AddTicks(-1).Date > a0.Date
            ? $" · {a0.ToString("ddd d MMM", RosterView.En)} {RosterView.Clock(a0)} to {a1.ToString("ddd d MMM", RosterView.En)} {RosterView.Clock(a1)}"
            : "";

        string DayPrefix(ApptShiftDetailDto m)
            => m.Card.Start.Date != d0 ? m.Card.Start.ToString("ddd", RosterView.En) + " " : "";

        var chips = mine.Select((m, i) =>
        {
            var left = Pct(m.Card.Start, a0, a1);
            var width = Math.Max(1, Pct(m.Card.End, a0, a1) - Pct(m.Card.Start, a0, a1));
            var k = kindOf(m);

            return new Segment(left, width, i % 2 == 1, k?.Category == WorkCategory.Sleepover);
        }).ToList();

        var members = mine.Select(m =>
        {
            var off = DayChain.NotThere(m.Card);
            var k = kindOf(m);
            double from, until;

            // Only shifts starting on this day sit on the day axis, clipped at midnight.
            // Earlier-day shifts pin to 0 and later-day shifts pin to 100, so their lines have
            // zero width at the axis edge.
            if (m.Card.Start.Date == d0)
            {
                from = TimelineRoute.Pct(d0, m.Card.Start);
                var e = m.Card.End > d0.AddDays(1) ? d0.AddDays(1) : m.Card.End;
                until = TimelineRoute.Pct(d0, e);
            }
            else if (m.Card.Start.Date < d0)
            {
                from = 0;
                until = 0;
            }
            else
            {
                from = 100;
                until = 100;
            }

            return new Member(
                m.Card.Key,
                null,
                $"{DayPrefix(m)}{RosterView.Span(m.Card.Start, m.Card.End)}",
                k?.Name ?? "Shift",
                Duration(m.Card.Start, m.Card.End, k?.Category == WorkCategory.Sleepover),
                null,
                off ? "Cancelled" : m.Card.AwaitsReview ? "Review" : null,
                !off && m.Card.AwaitsReview,
                off,
                $"{titleOf(m.Card)} · {RosterView.Span(m.Card.Start, m.Card.End)} · {k?.Name ?? "Shift"}",
                from,
                until);
        }).ToList();

        // The same order as the shared card, but Approved needs every member approved, auto or not
        // there.
        var tag = mine.Any(m => m.Card.AwaitsReview) ? "Review"
            : worked.Count == 0 ? "Cancelled"
            : running ? "On now"
            : !started ? "Planned"
            : mine.All(m => m.Card.State == ShiftState.Approved || m.Card.Auto || DayChain.NotThere(m.Card))
                ? "Approved"
                : null;

        var outAt = lastWorked.Attendance?.OutAt;

        // The last worked shift starts after this day: its check-out is still to come, which is
        // normal, not a missing reading.
        var out1 = lastWorked.Card.Start.Date > d0 && outAt is null && started && lastWorked.Card.End > now
            ? new DayChain.Cell(
                group?.OneCheckIn == true ? "Shift check-out" : "Check-out",
                lastWorked.Card.End.ToString("ddd", RosterView.En) + " " + RosterView.Clock(lastWorked.Card.End),
                "Continues past midnight",
                DayChain.CellTone.Muted)
            : ShiftCell(lastWorked, kindName, "Check-out", outAt, started, now,
                group?.OneCheckIn == true ? null : "its last shift's", d0, running);

        var km = stop is not null && day.Closed
            ? TimelineRoute.Km(stops.Where(m => m.IsStop).Sum(m => day.KmByStop.GetValueOrDefault(m.Card.Key)))
            : null;

        return new Card(
            Kind.Joined,
            first.Card.Key,
            mine.Select(m => m.Card.Key).ToList(),
            RosterView.Clock(a0) + "–" + RosterView.Clock(a1),
            titleOf(first.Card),
            "Joined shift",
            Plural(mine.Count, "shift") + spanNote,
            arrive.Item1,
            arrive.Item2,
            ShiftCell(firstWorked, kindName, "Check-in", firstWorked.Attendance?.InAt, started, now,
                group?.OneCheckIn == true ? null : "its first shift's", d0),
            out1,
            km,
            tag,
            tag == "Review" ? "warn" : tag == "Approved" ? "ok" : "",
            chips,
            Attended(firstWorked.Attendance?.InAt, lastWorked.Attendance?.OutAt, a0, a1, running, now),
            members,
            (mine.Any(m => TimelineRoute.HolidayWord(m.Card) is not null) ? "Public holiday taken · " : "")
            + (group?.OneCheckIn == true
                ? "One check-in at the start and one check-out at the end · each shift paid at its own rate"
                : "Each shift has its own check-in and check-out · each paid at its own rate"),
            $"Joined shift{(group?.Name is { Length: > 0 } nm ? " · " + nm : "")} · {RosterView.Clock(a0)}–{RosterView.Clock(a1)} · {string.Join(", ", members.Select(r => $"{r.Time} {r.Name}"))}",
            stops.Any(m => m.Card.AwaitsReview) ? DayChain.Node.Warn : stop is not null ? DayChain.Node.Km : DayChain.Node.Work);
    }

    /// <summary>A shift's own in/out cell — "Not needed" when the shift takes no check-in, a dash
    /// before it starts, and a missing reading once it has started reads as on now or none.</summary>
    internal static DayChain.Cell ShiftCell(ApptShiftDetailDto member, string kindName, string side,
        DateTime? at, bool started, DateTime now, string? ownWords, DateTime d0,
        bool onNow = false)
    {
        // With no words of its own, the head reads as one check for the whole shift, for example
        // "Shift check-in".
        var head = ownWords is null ? ("Shift " + side.ToLowerInvariant()) : side;
        var sub = ownWords is null ? "One for the whole shift" : ownWords;

        // When no check-in is needed, the cell shows "Not needed" under the plain side name,
        // whatever the times are.
        if (!member.NeedsCheckIn)
        {
            return new DayChain.Cell(side, "Not needed", kindName, DayChain.CellTone.Muted);
        }

        if (!started)
        {
            return new DayChain.Cell(head, "–", sub, DayChain.CellTone.Muted);
        }

        if (at is not { } a)
        {
            // Only a missing check-out on a running shift reads as On now; a missing check-in
            // reads as None.
            var live = side == "Check-out" && (onNow || member.Card.Start <= now && member.Card.End > now);

            return new DayChain.Cell(head, live ? "On now" : "None",
                sub, live ? DayChain.CellTone.Risk : DayChain.CellTone.Warn);
        }

        // A reading from another day gets its weekday prefix, such as "Tue 07:05".
        var prefix = a.Date != d0 ? a.ToString("ddd", RosterView.En) + " " : "";

        return new DayChain.Cell(head, prefix + RosterView.Clock(a), sub, DayChain.CellTone.None);
    }

    /// <summary>How far into a card's own span the worker actually was — a bar from the check-in
    /// to the check-out. With no check-out yet the bar closes at now while running, else at the
    /// span's end, and reads as open. Before any check-in there is nothing to draw.</summary>
    private static (int Left, int Width, bool OpenEnd)? Attended(DateTime? inAt, DateTime? outAt,
        DateTime a0, DateTime a1, bool running, DateTime now)
    {
        if (inAt is not { } start)
        {
            return null;
        }

        // With no check-out, the bar closes at now while running, else at the span's end. An end
        // before the check-in is drawn as the check-in itself.
        var end = outAt ?? (running ? now : a1);
        var left = Pct(start, a0, a1);
        var right = Pct(end > start ? end : start, a0, a1);

        return (left, Math.Max(1, right - left), outAt is null);
    }

    private static (string Line, string? Sub) Place(ApptShiftCardDto c)
    {
        // The first comma part is the headline and the rest is the sub line. A blank address gives
        // neither.
        var line = string.IsNullOrWhiteSpace(c.PlaceAddress) ? null : c.PlaceAddress!.Split(',')[0].Trim();
        var rest = string.IsNullOrWhiteSpace(c.PlaceAddress) ? null : string.Join(",", c.PlaceAddress!.Split(',').Skip(1)).Trim();

        // A named place keeps the full address as its sub line.
        return c.PlaceName is { Length: > 0 }
            ? (c.PlaceName!, c.PlaceAddress)
            : (line ?? (CoverBoard.PlaceWithheld(c) ? "Not shown" : "No place"), string.IsNullOrEmpty(rest) ? null : rest);
    }

    private static string Duration(DateTime s, DateTime e, bool sleepover)
        => (sleepover ? "overnight · " : "") + RosterView.HoursText(RosterView.Hours(s, e));

    /// <summary>Gone from the roster view — a cancelled shift, or a client's session cancelled.</summary>
    private static bool Gone(VisitOutcome? shift, VisitOutcome? client)
        => JourneyRules.Gone(shift, [client]);

    /// <summary>
    /// Percent of t along [a, b], clamped to 0..100 and rounded; an empty or reversed span gives 0.
    /// For a 09:00–13:00 span, 10:00 is 25.
    /// </summary>
    private static int Pct(DateTime t, DateTime a, DateTime b)
        => b <= a ? 0 : (int)Math.Round(Math.Clamp((t - a).TotalMinutes / (b - a).TotalMinutes, 0, 1) * 100);

    /// <summary>
    /// Only exactly one is singular, so 0 gives "0 clients".
    /// </summary>
    private static string Plural(int n, string noun) => $"{n} {noun}{(n == 1 ? "" : "s")}";
}
