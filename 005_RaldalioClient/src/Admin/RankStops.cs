using Raldalio.Core.Enums;

namespace Raldalio.Client.Admin;

/// <summary>
/// Where a number can be chosen, read off what is already filled in.
/// </summary>
/// <remarks>
/// Stops are laid out along the whole band: a stop lands at the middle of the gap it names,
/// which is the band's own midpoint when nothing is placed in it yet.
/// </remarks>
public static class RankStops
{
    /// <summary>
    /// Floors rather than truncating, and works in double so lo + hi near int limits keeps its
    /// value; Mid(10, 15) is 12.
    /// </summary>
    private static int Mid(int lo, int hi) => (int)Math.Floor((lo + hi) / 2.0);

    /// <summary>
    /// The stops a dial over <paramref name="band"/> offers: a stop above every position already
    /// placed, one equal to each rank in use, one at the midpoint of each gap wide enough to hold
    /// one, and one below every position already placed. Top first.
    /// </summary>
    public static IReadOnlyList<Stop> Build(AuthorityLevel band, IEnumerable<Placed> inBand)
    {
        // Label comes through For, so a band absent from All, such as Administration, still gets
        // its own label rather than Staff.
        var label = AuthorityOption.For(band.ToString()).Label;
        var min = band.GetMinRank();
        var max = band.GetMaxRank();
        var span = max - min;
        if (span <= 0)
            return [new Stop(label, max, Kind.Only)];

        // Kept off each end rather than offered there, so a position can always be levelled into the
        // band above or below without renumbering anyone in it.
        var margin = Math.Max(50, (int)Math.Floor(span * 0.1));
        var bottom = min + margin;
        var top = max - margin;

        // Highest rank first, so ranks[0] is the top position and ranks[^1] the bottom one.
        var ranks = inBand.OrderByDescending(p => p.Rank).ToList();
        if (ranks.Count == 0)
            return [new Stop($"First position in {label}", Mid(min, max), Kind.Only)];

        var stops = new List<Stop>();
        var first = ranks[0];
        var last = ranks[^1];

        // No Above stop when the top position already holds max. The stop is at least one above it
        // and never past max; with first at 800 and top at 900 it lands at 850.
        if (first.Rank < max)
            stops.Add(new Stop($"Above every position in {label}",
                Math.Min(max, Math.Max(first.Rank + 1, Mid(first.Rank, top))), Kind.Above));

        // A stop for each rank already in use, plus one between each adjacent pair of them.
        var taken = ranks
            .GroupBy(p => p.Rank)
            .OrderByDescending(g => g.Key)
            .Select(g => (Rank: g.Key, Names: string.Join(" & ", g.Select(p => p.Name))))
            .ToList();

        // taken is distinct ranks in descending order, so each Equal stop joins every name sharing
        // that rank.
        for (var i = 0; i < taken.Count; i++)
        {
            var name = taken[i].Names;
            var rank = taken[i].Rank;
            stops.Add(new Stop($"Equal to {name}", rank, Kind.Equal));

            if (i < taken.Count - 1)
            {
                // Adjacent ranks leave no whole number strictly between them: Mid(10, 11) is 10,
                // so no Between stop is added.
                var mid = Mid(taken[i + 1].Rank, rank);
                if (mid > taken[i + 1].Rank && mid < rank)
                    stops.Add(new Stop($"Between {name} and {taken[i + 1].Names}", mid, Kind.Between));
            }
        }

        // Mirrors the Above stop: at most one below the bottom position and never under min; with
        // last at 200 and bottom at 100 it lands at 150.
        if (last.Rank > min)
            stops.Add(new Stop($"Below every position in {label}",
                Math.Max(min, Math.Min(last.Rank - 1, Mid(bottom, last.Rank))), Kind.Below));

        return stops;
    }

    /// <summary>
    /// The stops a dial offers to a signed-in user — every stop below their own rank, and nothing more.
    /// </summary>
    /// <remarks>
    /// Every stop at or above the viewer's rank is cut, and <see cref="Offer.Cut"/> counts them so
    /// the control can say so. If every stop is cut, none are offered.
    /// </remarks>
    public static Offer OfferTo(AuthorityLevel band, IEnumerable<Placed> inBand, int viewerRank)
    {
        var all = Build(band, inBand);
        // Strictly below, so a stop equal to the viewer's own rank is cut as well.
        var kept = all.Where(s => s.Rank < viewerRank).ToList();
        return new Offer(kept, all.Count - kept.Count);
    }

    /// <summary>
    /// The index of the stop a number sits on or nearest to, or <c>-1</c> when there are no stops.
    /// </summary>
    public static int NearestIndex(IReadOnlyList<Stop> stops, int rank)
    {
        if (stops.Count == 0) return -1;
        var best = 0;
        var gap = int.MaxValue;
        for (var i = 0; i < stops.Count; i++)
        {
            var delta = Math.Abs(stops[i].Rank - rank);
            // Strict less-than keeps the earlier, higher stop when two are equally near.
            if (delta < gap) { gap = delta; best = i; }
        }
        return best;
    }

    /// <summary>
    /// One line explaining the band and how its stops are placed.
    /// </summary>
    public static string BandLine(AuthorityLevel band)
    {
        var label = AuthorityOption.For(band.ToString()).Label;
        var min = band.GetMinRank();
        var max = band.GetMaxRank();
        if (max <= min)
            return $"{label} is the single rank {max:N0}, so there is nothing to place.";

        return $"{label} is ranks {min:N0} to {max:N0}. Each stop is the midpoint of the gap it names, and a tenth of the band is held back at each end — so there is always room to put a position above or below this one later without renumbering anything.";
    }

    public enum Kind { Only, Above, Equal, Between, Below }

    /// <summary>
    /// One selectable number, already pointed at the things it is relative to.
    /// </summary>
    public sealed record Stop(string Label, int Rank, Kind Kind);

    /// <summary>
    /// A position already filled in — its role, its name, and the rank it holds.
    /// </summary>
    public sealed record Placed(int RoleId, string Name, int Rank);

    /// <summary>
    /// The stops a signed-in user may choose from, and how many were cut to keep that true.
    /// </summary>
    public sealed record Offer(IReadOnlyList<Stop> Stops, int Cut);
}
