namespace Raldalio.Client.Appointments;

// Lays out the cards for one column of the week calendar: short back-to-back
// visits of one worker fold into a run, short cards are stretched to a floor,
// overlapping visits of two workers are trimmed as a handover, crowded
// clusters fold into an overlap or stack card, and the rest get side-by-side
// lanes.
public static class RosterPacking
{
    // Shortest length, in minutes, a short card is drawn at.
    public const double FloorMinutes = 30;

    // Short back-to-back visits of one worker fold into a run from this many.
    public const int RunAtLeast = 3;

    // Lane width a column must give two cards for a row of short cards to be
    // laid out as it is rather than on half-hour steps.
    public const double MinLanePx = 110;

    // Lane width below which a cluster of cards that never overlap at once is
    // folded into one overlap card.
    public const double MinSideBySidePx = 64;

    // Column width below which a worker's short visits fold into runs.
    public const double RunNeedsPx = 120;

    // Most lanes a worker's column lays side by side.
    public const int StaffLaneCap = 3;

    // Most lanes a client's column lays side by side.
    public const int ClientLaneCap = 6;

    // How far a column's content stops short of the gutter.
    public const double ColumnInsetPx = 14;

    // Two workers' visits that overlap by at most this much are a handover.
    public const double HandoverMinutes = 30;

    // A stack begins where this many cards are open at once.
    public const int StackAtLeast = 3;

    // "Back to back" with the slack a cluster already takes for a gap.
    private const double Touch = 0.5;
    /// <summary>
    /// Tolerance for comparing minute values computed in floating point.
    /// </summary>
    private const double Tiny = 1e-6;

    // Minutes in a day; nothing is drawn past its end.
    private const double DayMinutes = 1440;

    public static Options For(RosterSide side, double quarterPx, double columnPx,
        CardMetrics metrics, bool everyCard = false)
    {
        // For example, with a 20px quarter-hour, 30px is 22.5 minutes. A zero quarter height
        // yields infinity, so no short card counts as holding a line.
        double Minutes(double px) => quarterPx > 0 ? px / quarterPx * 15 : double.PositiveInfinity;

        // The lanes share the column width less the inset kept clear of the gutter.
        var area = columnPx - ColumnInsetPx;
        if (everyCard)
            return new Options { Floor = true, NoFold = true, LaneCap = int.MaxValue, LaneAreaPx = area, LineMinutes = Minutes(metrics.PadPx + metrics.LinePx) };
        if (side != RosterSide.Client)
            return new Options { Runs = quarterPx < 24 || area < RunNeedsPx, Floor = true, LaneCap = StaffLaneCap, LaneAreaPx = area, LineMinutes = Minutes(metrics.PadPx + metrics.LinePx) };
        // Client columns neither fold runs nor floor cards, and they allow up to ClientLaneCap
        // lanes.
        return new Options { HalfHourAtLeast = true, LaneCap = ClientLaneCap, LaneAreaPx = area };
    }

    // Sorts the cards, folds runs, applies the floor and the handovers, then
    // folds crowded clusters and assigns lanes.
    public static IReadOnlyList<Placed> Pack(IReadOnlyList<Item> items, Options o)
    {
        // At equal starts, live cards come before cancelled ones and longer cards before shorter.
        // The ordinal key breaks remaining ties, so the lane order is the same on every run.
        var list = items.OrderBy(i => i.Start).ThenBy(i => i.Cancelled)
                        .ThenByDescending(i => i.End).ThenBy(i => i.Key, StringComparer.Ordinal).ToList();
        if (o.Runs) list = FoldRuns(list);

        var slots = list.Select(i => new Slot(i)).ToList();
        if (o.Floor) Floor(slots, o);
        else if (o.HalfHourAtLeast)
            foreach (var s in slots)
                s.E = Math.Min(DayMinutes, Math.Max(s.E, s.S + FloorMinutes));

        // Handovers come after the floor, so a stretched end is what gets trimmed back to the
        // midpoint.
        Handovers(slots);

        // Folding runs before lane assignment, so lanes are counted for the cards actually drawn.
        return Lanes(Crowd(slots, o), o.LaneCap);
    }

    // CSS placing a card in `lane` of `lanes` within its column, leaving the
    // 14px inset; a single lane takes the whole column.
    public static string LaneStyle(int lane, int lanes) =>
        lanes > 1
            ? FormattableString.Invariant($"left:calc({lane} * (100% - 14px) / {lanes} + 2px);right:auto;width:calc((100% - 14px) / {lanes} - 4px)")
            : "left:3px;right:16px";

    // Lanes this cluster would need if it were not cut off at the column's
    // width — the number a wide column's layout uses.
    public static int LanesNeeded(IReadOnlyList<Item> items, Options o) =>
        Pack(items, o with { LaneAreaPx = double.PositiveInfinity }).Select(p => p.Lanes).DefaultIfEmpty(1).Max();

    // Two different workers' visits where the second starts inside the first,
    // ends after it, and the overlap is no longer than HandoverMinutes.
    public static bool IsHandover(Item a, Item b) =>
        a.WorkerId != b.WorkerId && b.Start > a.Start + Tiny && b.Start < a.End - Tiny
        && b.End > a.End + Tiny && a.End - b.Start <= HandoverMinutes + Tiny;

    // Two cards end to end: the first ends exactly where the second begins
    // (within the slack a cluster already allows for a gap).
    private static bool Touches(Item a, Item b) => Math.Abs(b.Start - a.End) < Touch;

    // A live visit shorter than FloorMinutes.
    private static bool IsShortVisit(Item i) => i.Kind == RosterCardModel.CardKind.Visit && !i.Cancelled && i.Minutes < FloorMinutes - Tiny;

    // Cancelled cards never fold into a run themselves; those lying within a
    // run's span are kept with it as uncounted, the rest are appended back.
    private static List<Item> FoldRuns(List<Item> list)
    {
        var cancelled = list.Where(i => i.Cancelled).ToList();
        // Cancelled cards that lie inside a run.
        var absorbed = new HashSet<Item>(ReferenceEqualityComparer.Instance);

        var live = list.Where(i => !i.Cancelled).ToList();
        var result = new List<Item>();
        for (var i = 0; i < live.Count;)
        {
            var j = i;
            // The first card is tested too, so a card that is not a short visit forms a run of one
            // and passes through unchanged.
            while (IsShortVisit(live[i]) && j + 1 < live.Count
                && IsShortVisit(live[j + 1]) && live[j + 1].WorkerId == live[j].WorkerId && Touches(live[j], live[j + 1])) j++;
            var run = live.GetRange(i, j - i + 1);
            if (run.Count >= RunAtLeast)
            {
                // Only cancelled cards lying wholly inside the run's span, give or take Touch,
                // travel with it as uncounted members.
                var members = cancelled.Where(c => c.Start >= run[0].Start - Touch && c.End <= run[^1].End + Touch).ToList();
                absorbed.UnionWith(members);
                result.Add(new Item(RosterCardModel.CardKind.Run, "run-" + run[0].Key, run[0].Start, run[^1].End)
                    { Members = run, Uncounted = members, WorkerId = run[0].WorkerId });
            }
            else result.AddRange(run);
            i = j + 1;
        }
        result.AddRange(cancelled.Where(c => !absorbed.Contains(c)));
        // The list is sorted again because a run card takes its first member's start, and the kept
        // cancelled cards were appended at the end.
        return result.OrderBy(i => i.Start).ThenBy(i => i.Cancelled).ThenByDescending(i => i.End).ThenBy(i => i.Key, StringComparer.Ordinal).ToList();
    }

    // Short single cards (not groups, without tails) are drawn at least
    // FloorMinutes long. Back-to-back rows of them are either stretched toward
    // the next card or stood on half-hour steps, depending on the column width.
    private static void Floor(List<Slot> slots, Options o)
    {
        static bool Floored(Slot s) =>
            !s.Item.Cancelled && !s.Item.IsGroup && s.Item.Kind != RosterCardModel.CardKind.Overlap
            && s.Item.Tails.Count == 0 && s.Item.Minutes < FloorMinutes - Tiny;

        // Whether the column is too narrow to give two cards MinLanePx each.
        var oneLane = o.LaneAreaPx / 2 < MinLanePx - Tiny;
        var cards = slots.Where(s => !s.Item.Cancelled).ToList();
        for (var i = 0; i < cards.Count;)
        {
            if (!Floored(cards[i])) { i++; continue; }
            var j = i;
            while (j + 1 < cards.Count && Floored(cards[j + 1]) && Touches(cards[j].Item, cards[j + 1].Item)) j++;
            var run = cards.GetRange(i, j - i + 1);
            if (run.Count == 1 || oneLane && run.All(x => x.Item.Minutes >= o.LineMinutes - Tiny))
            {
                // A lone card, or a narrow column's row whose cards each hold a
                // line: each stretches toward the next card's start, at most to
                // FloorMinutes.
                foreach (var x in run)
                {
                    // This searches all slots, not just the live cards, so a cancelled card
                    // starting later also limits the stretch. With no later card the stretch limit
                    // is the day's end.
                    var nextStart = slots.Where(s => !ReferenceEquals(s, x) && s.Item.Start >= x.Item.Start).Select(s => s.Item.Start).DefaultIfEmpty(DayMinutes).Min();
                    // The card never ends before its own end, and it stretches only up to the next
                    // start or FloorMinutes, whichever comes first. A 10-minute card at 600 with
                    // the next card at 615 ends at 615. With the next card at 640 it ends at 630.
                    x.E = Math.Max(x.Item.End, Math.Min(Math.Min(nextStart, DayMinutes), x.Item.Start + FloorMinutes));
                }
            }
            else
                // Otherwise the row is stood on half-hour steps, two cards to a
                // step.
                for (var k = 0; k < run.Count; k++)
                {
                    // Integer division puts two cards on each half-hour step. For a row starting
                    // at 600, cards 0 and 1 start at 600 and cards 2 and 3 at 630. The clamp keeps
                    // the last step starting no later than 1410, so it still fits a whole
                    // FloorMinutes before the day ends.
                    run[k].S = Math.Min(run[0].Item.Start + k / 2 * FloorMinutes, DayMinutes - FloorMinutes);
                    run[k].E = Math.Min(DayMinutes, run[k].S + FloorMinutes);
                }
            i = j + 1;
        }
    }

    // Pairs two workers' visits that hand over. Only a pair no other live card
    // overlaps is cut, each back to the middle of their overlap.
    private static void Handovers(List<Slot> slots)
    {
        bool Can(Slot s) => s.Item.Kind == RosterCardModel.CardKind.Visit && !s.Item.Cancelled && !s.Item.Red && s.Item.WorkerId != null
            && s.Item.Tails.Count == 0;
        var visits = slots.Where(Can).OrderBy(s => s.Item.Start).ThenBy(s => s.Item.Key, StringComparer.Ordinal).ToList();
        foreach (var a in visits)
        {
            // Each visit hands over out at most once and in at most once, so chains of handovers
            // pair up one link at a time.
            if (a.HandoverOut != null) continue;
            var b = visits.FirstOrDefault(x => x.HandoverIn == null && !ReferenceEquals(a, x) && IsHandover(a.Item, x.Item));
            // The pair is cut only when no third live card overlaps the window from b's start to
            // a's end. Otherwise both keep their full extents.
            if (b == null || slots.Any(s => !ReferenceEquals(s, a) && !ReferenceEquals(s, b) && !s.Item.Cancelled
                && s.Item.Start < a.Item.End - Tiny && b.Item.Start < s.Item.End - Tiny)) continue;
            // For a = 540–600 and b = 580–640, mid is 590, so a is drawn to 590 and b from 590.
            var mid = (b.Item.Start + a.Item.End) / 2;
            // Tiny keeps each cut card at a positive drawn length, even when mid falls outside its
            // drawn extent.
            a.E = Math.Max(a.S + Tiny, Math.Min(a.E, mid));
            b.S = Math.Min(b.E - Tiny, Math.Max(b.S, mid));
            a.HandoverOut = b.Item;
            b.HandoverIn = a.Item;
        }
    }

    // Visits and together-cards that are not red can be folded.
    private static bool Foldable(Slot s) =>
        s.Item.Kind is RosterCardModel.CardKind.Visit or RosterCardModel.CardKind.Together && !s.Item.Red;

    // Folds crowded clusters: chains of three or more at once become stack
    // cards; a cluster needing more lanes than the cap, or too narrow while
    // never overlapping twice at once, folds its foldable cards into one
    // overlap card. With NoFold every card is kept as it is.
    private static List<Slot> Crowd(List<Slot> slots, Options o)
    {
        if (o.NoFold) return slots;

        var result = new List<Slot>();
        foreach (var cluster in Clusters(slots))
        {
            // A lone card has nothing to fold against.
            if (cluster.Count < 2) { result.AddRange(cluster); continue; }
            var stacks = Stacks(cluster);
            if (stacks.Count > 0)
            {
                // Every stack across the column folds at once, not just one of them.
                var stacked = new HashSet<Slot>(stacks.SelectMany(s => s), ReferenceEqualityComparer.Instance);
                // Cards outside every stack stay as they are beside the stack cards.
                result.AddRange(cluster.Where(s => !stacked.Contains(s)));
                result.AddRange(stacks.Select(s => Fold(RosterCardModel.CardKind.Stack, "st-", s)));
                continue;
            }
            var lanes = LaneCount(cluster);
            var characters = cluster.Where(Foldable).ToList();
            // Only live foldable cards count toward how many are open at once.
            var atOnce = AtOnce(characters.Where(s => !s.Item.Cancelled).Select(s => s.Item).ToList());
            // A cluster keeps its lanes when they fit the cap and each lane is at least
            // MinSideBySidePx wide, or when two foldable cards are open at once. For example,
            // 106px over 2 lanes gives 53px, so those cards fold only if they never overlap.
            var divides = lanes <= o.LaneCap && (o.LaneAreaPx / lanes >= MinSideBySidePx || atOnce >= 2);
            // With fewer than two foldable cards there is nothing to fold into one card.
            if (divides || characters.Count < 2) { result.AddRange(cluster); continue; }

            var slickers = cluster.Where(s => !characters.Contains(s)).ToList();
            result.AddRange(slickers);
            result.Add(Fold(RosterCardModel.CardKind.Overlap, "ov-", characters));
        }
        return result;
    }

    // One card standing for the given slots, spanning their times and drawn
    // extents.
    private static Slot Fold(RosterCardModel.CardKind kind, string prefix, IReadOnlyList<Slot> slots)
    {
        var members = slots.OrderBy(s => s.Item.Start).ThenBy(s => s.Item.Cancelled).ThenBy(s => s.Item.Key, StringComparer.Ordinal)
            .Select(s => s.Item).ToList();
        // The key is taken from the earliest member, so the same members always give the same key.
        return new Slot(new Item(kind, prefix + members[0].Key, members.Min(m => m.Start), members.Max(m => m.End))
            { Members = members, WorkerId = members[0].WorkerId })
        {
            // The drawn extent comes from the slots, so floors and handover cuts carry over to the
            // folded card.
            S = slots.Min(s => s.S),
            E = slots.Max(s => s.E),
        };
    }

    // How many visits are open at once, at most.
    public static int AtOnce(IReadOnlyList<Item> items) => items.Select(
        t => items.Count(i => i.Start <= t.Start + Tiny && i.End > t.Start + Tiny)).DefaultIfEmpty(0).Max();

    // Stacks within a cluster: live foldable cards that are open while at
    // least StackAtLeast are open at once, joined by overlap into chains.
    private static List<List<Slot>> Stacks(List<Slot> cluster)
    {
        // Cancelled cards follow whatever chain they sit within and never
        // stand a stack up alone.
        var live = cluster.Where(s => Foldable(s) && !s.Item.Cancelled).ToList();
        if (live.Count < StackAtLeast) return [];
        // A card carries a stack if some card starting within it has StackAtLeast or more cards
        // open at that start.
        var carriers = live.Where(v => live.Any(t => t.Item.Start >= v.Item.Start - Tiny && t.Item.Start < v.Item.End - Tiny
            && live.Count(q => q.Item.Start <= t.Item.Start + Tiny && q.Item.End > t.Item.Start + Tiny) >= StackAtLeast)).ToList();
        var clusters = new List<List<Slot>>();
        foreach (var v in carriers.OrderBy(s => s.Item.Start))
        {
            // A carrier overlapping several chains merges them all into the first one. This way a
            // card bridging two chains yields one stack.
            var joined = clusters.Where(st => st.Any(x => x.Item.Start < v.Item.End - Tiny && v.Item.Start < x.Item.End - Tiny)).ToList();
            if (joined.Count == 0) clusters.Add([v]);
            else
            {
                joined[0].Add(v);
                foreach (var other in joined.Skip(1)) { joined[0].AddRange(other); clusters.Remove(other); }
            }
        }
        foreach (var st in clusters)
        {
            var from = st.Min(x => x.Item.Start);
            var to = st.Max(x => x.Item.End);
            // Cancelled foldable cards inside the stack's span join it, so they are not drawn
            // beside the stack card.
            st.AddRange(cluster.Where(c => Foldable(c) && c.Item.Cancelled && c.Item.Start >= from - Tiny && c.Item.End <= to + Tiny));
        }
        return clusters;
    }

    // Gives each card of a cluster the first free lane; the lane count is
    // capped at `cap`, and cards past it share the last lane.
    private static IReadOnlyList<Placed> Lanes(List<Slot> slots, int cap)
    {
        var result = new List<Placed>();
        foreach (var cluster in Clusters(slots))
        {
            var freeAt = new List<double>();
            var lanes = new List<int>();
            foreach (var s in cluster)
            {
                // The first lane that is free by this card's drawn start is reused. A new lane is
                // opened only when none is free.
                var lane = freeAt.FindIndex(e => e <= s.S + Tiny);
                if (lane < 0) { lane = freeAt.Count; freeAt.Add(s.E); } else freeAt[lane] = s.E;
                lanes.Add(lane);
            }
            // Cards in lanes past the cap are drawn in the last lane. The count is never below
            // one.
            var count = Math.Max(1, Math.Min(cap, freeAt.Count));
            result.AddRange(cluster.Select((s, i) => new Placed(s.Item, s.S, s.E, Math.Min(lanes[i], count - 1), count)
                { HandoverIn = s.HandoverIn, HandoverOut = s.HandoverOut }));
        }
        return result;
    }

    // Slots whose drawn time ranges overlap end to end form one cluster — the
    // same unit the lane packing and the crowd fold work within.
    private static List<List<Slot>> Clusters(IEnumerable<Slot> slots)
    {
        var clusters = new List<List<Slot>>();
        List<Slot>? current = null;
        var end = double.NegativeInfinity;
        foreach (var s in slots.OrderBy(s => s.S).ThenBy(s => s.Item.Start).ThenByDescending(s => s.E)
            .ThenBy(s => s.Item.Key, StringComparer.Ordinal))
        {
            // A card starting at or after the running end begins a new cluster. So end-to-end
            // cards are separate clusters and each takes the full width.
            if (current == null || s.S >= end - Tiny) clusters.Add(current = []);
            current.Add(s);
            end = Math.Max(end, s.E);
        }
        return clusters;
    }

    /// <summary>
    /// This uses the same first-free-lane packing as Lanes, but without the cap, so Crowd can tell
    /// when the cap would be exceeded.
    /// </summary>
    private static int LaneCount(IReadOnlyList<Slot> cluster)
    {
        var freeAt = new List<double>();
        foreach (var s in cluster)
        {
            var lane = freeAt.FindIndex(e => e <= s.S + Tiny);
            if (lane < 0) freeAt.Add(s.E); else freeAt[lane] = s.E;
        }
        return freeAt.Count;
    }

    // One card as it sits in its column.
    public sealed record Item(RosterCardModel.CardKind Kind, string Key, double Start, double End)
    {
        // What the card shows.
        public RosterCardModel.Content Content { get; init; }

        public bool Cancelled { get; init; }
        public bool Red { get; init; }

        // The worker the visit is for.
        public int? WorkerId { get; init; }

        // Cards a run, overlap or stack folds together, and the cancelled
        // cards a run absorbed.
        public IReadOnlyList<Item> Members { get; init; } = [];
        public IReadOnlyList<Item> Uncounted { get; init; } = [];
        public IReadOnlyList<Tail> Tails { get; init; } = [];

        public bool IsGroup => Kind is RosterCardModel.CardKind.Overlap or RosterCardModel.CardKind.Stack;
        public double Minutes => End - Start;

        // Every extent drawn for this card, its tails included.
        public double SpanStart => Tails.Count == 0 ? Start : Math.Min(Start, Tails.Min(t => t.Start));
        public double SpanEnd => Tails.Count == 0 ? End : Math.Max(End, Tails.Max(t => t.End));
    }

    // An extra extent drawn with a card, with what it shows.
    public sealed record Tail(double Start, double End, RosterCardModel.Content Content);
    public sealed record Placed(Item Item, double DrawnStart, double DrawnEnd, int Lane, int Lanes)
    {
        // The cards this one was cut against for a handover.
        public Item? HandoverIn { get; init; }
        public Item? HandoverOut { get; init; }
    }

    private sealed class Slot(Item item)
    {
        public Item Item { get; } = item;
        /// <summary>
        /// A slot's drawn extent starts out as the card's full span, its tails included.
        /// </summary>
        public double S { get; set; } = item.SpanStart;
        public double E { get; set; } = item.SpanEnd;
        public Item? HandoverIn { get; set; }
        public Item? HandoverOut { get; set; }
    }

    public sealed record Options
    {
        public bool Runs { get; init; }
        public bool Floor { get; init; }
        public bool HalfHourAtLeast { get; init; }
        public int LaneCap { get; init; } = StaffLaneCap;

        // Every card is kept as it is; nothing folds.
        public bool NoFold { get; init; }

        // Width the lanes share, and the length in minutes that holds a line
        // of a card's content.
        public double LaneAreaPx { get; init; } = double.PositiveInfinity;
        public double LineMinutes { get; init; } = double.PositiveInfinity;
    }
}
