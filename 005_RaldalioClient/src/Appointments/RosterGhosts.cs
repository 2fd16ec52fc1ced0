/*
 * Merges cards for visits that did not happen (or that went ahead and were then redeployed) into
 * the live cards overlapping their time. Absorb runs the handover pass, picks host cards with
 * TakesGhosts and cards to fold with IsGhostable or WentThenSentOn. For each folded card it finds
 * overlapping hosts that InItsPlace accepts, builds one ghost with GhostOf and, outside the client
 * reader, places uncovered stretches as tails with TailsOf. Only then does it drop the card. The
 * remaining methods (Story, KindOf, WhatWord, Heading, Line, Arrow) turn a card carrying ghosts
 * into a story card and its wording.
 */
namespace Raldalio.Client.Appointments;

/// Folds cancelled shifts into the card that covers their time, as ghosts, so the roster does not show the same stretch twice.
/// Parts of a cancelled shift that no covering card reaches become tails on the card beside them.
public static partial class RosterGhosts
{
    /// <summary>
    /// Tolerance in minutes, the unit of Start/End (TailsOf adds them to a day as minutes). Two
    /// spans overlap only by more than half a minute: host 600–660 and card 660–720 give 660 &lt;
    /// 659.5, false, so cards that merely touch do not host each other.
    /// </summary>
    private const double Touch = 0.5;

    /// <summary>
    /// Shared by WhatWord and the switch in Line, so the word picked there selects the matching
    /// sentence.
    /// </summary>
    private const string ClientNotHomeWord = "Client not home";

    private const string ClientRefusedWord = "Client refused";

    /// <summary>
    /// Chosen by KindOf from who is on the visits in place and which clients they serve.
    /// </summary>
    public enum StoryKind
    {
        Reassigned,
        Covered,
        BookedAgain
    }
    public static IReadOnlyList<RosterPacking.Item> Absorb
    (
        IReadOnlyList<RosterPacking.Item> items,
        RosterContext ctx,
        DateTime? day = null
    )
    {
        // Handovers come first, so hosts already carry their handover ghosts when cancelled cards
        // are added.
        items = Handovers(items, ctx);

        // A shift that went ahead and was then sent on to another one is folded like a cancelled one.
        var wentOn = items
            .Where(i => WentThenSentOn(i, items, ctx))
            .ToHashSet(ReferenceEqualityComparer.Instance);

        // Cards about to be folded as redeployed are excluded here, so a card never hosts while
        // also being folded.
        var candidates = items
            .Where(i => !wentOn.Contains(i))
            .Where(i => TakesGhosts(i, ctx))
            .ToList();
        // Without any host nothing can be folded, but the handover result is still returned.
        if (candidates.Count == 0) return items;

        // Items are records, so two cards with equal values would share a key under value
        // equality; reference equality keeps each card separate.
        var ghostsOf = new Dictionary<RosterPacking.Item, List<RosterCardModel.Ghost>>
        (ReferenceEqualityComparer.Instance);
        var tailsOf = new Dictionary<RosterPacking.Item, List<RosterPacking.Tail>>
        (ReferenceEqualityComparer.Instance);
        var gone = new HashSet<RosterPacking.Item>(ReferenceEqualityComparer.Instance);

        // Only single-visit cards reach this loop: IsGhostable and WentThenSentOn both require
        // exactly one member, so Members[0] below is the whole card.
        foreach (var c in items.Where(i => IsGhostable(i, ctx) || wentOn.Contains(i)))
        {
            // Hosts are sorted by start because TailsOf sweeps them in that order to find
            // uncovered gaps.
            var host = candidates
                .Where(h => h.Start < c.End - Touch && c.Start < h.End - Touch)
                .Where(h => InItsPlace(h, c, ctx))
                .OrderBy(h => h.Start)
                .ToList();
            if (host.Count == 0) continue;

            var first = c.Content.Members[0];
            // Visits of all hosts, without duplicates, ordered by start and then by key for a
            // stable order; the ghost lists them as what stands in its place.
            var members = host
                .SelectMany(h => h.Content.Members)
                .Distinct()
                .OrderBy(v => v.Start)
                .ThenBy(v => v.Key, StringComparer.Ordinal)
                .ToList();
            var ghost = GhostOf(first, members, ctx);

            // A client reader gets no tails: the card is dropped once any host stands in its
            // place, even if parts of it stay uncovered.
            if (ctx.ReaderIsClient)
            {
                foreach (var h in host)
                {
                    if (!ghostsOf.TryGetValue(h, out var mine)) ghostsOf[h] = mine = [];
                    mine.Add(ghost);
                }
                gone.Add(c);
                continue;
            }
            var tails = TailsOf(host, c, ghost, day, ctx);

            // Without a day the uncovered stretches cannot be placed, so the card stays.
            if (tails is null || (day is null && tails.Count > 0))
            {
                // Null tails means a gap touches no host on either side, so there is nowhere to
                // show it and the card is kept.
                continue;
            }

            // If any tail would overlap a tail already placed on the same card, the whole card is
            // skipped before anything is recorded, so a card is folded completely or not at all.
            if (tails.Any(t => tailsOf.TryGetValue(t.ShownBy, out var mine) &&
                mine.Any(x => x.Start < t.Tail.End - Touch && t.Tail.Start < x.End - Touch)))
                continue;
            foreach (var (shownBy, tail) in tails)
            {
                if (!tailsOf.TryGetValue(shownBy, out var mine)) tailsOf[shownBy] = mine = [];
                mine.Add(tail);
            }
            foreach (var h in host)
            {
                if (!ghostsOf.TryGetValue(h, out var mine)) ghostsOf[h] = mine = [];
                mine.Add(ghost);
            }
            gone.Add(c);
        }

        // Nothing was folded, so the list is returned as it is.
        if (gone.Count == 0) return items;
        return items.Where(i => !gone.Contains(i))
            .Select(i =>
            {
                // Every card that shows a tail is one of the hosts and so also has ghosts, so this
                // early return never loses tails.
                if (!ghostsOf.TryGetValue(i, out var adding)) return i;
                var content = i.Content with
                {
                    Ghosts = [.. i.Content.Ghosts, .. adding],
                    Tip = i.Content.Tip + " · " + TipOf(adding)
                };
                // New tails replace the card's earlier Tails rather than adding to them; the old
                // list is kept only when this pass placed none.
                return i with
                {
                    Content = content,
                    Tails = tailsOf.TryGetValue(i, out var extra)
                        ? extra.OrderBy(x => x.Start).ToList()
                        : i.Tails
                };
            })
            .ToList();
    }

    /// Whether the host card stands in the cancelled card's place.
    private static bool InItsPlace
    (
        RosterPacking.Item host,
        RosterPacking.Item cancelled,
        RosterContext ctx
    )
    {
        // Cancelled cards here have a single visit, which is the one compared against the host's
        // visits.
        var visit = cancelled.Content.Members[0];

        // On the client side, and for an open shift that lapsed unfilled, any overlapping host
        // counts.
        if (ctx.Side == RosterSide.Client || visit.OpenLapsed) return true;
        var outcome = RosterCardModel.OutcomeOf(visit, ctx);
        // A host member on a different worker always counts. For the same worker, an explicit
        // ReplacesKey must match the cancelled key; without one, RedeployLinkRules.Guessed decides
        // from AskedAboutCancelled and the cancelled visit's outcome.
        return host.Content.Members.Any(m =>
        {
            if (ctx.Side != RosterSide.Client
                && m.WorkerId != visit.WorkerId
            )
            {
                return true;
            }

            return m.ReplacesKey is { } replaced
                ? replaced == visit.Key
                : Raldalio.Core.Roster.RedeployLinkRules.Guessed
                (m.AskedAboutCancelled, outcome);
        });
    }

    /// Redeployed cover: the shift went ahead and another visit names it as the one it replaces.
    private static bool WentThenSentOn
    (
        RosterPacking.Item i,
        IReadOnlyList<RosterPacking.Item> items,
        RosterContext ctx
    )
    {
        // Only accepted, uncancelled staff-side cards can be redeployed shifts.
        if (ctx.Side == RosterSide.Client || i.Kind != RosterCardModel.CardKind.Accepted || i.Cancelled)
        {
            return false;
        }
        if (i.Content is not { Members.Count: 1 } c)
        {
            return false;
        }
        var v = c.Members[0];
        // The outcome must say the worker went there, must not be a nobody-went outcome, and some
        // other card must hold a visit whose ReplacesKey is this visit's key.
        return Raldalio.Core.Roster.RedeployLinkRules.WentThere(RosterCardModel.OutcomeOf(v, ctx))
            && !NobodyWent(v, ctx)
            && items.Any(o => !ReferenceEquals(o, i) && o.Content is { } b
                && b.Members.Any(m => m.ReplacesKey == v.Key));
    }

    /// The stretches of the cancelled card that no host reaches, each shown by the card that ends where it starts or starts where it ends.
    private static List<(RosterPacking.Item ShownBy, RosterPacking.Tail Tail)>? TailsOf
    (
        IReadOnlyList<RosterPacking.Item> over,
        RosterPacking.Item c,
        RosterCardModel.Ghost ghost,
        DateTime? day,
        RosterContext ctx
    )
    {
        // Sweep over hosts in start order: reached is how far cover extends. For card 540–720 and
        // one host 600–660, gaps are (540, 600) and (660, 720).
        var gaps = new List<(double From, double To)>();
        var reached = c.Start;
        foreach (var h in over)
        {
            if (h.Start > reached + Touch) gaps.Add((reached, Math.Min(h.Start, c.End)));
            reached = Math.Max(reached, h.End);
        }
        if (reached < c.End - Touch) gaps.Add((reached, c.End));

        var tails = new List<(RosterPacking.Item ShownBy, RosterPacking.Tail Tail)>();
        for (var n = 0; n < gaps.Count; n++)
        {
            var (from, to) = gaps[n];
            // A gap is shown by the host ending at its start (within Touch), the latest such one,
            // or else by the host starting at its end. In the example, (540, 600) goes to the
            // 600–660 host as a leading tail and (660, 720) to it as a trailing one.
            var before = over
                .Where(h => h.End <= from + Touch && h.End >= from - Touch)
                .MaxBy(h => h.End);
            var shownBy = before ?? over
                .Where(h => h.Start >= to - Touch && h.Start <= to + Touch)
                .MinBy(h => h.Start);
            if (shownBy is null) return null;

            // Tail keys are the card key plus the gap index. A missing day gives the default date,
            // but Absorb drops tails from a dayless run whenever there are any.
            var content = RosterCrowds.Tail(c.Content, ghost, c.Key + "-" + n,
                day.GetValueOrDefault().AddMinutes(from), day.GetValueOrDefault().AddMinutes(to),
                before is not null, ctx);
            tails.Add((shownBy, new RosterPacking.Tail(from, to, content)));
        }
        return tails;
    }

    /// <summary>
    /// A foldable card is an accepted single-visit card whose visit is an open shift that lapsed,
    /// or a booked, unmoved visit nobody went to.
    /// </summary>
    private static bool IsGhostable(RosterPacking.Item i, RosterContext ctx) =>
        i.Kind == RosterCardModel.CardKind.Accepted
        && i.Content is { Members.Count: 1 } c
        && (c.Members[0].OpenLapsed || (!c.Members[0].IsOpen && !c.Members[0].Moved
            && NobodyWent(c.Members[0], ctx)));

    /// Outcomes where nobody went to the visit.
    public static bool NobodyWent(Raldalio.Core.Roster.VisitOutcome? o) =>
        o is Raldalio.Core.Roster.VisitOutcome.Cancelled
            or Raldalio.Core.Roster.VisitOutcome.LateCancellation
            or Raldalio.Core.Roster.VisitOutcome.WorkerIndisposed
            or Raldalio.Core.Roster.VisitOutcome.StoodDown
            or Raldalio.Core.Roster.VisitOutcome.DidNotAttend;

    /// <summary>
    /// Also counts a visit that RefusedAhead reports for its outcome and client count.
    /// </summary>
    public static bool NobodyWent(LayoutVisit v, RosterContext ctx) =>
        NobodyWent(RosterCardModel.OutcomeOf(v, ctx))
        || Raldalio.Core.Roster.OutcomeRules.RefusedAhead(v.Outcome, v.Clients.Count);

    /// A card that can carry ghosts: a live shift whose visits all go ahead.
    private static bool TakesGhosts(RosterPacking.Item i, RosterContext ctx) =>
        i.Kind is RosterCardModel.CardKind.Accepted or RosterCardModel.CardKind.Pending
        && !i.Cancelled
        && i.Content is not null and { Cancelled: false, Leave: false,
            Members.Count: > 0 } c
        && c.Members.All(v => GoesAhead(v, ctx));

    public static bool GoesAhead(LayoutVisit v, RosterContext ctx) =>
        !v.IsOpen && !v.Moved && !NobodyWent(v, ctx);

    /// <summary>
    /// The word falls back to "Cancelled" when StateWord gives none. The final false marks it as a
    /// cancelled-visit ghost, unlike the true set by HandoverOf.
    /// </summary>
    public static RosterCardModel.Ghost GhostOf
    (
        LayoutVisit cancelled,
        IReadOnlyList<LayoutVisit> inPlace,
        RosterContext ctx
    )
    {
        var who = RosterCardModel.OtherParty(cancelled, ctx);
        var word = RosterCardModel.StateWord(cancelled, ctx).Word ?? "Cancelled";

        return new RosterCardModel.Ghost(cancelled, who, RosterCardModel.ShortName(cancelled, ctx), word,
            RosterView.Span(cancelled.Start, cancelled.End), inPlace, false);
    }

    /// Turns a card carrying ghosts into a story card spanning the cancelled visits and those in their place.
    public static RosterCardModel.Content Story(RosterCardModel.Content host)
    {
        // Ghosts and in-place visits are deduplicated by key. A host without ghosts leaves all
        // empty, and Min then throws, so only cards carrying ghosts should be passed in.
        var gone = host.Ghosts.Select(g => g.Visit).DistinctBy(v => v.Key).ToList();
        var inPlace = host.Ghosts.SelectMany(g => g.InPlace).DistinctBy(v => v.Key).ToList();
        var all = gone.Concat(inPlace).ToList();
        // The story spans everything involved: a ghost 540–600 with a visit in place at 570–660
        // gives 540–660.
        var start = all.Min(v => v.Start);
        var end = all.Max(v => v.End);
        return host with
        {
            Kind = RosterCardModel.CardKind.Story,
            Start = start, End = end,
            Time = RosterView.Span(start, end),
            StartTime = RosterView.Clock(start),
            OpensPopup = true,
            // Cancelled visits first, then what is in their place, each by start.
            Members =
            [
                .. gone.OrderBy(v => v.Start),
                .. inPlace.OrderBy(v => v.Start)
            ],
            Ghosts = host.Ghosts
        };
    }

    // Given to a different worker, it is a cover. The same worker on the same
    // clients is booked again; the same worker on other clients is reassigned.
    public static StoryKind KindOf
    (
        IReadOnlyList<LayoutVisit> cancelled,
        IReadOnlyList<LayoutVisit> inPlace,
        RosterContext ctx
    )
    {
        var workers = cancelled.Select(v => v.WorkerId).ToHashSet();
        // Any visit in place on a worker not among the cancelled visits makes it a cover.
        if (inPlace.Any(v => !workers.Contains(v.WorkerId))) return StoryKind.Covered;

        // The client side sees the same worker only as booked again.
        if (ctx.Side == RosterSide.Client) return StoryKind.BookedAgain;

        var clients = cancelled.SelectMany(v => v.Clients.Select(c => c.Id)).ToHashSet();
        // Every visit in place must serve only clients of the cancelled visits; one with no
        // clients at all makes it reassigned.
        return inPlace.All(v => v.Clients.Count > 0 && v.Clients.All(c => clients.Contains(c.Id)))
            ? StoryKind.BookedAgain
            : StoryKind.Reassigned;
    }

    /// One word for what happened to the cancelled visits, or "Cancelled" when they differ.
    public static string WhatWord
    (
        IReadOnlyList<LayoutVisit> gone,
        RosterContext ctx
    )
    {
        // When all are lapsed open shifts sharing one non-null state word, that word is used as it
        // is.
        if (gone.All(v => v.OpenLapsed)
        && gone
                .Select(v => RosterCardModel.StateWord(v, ctx).Word)
                .Distinct()
                .ToList() is [{ } lapse]) return lapse;

        // A single distinct non-null outcome picks a word; mixed outcomes, or a null one, fall
        // back to "Cancelled".
        if (gone.Select(v => RosterCardModel.OutcomeOf(v, ctx)).Distinct().ToList() is [{ } x])
        {
            return x switch
            {
                Raldalio.Core.Roster.VisitOutcome.ClientNotHome => ClientNotHomeWord,
                Raldalio.Core.Roster.VisitOutcome.ClientRefused => ClientRefusedWord,
                Raldalio.Core.Roster.VisitOutcome.StoodDown => "Stood down",

                Raldalio.Core.Roster.VisitOutcome.DidNotAttend
                    when gone.All(v => v.OnTheDayCorrections) => "Did not go ahead",

                Raldalio.Core.Roster.VisitOutcome.DidNotAttend => "Did not attend",

                _ => "Cancelled"
            };
        }

        return "Cancelled";
    }

    /// <summary>
    /// For example, "Cancelled" with Reassigned and 2 in place gives "Cancelled → reassigned to 2".
    /// </summary>
    public static string Heading(string what, StoryKind kind, int inPlace) =>
        what + kind switch
        {
            StoryKind.Covered     => " → covered",
            StoryKind.BookedAgain => " → booked again",
            _ when inPlace > 1    => " → reassigned to " + inPlace,
            _                     => " → reassigned"
        };

    /// The sentence that tells the story: what happened to the cancelled visits, then who or what is in their place.
    public static string Line
    (
        string what,
        StoryKind kind,
        IReadOnlyList<LayoutVisit> gone,
        IReadOnlyList<LayoutVisit> inPlace,
        RosterContext ctx
    )
    {
        // Other parties are joined, so two give "Ana and Ben's shift".
        var shift = And(gone
            .Select(v => RosterCardModel.OtherParty(v, ctx))
            .Distinct()
            .ToList()) + "'s shift";

        // A word not matched below, such as "Did not go ahead", falls to the default and reads as
        // "was cancelled".
        string happened = gone.All(v => v.OpenLapsed)
            ? And(gone.Select(v => v.OpenWhy ?? RosterCardModel.Who(v) + "'s shift was not filled")
                .Distinct().ToList())
            : what switch
            {
                "Stood down" => shift + " was stood down",

                "Did not attend" when ctx.Side != RosterSide.Client =>
                    shift + " did not go ahead",
                "Did not attend" =>
                    And(gone.Select(RosterCardModel.Who).Distinct().ToList())
                    + " did not attend",
                ClientNotHomeWord =>
                    And(gone.Select(v => RosterCardModel.OtherParty(v, ctx))
                        .Distinct().ToList())
                    + " was not home",
                ClientRefusedWord =>
                    And(gone.Select(v => RosterCardModel.OtherParty(v, ctx))
                        .Distinct().ToList())
                    + " refused support",

                _ => shift + " was cancelled"
            };

        // The same-hours remark needs exactly one visit on each side with equal start and end.
        var exact = inPlace.Count == 1 && gone.Count == 1
            && inPlace[0].Start == gone[0].Start && inPlace[0].End == gone[0].End;
        var suffix = exact ? ", for the same hours." : ".";

        // A cover might read "Ana's shift was cancelled, so Ben came instead, for the same hours."
        // A reassignment names the first cancelled visit's worker and lists the new parties joined
        // with ", then ".
        return kind switch
        {
            StoryKind.Covered
                => happened
                   + ", so " + And(inPlace.Select(RosterCardModel.Who).Distinct().ToList())
                   + " came instead" + suffix,
            StoryKind.BookedAgain => happened + " and booked again in its time.",
            _ => happened
                   + ", so " + (gone[0].WorkerName is { } w
                                    ? RosterCardModel.First(w)
                                    : "the staff member")
                   + " went to " + And(inPlace
                       .Select(v => RosterCardModel.OtherParty(v, ctx))
                       .Distinct().ToList(), ", then ")
                   + " instead" + suffix
        };
    }

    /// A short label for the story.
    public static string Arrow
    (
        StoryKind kind,
        IReadOnlyList<LayoutVisit> cancelled,
        IReadOnlyList<LayoutVisit> inPlace
    ) => kind switch
    {
        StoryKind.Covered     => And(inPlace.Select(v => RosterCardModel.First(RosterCardModel.Who(v)))
                                    .Distinct().ToList())
                                + " covering",
        StoryKind.BookedAgain => "Booked again",
        _ => (cancelled[0].WorkerName is { } w ? RosterCardModel.First(w) : "Staff member")
                + " reassigned" + (inPlace.Count > 1 ? " to " + inPlace.Count + " shifts" : "")
    };

    /// <summary>
    /// Names "A", "B", "C" give "A, B and C"; one name is returned alone and an empty list gives
    /// "".
    /// </summary>
    private static string And(IReadOnlyList<string> names, string last = " and ") =>
        names.Count > 1
            ? string.Join(", ", names.Take(names.Count - 1)) + last + names[names.Count - 1]
            : names.FirstOrDefault() ?? "";
}
