namespace Raldalio.Client.Appointments;


/// <summary>
/// Crowding in the roster: the card for the rest of a cancelled shift, one box for visits running
/// together, stacks for visits that overlap, and the words for a handover between two shifts.
/// </summary>
public static class RosterCrowds
{
    /// <summary>
    /// Visits this close together count as starting and stopping together.
    /// </summary>
    public const double TogetherWithinMinutes = 15d;

    /// <summary>
    /// The bit of a cancelled visit that proceeded in part of its time — the same box and word as the
    /// ghost it is handed beside, so head and rest read as one.
    /// </summary>
    public static RosterCardModel.Content Tail(RosterCardModel.Content cancelled,
        RosterCardModel.Ghost ghost, string part, DateTime start, DateTime end, bool after,
        RosterContext ctx) => new()
    {
        Kind = RosterCardModel.CardKind.Tail,
        Key = "tl-" + part,
        Title = ghost.Name, FirstName = ghost.FirstName,
        Start = start, End = end, Time = RosterView.Span(start, end), StartTime = RosterView.Clock(start),
        Word = ghost.Word,
        Tone = RosterCardModel.BoxTone.Void,
        Paid = false, Cancelled = true, Past = end <= ctx.Now,
        KindColour = cancelled.KindColour,
        Tip = "Rest of a cancelled shift: " + ghost.Name + ", " + ghost.Time + " (" + ghost.Word + ") · " +
              string.Join(", ", ghost.InPlace.Select(v => RosterCardModel.OtherParty(v, ctx)).Distinct()) + " went ahead in part of its time · choose to see what happened",
        OpensPopup = true,
        OpenAsClient = ctx.Side == RosterSide.Client,
        Members = [ghost.Visit],
        Ghosts = [ghost],
        TailAfter = after,
    };

    /// <summary>
    /// Joins visits that run together into one box, so coverage reads as one thing and a row of small
    /// boxes no longer repeats the same times.
    ///
    /// Only on the client's side, and only among visits of different workers.
    /// </summary>
    public static IReadOnlyList<RosterPacking.Item> Together(IReadOnlyList<RosterPacking.Item> items, RosterContext ctx)
    {
        // Other sides get the input list back unchanged.
        if (ctx.Side != RosterSide.Client)
            return items;
        // Ordering by start and then by ordinal key makes the grouping, and so the box keys, the
        // same on every run.
        var eligible = items.Where(i => CanJoin(i, ctx))
            .OrderBy(i => i.Start).ThenBy(i => i.Key, StringComparer.Ordinal)
            .ToList();
        if (eligible.Count < 2)
            return items;
        // Items are tracked by reference, so two items that compare equal are still taken
        // separately.
        var taken = new HashSet<RosterPacking.Item>(ReferenceEqualityComparer.Instance);
        var made = new List<RosterPacking.Item>();
        // Seeds are taken in start order, so the earliest free visit claims its partners first. A
        // later seed only gathers what is still untaken.
        foreach (var seed in eligible)
        {
            if (taken.Contains(seed)) continue;
            var group = new List<RosterPacking.Item> { seed };
            // Each candidate is measured against the seed only, not against every member already
            // in the group. Two members can therefore differ by up to 30 minutes, for example 9:00
            // and 9:30 around a 9:15 seed. A worker enters a group at most once.
            foreach (var other in eligible)
                if (!taken.Contains(other) && !group.Contains(other)
                    && group.All(g => g.WorkerId != other.WorkerId)
                    && IsTogether(seed, other))
                    group.Add(other);
            // A lone seed is not marked taken, so a later seed may still pull it into its own
            // group.
            if (group.Count < 2) continue;
            taken.UnionWith(group);
            var content = TogetherCard(group.Select(g => g.Content).ToList(), ctx);
            made.Add(new RosterPacking.Item(RosterCardModel.CardKind.Together, content.Key,
                group.Min(g => g.Start), group.Max(g => g.End)) { Content = content, Members = group });
        }
        if (made.Count == 0)
            return items;
        // The joined boxes replace their members and are re-sorted with the rest. Items never
        // eligible keep their place in the order.
        return items.Where(i => !taken.Contains(i)).Concat(made)
            .OrderBy(i => i.Start).ThenBy(i => i.Key, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// The bound sits a hair above 15 so that visits exactly a quarter hour apart still count as
    /// together when the double subtraction lands slightly over 15. Both the starts and the ends
    /// must fall within it.
    /// </summary>
    public static bool IsTogether(RosterPacking.Item a, RosterPacking.Item b) =>
        Math.Abs(a.Start - b.Start) <= 15.000001
        && Math.Abs(a.End - b.End) <= 15.000001;

    private static bool CanJoin(RosterPacking.Item i, RosterContext ctx) =>
        i.Kind == RosterCardModel.CardKind.Visit && !i.Cancelled && !i.Red && i.WorkerId is { } &&
        i.Tails.Count == 0 && i.Content is { Members.Count: 1, Leave: false } one &&
        RosterGhosts.GoesAhead(one.Members[0], ctx);

    /// <summary>
    /// One box for visits running together, in the colours they already wear.
    /// </summary>
    public static RosterCardModel.Content TogetherCard(IReadOnlyList<RosterCardModel.Content> cards, RosterContext ctx)
    {
        var members = cards.SelectMany(c => c.Members).OrderBy(v => v.Start).ThenBy(v => v.Key, StringComparer.Ordinal).ToList();
        var names = members.Select(v => RosterCardModel.First(RosterCardModel.Who(v))).ToList();
        var who = string.Join(" + ", names);
        var start = cards.Min(c => c.Start);
        var end = cards.Max(c => c.End);
        var colours = cards.Select(c => c.KindColour).Distinct().ToList();
        var places = cards.Select(c => (c.Place, c.Suburb)).Distinct().ToList();
        // Only when the pairing agrees on it — two different words in one box is not one word, and an
        // error is not smoothed over by its partner being fine.
        var words = cards.Where(c => c.Word is not null).ToList();
        // An error on any card wins, then a warn. Otherwise a word shows only when every card has
        // one and all the words match.
        var one = words.FirstOrDefault(c => c.WordTone == RosterCardModel.WordTone.Error)
                  ?? words.FirstOrDefault(c => c.WordTone == RosterCardModel.WordTone.Warn)
                  ?? (words.Count == cards.Count && words.Select(c => c.Word).Distinct().Count() == 1 ? words[0] : null);
        // Ghosts shared by several cards appear once.
        var ghosts = cards.SelectMany(c => c.Ghosts).Distinct().ToList();
        return new RosterCardModel.Content
        {
            Kind = RosterCardModel.CardKind.Together,
            Key = "tg-" + members[0].Key,
            Title = who, FirstName = who,
            Start = start, End = end,
            Time = RosterView.Span(start, end), StartTime = RosterView.Clock(start),
            Word = one?.Word, WordTone = one?.WordTone ?? RosterCardModel.WordTone.None,
            // One warn among the visits makes the box a warn.
            Tone = cards.Any(c => c.Tone == RosterCardModel.BoxTone.Warn)
                ? RosterCardModel.BoxTone.Warn : RosterCardModel.BoxTone.Attn,
            Paid = cards.All(c => c.Paid), Past = cards.All(c => c.Past),
            OnNow = cards.Any(c => c.OnNow), Selected = cards.Any(c => c.Selected),
            KindColour = colours.Count == 1 ? colours[0] : "",
            Type = RosterCardModel.TypeOf(members.Select(v => v.KindName), who),
            Place = places.Count == 1 ? places[0].Place : null,
            Suburb = places.Count == 1 ? places[0].Suburb : null,
            Shape = ctx.SeriesShape,
            Tip = members.Count + " staff together: " + string.Join(" and ", members.Select(RosterCardModel.Who)) + " · " +
                  start.ToString("ddd d MMM", RosterView.En) + " " +
                  string.Join(", ", members.Select(v => RosterCardModel.First(RosterCardModel.Who(v)) + " " + RosterView.Span(v.Start, v.End))) +
                  (ghosts.Count > 0 ? " · " + RosterGhosts.TipOf(ghosts) : "") +
                  " · choose to list them",
            OpensPopup = true,
            OpenAsClient = ctx.Side == RosterSide.Client,
            Members = members.Concat(ghosts.Select(g => g.Visit)).DistinctBy(v => v.Key).ToList(),
            Ghosts = ghosts,
        };
    }

    /// <summary>
    /// Visits that overlap collapse to one card with their total, so a column reads as stacks rather
    /// than as every shift on its own. Only the live ones are counted.
    /// </summary>
    public static RosterCardModel.Content Stack(IReadOnlyList<RosterCardModel.Content> cards, RosterContext ctx)
    {
        // Only members of cards that are not cancelled are counted and named.
        var members = cards.Where(c => !c.Cancelled).SelectMany(c => c.Members)
            .OrderBy(v => v.Start).ThenBy(v => v.Key, StringComparer.Ordinal).ToList();
        var all = members.Select(v => RosterCardModel.ShortName(v, ctx)).ToList();
        // Beyond two names the rest become a count, so four members read as "A, B +2".
        var who = all.Count > 2
            ? string.Join(", ", all.Take(2)) + " +" + (all.Count - 2)
            : string.Join(", ", all);
        // The span covers every card, including cancelled ones, so it can reach past the live
        // shifts.
        var start = cards.Min(c => c.Start);
        var end = cards.Max(c => c.End);
        var colours = cards.Select(c => c.KindColour).Distinct().ToList();
        // Handovers are no part of a stack's count, so a column's running total stands on its own.
        var handover = cards.SelectMany(c => c.Ghosts).Select(g => g.Visit).DistinctBy(v => v.Key).ToList();
        // Members of cancelled cards and handover visits are added together for the note. Two
        // cancelled members and one handover read as "3 cancelled, not counted".
        var cancelled = cards.Where(c => c.Cancelled).SelectMany(c => c.Members).Count() + handover.Count;
        return new RosterCardModel.Content
        {
            Kind = RosterCardModel.CardKind.Stack,
            Key = "st-" + cards[0].Key,
            Title = who, FirstName = who,
            Start = start, End = end,
            Time = RosterView.Span(start, end), StartTime = RosterView.Clock(start),
            Tone = cards.Any(c => c.Tone == RosterCardModel.BoxTone.Warn) ? RosterCardModel.BoxTone.Warn : RosterCardModel.BoxTone.Attn,
            // One kind when the stack agrees on it.
            KindColour = colours.Count == 1 ? colours[0] : "",
            Past = cards.All(c => c.Past),
            OnNow = cards.Any(c => c.OnNow), Selected = cards.Any(c => c.Selected),
            Shape = ctx.SeriesShape,
            Tip = "Stack of " + members.Count + " shifts at once · " +
                  string.Join(" · ", members.Select(v => RosterView.Span(v.Start, v.End) + " " + RosterCardModel.OtherParty(v, ctx))) +
                  (cancelled > 0 ? " · " + cancelled + " cancelled, not counted" : "") +
                  " · choose to list them",
            OpensPopup = true,
            OpenAsClient = ctx.Side == RosterSide.Client,
            Members = cards.SelectMany(c => c.Members).Concat(handover).DistinctBy(v => v.Key).ToList(),
            Count = members.Count,
        };
    }

    /// <summary>
    /// The words for a handover between two passes. <paramref name="self"/> is the open pass and
    /// <paramref name="other"/> the one it is joined to; <paramref name="incoming"/> tells whether the
    /// handover is taken on from the other.
    /// </summary>
    public static string HandoverWords(RosterCardModel.Content self, RosterCardModel.Content other, bool incoming) =>
        "Handover " + (incoming ? "from " : "to ") + other.Title + ", " +
        RosterView.Span(incoming ? self.Start : other.Start, incoming ? other.End : self.End);
}
