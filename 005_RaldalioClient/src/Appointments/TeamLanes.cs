using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

// The team timeline: its lanes and their keys, selections snapped to the
// grid, what a selection overlaps, the time everyone is free, and the words
// a card and its menu speak.
public static class TeamLanes {
    // The people of a record as lanes, each once
    public static IReadOnlyList<RosterTeamLayout.Person> People(IEnumerable<ApptPersonDto> people) =>
        people.DistinctBy(p => p.Id)
            .Select(p => new RosterTeamLayout.Person(
                p.Id, p.Name, p.IsClient, p.Position, p.Inert, p.SharesRoster))
            .ToList();

    // A person's row key: "p{personId}"
    public static string RowKey(int personId) =>
        "p" + personId.ToString(CultureInfo.InvariantCulture);

    // A lane's key: "yyyyMMdd|{rowKey}"
    public static string LaneKey(DateTime day, string rowKey) =>
        day.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "|" + rowKey;

    // "open" is the shared open-seats lane, not a person.
    public const string OpenSeatsRow = "open";

    // The day a lane lies on and who it is with - no one for the open-seats
    // lane; unparsable is null
    public static (DateTime Day, int? WorkerId)? Lane(string? key) {
        // A null key is treated as empty, which fails the two-part check below and yields null.
        var parts = (key ?? "").Split('|');
        if (parts.Length != 2 ||
            !DateTime.TryParseExact(parts[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
            return null;
        // The open-seats row is matched before the "p" prefix, so it parses with no worker.
        if (parts[1] == OpenSeatsRow) return (day, null);
        // NumberStyles.None rejects signs and spaces, so "p-3" or "p 3" are unparsable rather than
        // odd ids.
        return parts[1].StartsWith('p') &&
            int.TryParse(parts[1][1..], NumberStyles.None, CultureInfo.InvariantCulture, out var id)
            ? (day, id) : null;
    }

    // A band in minutes, snapped to the grid and clamped to the day, its end
    // at least a full grid step after its start.
    public static (double From, double To) Span(double a, double b, bool fine) {
        int step = fine ? 15 : 30;
        // The share is a fraction of the day; with the 30-minute step, 0.51 gives 734.4/30,
        // rounded to 24 steps, so 720.
        double Snap(double share) => Math.Clamp(
            Math.Round(share * 1440 / step) * step, 0, 1440);
        double x = Snap(a), y = Snap(b);
        var from = Math.Min(x, y);
        // The start is held one step before midnight and the end at least one step after it, so
        // even a zero-width drag gives a band of one step, e.g. 1440,1440 coarse becomes 1410 to
        // 1440.
        return (Math.Min(from, 1440 - step), Math.Min(1440, Math.Max(Math.Max(x, y), from + step)));
    }

    // One spot on the half-hour grid, clamped to the day's last slot
    public static double At(double share) => Math.Clamp(
        Math.Floor(share * 48) * 30, 0, 1410);

    // A selection on a lane: its span, its label, and whether it overlaps anything
    public sealed record Pick(double From, double To, string Label, bool Overlaps);

    public static Pick Selection(
        DateTime day, double from, double to, IEnumerable<LayoutVisit> sameWorker, bool withSpan = true) {
        var shown = Overlapping(day, from, to, sameWorker);
        // The label says "overlaps" only when something is held there; with withSpan false and no
        // overlap it is empty.
        var words = shown.Count > 0 ? "overlaps " + string.Join(", ", shown) : "";
        var span = RosterView.Span(RosterGeometry.At(day, from), RosterGeometry.At(day, to));
        return new(from, to, withSpan ? span + (words.Length > 0 ? " · " + words : "") : words,
            shown.Count > 0);
    }

    // What the staff member already holds where the selection lies: every
    // client, once, in the order they are booked
    public static IReadOnlyList<string> Overlapping(DateTime day, double from, double to,
        IEnumerable<LayoutVisit> sameWorker) {
        var start = RosterGeometry.At(day, from);
        var end = RosterGeometry.At(day, to);
        // Removed visits and ones cancelled for every client never count as overlaps; a visit with
        // no clients is named by its title instead.
        return sameWorker
            .Where(v => v.Phase != VisitPhase.Removed && !v.AllCancelled &&
                        v.Start < end && v.End > start)
            .OrderBy(v => v.Start)
            .SelectMany(v => v.Clients.Count > 0
                ? v.Clients.Select(c => c.Name)
                : [v.Title])
            .Distinct()
            .ToList();
    }

    // A draft's span on its day, in minutes - null when it does not touch the day
    public static (double From, double To)? PieceOn(
        DateTime day, DateTime start, DateTime end) {
        var d = day.Date;
        // A draft with no length, or one ending at or before midnight of the day or starting on or
        // after the next, does not touch the day.
        if (end <= start || end <= d || start >= d.AddDays(1)) return null;
        return (RosterGeometry.MinutesInto(d, start), RosterGeometry.MinutesInto(d, end));
    }

    // The draft taken apart for the sheet: the lane's span and what it
    // overlaps - null when it does not touch the day
    public static Pick? Draft(DateTime day, DateTime start, DateTime end,
        IEnumerable<LayoutVisit> sameWorker, bool withSpan = true) {
        if (PieceOn(day, start, end) is not { } span) return null;
        // The overlap check runs on the draft's own start day and full length, while the span
        // shown is clipped to the given day.
        var from = (start - start.Date).TotalMinutes;
        return Selection(start.Date, from, from + (end - start).TotalMinutes, sameWorker, withSpan) with {
            From = span.From, To = span.To //a many-day piece keeps its own span
        };
    }

    // Each person's lane width the way the strip stacks them: all lanes in the
    // viewport minus the label column, split evenly
    public static double LaneWidthPx(double scrollPx, int lanes) =>
        Math.Max(0, ((scrollPx > 0 ? scrollPx : 1200) - 56) / Math.Max(1, lanes));

    // Gaps only make sense between 2+ rows
    public static IReadOnlyList<(double Start, double End)> EveryoneFree(
        DateTime day, IReadOnlyList<RosterTeamLayout.Person> people,
        IReadOnlyList<LayoutVisit> visits, IReadOnlyList<LayoutZone> zones) {
        // Any inert person means no common free time is offered at all.
        if (people.Count < 2 || people.Any(p => p.Inert)) return [];
        return RosterZones.EveryoneFree(people.SelectMany(p =>
            RosterZones.BusyOn(day, Going(p, visits), RosterZones.On(day, p.Id, p.IsClient, zones))));
    }

    private static IEnumerable<LayoutVisit> Going(
        RosterTeamLayout.Person p, IReadOnlyList<LayoutVisit> visits) {
        // First assumes every visit VisitsOf returns for a client lists that client; otherwise it
        // throws.
        if (!p.IsClient) return RosterTeamLayout.VisitsOf(p, visits);
        // A client is busy only on the visits not cancelled for him
        return RosterTeamLayout.VisitsOf(p, visits)
            .Where(v => !LayoutVisit.IsCancellation(
                v.Clients.First(c => c.Id == p.Id).Outcome));
    }

    public static (string? Title, string? Sub) MenuWords(
        RosterCardModel.Content c, RosterContext side) {
        // Popup cards, cards without a menu and cards with no members get no menu words.
        if (c.OpensPopup || c.NoMenu || c.Members.Count == 0) return (null, null);
        var when = c.Start.ToString("ddd d MMM", RosterView.En);
        if (c.Kind == RosterCardModel.CardKind.SharedShift &&
            side.Side == RosterSide.Staff) return ("Shared shift", when);
        var v = c.Members[0];
        var title = side.Side == RosterSide.Client
            ? RosterCardModel.DrawnClient(v, side)?.Name ?? c.Title
            : c.Title;
        // Empty parts are dropped so no stray separators appear in the subtitle.
        var sub = string.Join(" · ", new[] { when, RosterCardModel.Who(v), v.KindName }.Where(x => !string.IsNullOrEmpty(x)));
        return (title + " · " + c.Time, sub);
    }

    public static string Name(
        RosterCardModel.Content c, RosterCardModel.Face f, bool picked = false) {
        var parts = new List<string> { c.Tip };
        if (f.ShowWord || f.WordLine || f.ShowSign) {
            var word = c.Word;
            // The word leads the name, unless the tip already holds it, so it is not spoken twice.
            if (word is { Length: > 0 } && !c.Tip.Contains(word, StringComparison.Ordinal))
                parts.Insert(0, word);
        }

        if (f.ShowRoutines) {
            var routines = c.RoutinesTip;
            if (routines is { Length: > 0 }) parts.Add(routines);
        }

        if (f.ShowOver) {
            var over = c.OverTip;
            if (over is { Length: > 0 }) parts.Add(over);
        }

        if (c.Agency) parts.Add("Agency");
        var spoken = RosterTwoPlaces.Spoken(c);
        if (spoken is not null) parts.Add(spoken);
        if (!c.Paid) parts.Add("Unpaid");
        // NotPaidMark also reads as "Approved", so both flags give the same word.
        if (c.Approved || c.NotPaidMark) parts.Add("Approved");
        if (c.PayClosed) parts.Add("Paid");
        if (picked) parts.Add("Picked for a group");

        return string.Join(" · ", parts);
    }

    public static bool ShowsPicked(
        IReadOnlySet<string> picked, string key, RosterContext side) =>
        side.Side == RosterSide.Staff && picked.Contains(key);

    // A staff member's own lane is marked "you". `me` is 0 outside the
    // roster, which writes no "you"
    public static string Sub(string sub, int? personId, bool isClient, int me) =>
        !isClient && me > 0 && personId == me ? sub + " · you" : sub;
}
