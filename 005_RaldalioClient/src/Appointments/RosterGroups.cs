using System.Linq;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Appointment groups on the Roster: the fold, the joined card and the travel group.
/// They are kept out of RosterView because they are about grouping rather than about
/// drawing one appointment. They are kept out of RosterCardModel because joining takes
/// every member's own card.
///
/// A joined group is one worker's shift made of several appointments. It is drawn as
/// one card whose timeline has a segment for each member. A travel group leaves each
/// member on its own row with its own check-in. The member is only labelled with its
/// place in the group and marked as sharing the drive.
/// </summary>
public static class RosterGroups
{
    public const string JoinedFoot = "One check-in at the start and one check-out at the end. Each shift keeps its own type and pay rate; a late start comes off the first, an early finish off the last.";

    /// <summary>
    /// The day as Rostering draws it. Each visit's piece on the day becomes a card.
    /// A joined group's members become one shift. A shared shift gets its own card, and
    /// travel group members are marked.
    /// </summary>
    public static IReadOnlyList<RosterPacking.Item> Fold(DateTime day, IReadOnlyList<LayoutVisit> visits, RosterContext ctx, bool startingHere = false)
    {
        // With startingHere set, only counted pieces are drawn, and grouping and the joined span
        // then see only those pieces.
        var today = RosterGeometry.PiecesOn(day, visits).Where(p => !startingHere || p.Counted).ToList();
        // This is the group of the open visit, so that its siblings can be marked when a travel
        // card is built.
        var openGroup = ctx.OpenKey == null ? null : visits.FirstOrDefault(v => v.Key == ctx.OpenKey)?.Group?.Id;
        var items = new List<RosterPacking.Item>();
        var folded = new HashSet<string>(StringComparer.Ordinal);
        foreach (var p in today)
        {
            var v = p.Visit;
            var group = v.Group;
            if (group is { Kind: ApptGroupKind.Join })
            {
                var members = Members(group, visits);
                // A join group that does not read as joined drops through to the shared or plain
                // visit card below. On the client side this happens whenever a member is missing
                // or has a client other than the viewer.
                if (Joins(group, members, ctx))
                {
                    // Only the first piece of a joined group makes the card, and later pieces of
                    // the same group are skipped. The card covers every piece of the group on the
                    // day, from the earliest start to the latest end.
                    if (!folded.Add(group.Id)) continue;
                    var bits = today.Where(x => x.Visit.Group?.Id == group.Id).ToList();
                    var joined = Joined(group, members, bits, ctx);
                    items.Add(new RosterPacking.Item(RosterCardModel.CardKind.JoinedShift, joined.Key,
                        bits.Min(x => x.Start), bits.Max(x => x.End)) { Content = joined, WorkerId = v.WorkerId });
                    continue;
                }
            }
            if (v.IsShared && ctx.Side == RosterSide.Admin)
            {
                var shared = Shared(p, ctx);
                items.Add(new RosterPacking.Item(RosterCardModel.CardKind.SharedShift, v.Key, p.Start, p.End)
                    { Content = shared, WorkerId = v.WorkerId, Red = shared.Tone == RosterCardModel.BoxTone.Error });
                continue;
            }
            var card = RosterCardModel.Visit(p, ctx);
            if (group is { Kind: ApptGroupKind.Travel } && ctx.Side == RosterSide.Admin) card = Travel(card, v, group, openGroup, ctx);
            items.Add(new RosterPacking.Item(RosterCardModel.CardKind.Visit, v.Key, p.Start, p.End)
                { Content = card, Cancelled = card.Cancelled, Red = card.Tone == RosterCardModel.BoxTone.Error, WorkerId = v.WorkerId });
        }
        return items;
    }

    /// <summary>The group's members that are not removed, in start order.</summary>
    static List<LayoutVisit> Members(LayoutGroup g, IReadOnlyList<LayoutVisit> visits) =>
        visits.Where(x => x.Group?.Id == g.Id && x.Phase != VisitPhase.Removed)
              .OrderBy(x => x.Start).ThenBy(x => x.Key, StringComparer.Ordinal).ToList();

    /// <summary>
    /// Whether a group reads as a joined shift. On the admin side it always does.
    /// Elsewhere it does only when every member is there and each member belongs to
    /// the viewing client alone.
    /// </summary>
    static bool Joins(LayoutGroup g, IReadOnlyList<LayoutVisit> members, RosterContext ctx) =>
        ctx.Side == RosterSide.Admin ||
        members.Count >= g.Count &&
        members.All(m => m.Clients.Count == 1 && m.Clients[0].Id == ctx.ClientId);

    /// <summary>
    /// The card for a shift shared by several clients. It has one title for them all
    /// and one timeline segment for each client who appears in this piece.
    /// </summary>
    public static RosterCardModel.Content Shared(RosterGeometry.Piece p, RosterContext ctx)
    {
        var v = p.Visit;
        // When the visit as a whole is cancelled, no client is live, even where a client's own
        // outcome is not a cancellation.
        var live = LayoutVisit.IsCancellation(v.Outcome) ? new List<LayoutClient>() : v.Clients.Where(c => !LayoutVisit.IsCancellation(c.Outcome)).ToList();
        // A visit with no clients is only cancelled by its own outcome. An empty client list is
        // never treated as "all cancelled".
        var cancelled = LayoutVisit.IsCancellation(v.Outcome) || v.Clients.Count > 0 && live.Count == 0;
        // When every client is cancelled, the title still names them all rather than showing an
        // empty name.
        var shown = live.Count == 0 ? v.Clients.ToList() : live;
        var total = shown.Count + v.OtherClients;
        // The house name wins over everything else. With hidden other clients, one visible client
        // shows by name and two or more show a count. Otherwise up to two names are joined with
        // "and", and more than two become "First + N others", for example four clients give "Ann +
        // 3 others".
        var title = v.HouseName is { } house ? $"{house} · {total} {(total == 1 ? "client" : "clients")}"
                  : v.OtherClients > 0 ? (v.Clients.Count switch { 0 => v.Title, 1 => v.Clients[0].Name, _ => $"Shared shift · {total} clients" })
                  : (shown.Count <= 2 ? string.Join(" and ", shown.Select(c => c.Name)) : shown[0].Name + " + " + (shown.Count - 1) + " others");
        var onNow = v.Start <= ctx.Now && v.End > ctx.Now;
        var (word, tone) = SharedWord(v, ctx, cancelled, v.Clients.Count - live.Count, onNow);
        var lapsed = v.OpenLapsed;
        // An open shift counts as paid until it lapses. A lapsed open shift is shown as cancelled
        // unless the visit is also marked paid.
        var paid = v.IsOpen && !lapsed || v.Paid;
        var (series, seriesTip) = RosterCardModel.SeriesOf(v);
        // One clipped segment per client who appears in this piece of the span, in the
        // order of their start.
        var segs = v.Clients.OrderBy(c => c.Start ?? v.Start)
                  .Select(c => (s: RosterGeometry.MinutesInto(p.Day, c.Start ?? v.Start), e: RosterGeometry.MinutesInto(p.Day, c.End ?? v.End), c))
                  .Where(x => x.e > p.Start && x.s < p.End)
                  .Select(x => (x.s, x.e, v.KindColour, v.Sleepover, LayoutVisit.IsCancellation(x.c.Outcome)));
        // The cover note is only shown when other clients are hidden and the card has neither a
        // house name nor two named clients to explain the count.
        var cover = v.OtherClients > 0 && v.HouseName == null && v.Clients.Count < 2 ? CoverBoard.Others(v.OtherClients) : null;
        return new RosterCardModel.Content
        {
            Kind = RosterCardModel.CardKind.SharedShift,
            Key = v.Key,
            Title = title,
            FirstName = v.HouseName ?? (v.OtherClients > 0 ? (v.Clients.Count == 1 ? RosterCardModel.First(v.Clients[0].Name) : title)
                : (shown.Count <= 2 ? string.Join(" and ", shown.Select(c => RosterCardModel.First(c.Name))) : RosterCardModel.First(shown[0].Name) + " + " + (shown.Count - 1) + " others")),
            Start = v.Start,
            End = v.End,
            Time = RosterView.Span(v.Start, v.End),
            StartTime = RosterView.Clock(v.Start),
            Word = word,
            WordTone = tone,
            Tone = RosterCardModel.ToneOf(tone, v.IsOpen && !lapsed, (cancelled || lapsed) && !paid),
            Away = v.IsOpen && v.WorkerAway,
            Paid = paid,
            Cancelled = cancelled || lapsed,
            Past = v.End <= ctx.Now,
            OnNow = onNow,
            Selected = ctx.OpenKey != null && ctx.OpenKey == v.Key,
            KindColour = v.KindColour,
            Type = RosterCardModel.TypeOf(new[] { v.KindName }, title),
            HolidayKey = RosterCardModel.HolidayKeyOf(v, v.Holiday == HolidayDecision.Taken && ctx.Side != RosterSide.Client),
            Place = v.HouseName == null ? v.Place : null,
            Suburb = v.HouseName == null ? v.Suburb : null,
            LinkMark = true,
            LinkTip = "Shared shift · one check-in and check-out · km split",
            Series = series,
            Shape = ctx.SeriesShape,
            SeriesTip = seriesTip,
            Tip = string.Join(" · ", new[] { title, v.Start.ToString("ddd d MMM", RosterView.En) + " " + RosterView.Span(v.Start, v.End), "Shared shift", cover, RosterCardModel.Who(v), word }.Where(x => !string.IsNullOrEmpty(x))) + " · " + seriesTip,
            Segments = Segments(v.Clients.Count > 0 ? segs : new[] { (p.Start, p.End, v.KindColour, v.Sleepover, cancelled) }, p.Start, p.End),
            Members = new[] { v },
        };
    }

    /// <summary>
    /// The word on a shared shift: what the shift needs now, with the first applying
    /// state winning.
    /// </summary>
    static (string? Word, RosterCardModel.WordTone Tone) SharedWord(LayoutVisit v, RosterContext ctx, bool allCancelled, int cancelled, bool onNow)
    {
        // A clash, an open shift or a pending hold takes its word from the shared state logic
        // before any of the shift's own states are checked. The order of the checks below is the
        // priority.
        if (v.Clash || v.IsOpen || v.PendingUntil is { } until && until > ctx.Now) return RosterCardModel.StateWord(v, ctx);
        if (v.Missed) return ("Missed", RosterCardModel.WordTone.Error);
        if (v.CantCome) return ("Can't come", RosterCardModel.WordTone.Warn);
        if (v.ArrivingAt is { } late) return ("Arriving " + RosterView.Clock(late), RosterCardModel.WordTone.Warn);
        if (v.Outcome is { } o) return (o == VisitOutcome.ProvisionalPay ? "Short notice · paid" : RosterView.Short(v.OutcomeWordsOf(o)), RosterCardModel.WordTone.None);
        if (allCancelled) return (v.Clients.Count > 0 && v.Clients.All(c => c.Outcome == VisitOutcome.ProvisionalPay) ? "Short notice · paid" : "Cancelled", RosterCardModel.WordTone.None);
        if (v.Phase == VisitPhase.AwaitingReview) return ("Review", RosterCardModel.WordTone.Warn);
        if (v.ZoneAgreed) return ("Agreed", RosterCardModel.WordTone.None);
        if (v.ZoneWord is { } zone) return (zone, RosterCardModel.WordTone.Warn);
        // While the shift is on, the partial-cancellation count and the holiday words are left off
        // the card.
        if (onNow) return (null, RosterCardModel.WordTone.None);
        if (cancelled > 0) return (cancelled + " cancelled", RosterCardModel.WordTone.None);
        if (HolidayDecisions.IsWorked(v.Holiday)) return ("PH Worked", RosterCardModel.WordTone.None);
        if (v.Holiday == HolidayDecision.Taken) return ("PH Taken", RosterCardModel.WordTone.None);
        return v.HolidayUndecided ? ("PH undecided", RosterCardModel.WordTone.Warn) : (null, RosterCardModel.WordTone.None);
    }

    /// <summary>
    /// A joined shift as Rostering shows it. Every member's piece is its own slice with
    /// its own colour. The card runs from the first member's start to the last member's
    /// end and is placed at the first member's place.
    /// </summary>
    public static RosterCardModel.Content Joined(LayoutGroup g, IReadOnlyList<LayoutVisit> members, IReadOnlyList<RosterGeometry.Piece> today, RosterContext ctx)
    {
        // today must not be empty, and members must not be empty either, because the first member
        // supplies the title, the place and the series.
        var d = today[0].Day;
        var s0 = today.Min(p => p.Start);
        var e0 = today.Max(p => p.End);
        var first = members[0];
        // The last member is the one that ends latest. It can differ from the last member in start
        // order when the members overlap.
        var last = members.MaxBy(m => m.End)!;
        var whom = ctx.Side == RosterSide.Client ? RosterCardModel.Who(first) : string.Join(" · ", members.Select(m => RosterCardModel.OtherParty(m, ctx)).Distinct());
        string? word;
        RosterCardModel.WordTone tone;
        if (members.Any(m => m.Clash)) { word = "Clash"; tone = RosterCardModel.WordTone.Error; }
        else if (members.Any(m => m.Phase == VisitPhase.AwaitingReview)) { word = "Review"; tone = RosterCardModel.WordTone.Warn; }
        else if (!members.Any(m => m.Start <= ctx.Now && m.End > ctx.Now)) { word = "Joined · " + Math.Max(g.Count, members.Count); tone = RosterCardModel.WordTone.Link; }
        else { word = null; tone = RosterCardModel.WordTone.None; }
        var colours = members.Select(m => m.KindColour).Distinct().ToList();
        var (series, seriesTip) = RosterCardModel.SeriesOf(first);
        return new RosterCardModel.Content
        {
            Kind = RosterCardModel.CardKind.JoinedShift,
            Key = "lk-" + g.Id + "-" + d.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture),
            Title = whom,
            FirstName = ctx.Side == RosterSide.Client ? RosterCardModel.ShortName(first, ctx) : string.Join(" · ", members.Select(m => RosterCardModel.ShortName(m, ctx)).Distinct()),
            Start = first.Start,
            End = last.End,
            Time = RosterView.Span(first.Start, last.End),
            StartTime = RosterView.Clock(first.Start),
            Word = word,
            WordTone = tone,
            Tone = RosterCardModel.ToneOf(tone, false, false),
            Paid = members.Any(m => m.Paid),
            Past = d.AddMinutes(e0) <= ctx.Now,
            OnNow = members.Any(m => m.Start <= ctx.Now && m.End > ctx.Now),
            Selected = ctx.OpenKey != null && members.Any(m => m.Key == ctx.OpenKey),
            KindColour = colours.Count == 1 ? colours[0] : RosterView.Violet,
            Type = RosterCardModel.TypeOf(members.Select(m => m.KindName), whom),
            Place = first.Place,
            Suburb = first.Suburb,
            LinkMark = true,
            LinkTip = "Joined shift · one check-in and check-out",
            Series = series,
            Shape = ctx.SeriesShape,
            SeriesTip = seriesTip,
            Tip = string.Join(" · ", new[] { whom, "Joined shift", JoinedSpan(members, g), string.Join(", ", members.Select(m => RosterView.Clock(m.Start) + " " + m.KindName)), "One check-in and check-out" }) + " · " + seriesTip,
            Segments = Segments(today.OrderBy(p => p.Start).Select(p => (p.Start, p.End, p.Visit.KindColour, p.Visit.Sleepover, p.Visit.AllCancelled)), s0, e0),
            OpensPopup = true,
            OpenAsClient = ctx.Side == RosterSide.Client,
            Members = members,
            GroupId = g.Id,
        };
    }

    /// <summary>The shift's whole span for a card that is only a fragment of it.</summary>
    public static string JoinedSpan(IReadOnlyList<LayoutVisit> members, LayoutGroup? g = null)
    {
        // The shift's span runs from the first member's start to the last member's end,
        // so a shift that wraps midnight prints the day it ends on.
        var times = members.Select(m => (m.Start, m.End)).Concat((g?.Members ?? []).Select(m => (m.Start, m.End))).ToList();
        // The group's own member times are merged in, so that a card showing only some members
        // still prints the whole shift.
        var a = times.Min(x => x.Start);
        var b = times.Max(x => x.End);
        // One tick is taken off before comparing dates, so a shift ending exactly at midnight does
        // not name the next day. For example 22:00 to 00:00 prints no end date, while 22:00 to
        // 06:00 prints the end day.
        var end = (b.AddTicks(-1).Date != a.Date ? b.AddTicks(-1).ToString("ddd d MMM", RosterView.En) + " " : "") + RosterView.Clock(b);
        // The count is the largest of the group's declared count, its member list and the members
        // passed in.
        var n = Math.Max(Math.Max(g?.Count ?? 0, g?.Members.Count ?? 0), members.Count);
        return a.ToString("ddd d MMM", RosterView.En) + " " + RosterView.Clock(a) + " – " + end + " · " + n + (n == 1 ? " shift" : " shifts");
    }

    /// <summary>
    /// A visit marked as part of a travel group. Who works it does not change, and
    /// neither does the row it sits on. The mark is the word giving its place in the
    /// group ("N of M") when the card has no word of its own, and the group's label
    /// in the link tip and the tip.
    /// </summary>
    public static RosterCardModel.Content Travel(RosterCardModel.Content card, LayoutVisit v, LayoutGroup g, string? openGroupId, RosterContext ctx)
    {
        var n = g.Index + " of " + g.Count;
        var label = string.IsNullOrEmpty(g.Name) ? n : g.Name + " · " + n;
        // A card that already has a word keeps it, so a state such as "Missed" outranks the group
        // position.
        var bare = card.Word == null;
        return card with
        {
            Word = bare ? n : card.Word,
            WordTone = bare ? RosterCardModel.WordTone.Link : card.WordTone,
            LinkMark = true,
            LinkTip = "Travel group " + label + " · travel and km shared",
            GroupSiblingOpen = openGroupId == g.Id && ctx.OpenKey != v.Key,
            Tip = card.Tip + " · Travel group " + label + " · drive shared across the group",
            GroupId = g.Id,
            GroupLabel = label,
        };
    }

    /// <summary>The policy behind a travel group, in plain words, for every group.</summary>
    public static string TravelFoot(LayoutGroup g, int clients)
    {
        // Any split, cap or charge that is not named falls back to even, once for the group, and
        // the next shift.
        var split = g.Split switch { GroupShareSplit.ByHours => "by hours", GroupShareSplit.BySet => "set by hand", _ => "evenly" };
        var cap = g.Cap switch { GroupTravelCap.PerClient => "on each client's share", GroupTravelCap.Never => "never", _ => "once for the group" };
        var charge = g.Charge switch { GroupShareCharge.InsideVisit => "to each client's funding line", GroupShareCharge.None => "to no one", _ => "inside each client's next shift" };
        return $"Travel group · each shift has its own check-in and check-out. The drive there and back and the legs between are shared across the {clients} {(clients == 1 ? "client" : "clients")} ({split}), capped {cap}, charged {charge}.";
    }

    /// <summary>
    /// One timeline band per part, placed as a fraction of the span from s0 to e0.
    /// Each band is at least a quarter of an hour wide.
    /// </summary>
    static IReadOnlyList<RosterCardModel.Segment> Segments(IEnumerable<(double S, double E, string Colour, bool Sleepover, bool Red)> parts, double s0, double e0)
    {
        // The floor of one minute keeps a zero-length span from dividing by zero. Every band then
        // clamps to the range 0 to 1.
        var span = Math.Max(1, e0 - s0);
        double f(double m) => Math.Clamp((m - s0) / span, 0, 1);
        // The quarter-hour floor applies before clamping, so a band that starts near e0 can still
        // end at 1 and show narrower than fifteen minutes. Only the first band is flagged as
        // first.
        return parts.Select((x, i) => new RosterCardModel.Segment(f(x.S), f(Math.Max(x.E, x.S + 15)), x.Colour, x.Sleepover, x.Red, i == 0)).ToList();
    }
}
