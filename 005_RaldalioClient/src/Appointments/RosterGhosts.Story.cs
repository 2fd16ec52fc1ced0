/*
 * Adds handover ghosts: a visit that names the worker it took over from (CoverForName) gets a
 * ghost standing for that worker on the card holding it. Absorb calls Handovers before any other
 * folding, so these ghosts are already in place when cancelled cards are folded in. HandoverLine
 * and TipOf build the text shown for such ghosts.
 */
namespace Raldalio.Client.Appointments;

public static partial class RosterGhosts
{
    /// Visits that took over from a worker who came off the shift carry a ghost for that worker.
    private static IReadOnlyList<RosterPacking.Item> Handovers
    (
        IReadOnlyList<RosterPacking.Item> items,
        RosterContext ctx
    )
    {
        // When no visit names a worker it covered for, the same list instance is returned
        // untouched.
        if (!items.Any(i => i.Content is { } c && c.Members.Any(v => v.CoverForName is not null)))
            return items;

        return items.Select(i =>
            {
                // Only cards that can carry ghosts get handovers; other cards pass through as they
                // are.
                if (!TakesGhosts(i, ctx)) return i;
                var handovers = i.Content.Members
                    .Where(v => v.CoverForName is not null)
                    .Select(HandoverOf)
                    .ToList();
                // The tip grows only when at least one handover was made, so cards without one
                // keep their tip as it is.
                if (handovers.Count == 0) return i;
                return i with
                {
                    Content = i.Content with
                    {
                        Ghosts = [.. i.Content.Ghosts, .. handovers],
                        Tip = i.Content.Tip + " · " + TipOf(handovers)
                    }
                };
            })
            .ToList();
    }

    /// The ghost of the worker who came off the shift, standing for the same hours as the visit that took over.
    public static RosterCardModel.Ghost HandoverOf(LayoutVisit v)
    {
        // The ghost is a copy of the covering visit with its worker and cover fields cleared, so
        // it shows the worker who came off for the same hours; its only in-place visit is the
        // original.
        var name = v.CoverForName ?? "Staff member";
        return new RosterCardModel.Ghost(
            v with { WorkerId = null, WorkerName = name, CoverForName = null, CoverWhy = null, CoverWord = null },
            name, RosterCardModel.First(name), v.CoverWord ?? "Taken off",
            RosterView.Span(v.Start, v.End), [v], true);
    }

    public static string HandoverHeading(string word) => word + " → covered";

    /// <summary>
    /// With name "Ana", word "Sick" and visits by Ben and Cara this gives "Ana came off it (Sick),
    /// so Ben and Cara is on it instead."
    /// </summary>
    public static string HandoverLine
    (
        string name,
        string word,
        IReadOnlyList<LayoutVisit> inPlace
    ) => name + " came off it (" + word + "), so " + And(inPlace
        .Select(RosterCardModel.Who).Distinct().ToList()) + " is on it instead.";

    /// <summary>
    /// Each ghost becomes "In place of {Name}, {Time} ({Word})", and the pieces are joined with " ·
    /// ".
    /// </summary>
    public static string TipOf(IEnumerable<RosterCardModel.Ghost> ghosts) =>
        string.Join(" · ",
            ghosts.Select(g => "In place of " + g.Name + ", " + g.Time + " (" + g.Word + ")"));
}
