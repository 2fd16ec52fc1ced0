namespace Raldalio.Core.Funding;

/// <summary>
/// Which claims are one support, seen twice. A support can be paid as one claim for IRD's half
/// hours and a second claim for the contractor's half. They are two rows in the database and one
/// support in the world — for its fund, for its HCSS consumer, and where it is one line on an
/// invoice already imported.
/// </summary>
/// <remarks>
/// A partner is never stored: two claims are the same support exactly when everything that makes
/// a support one thing agrees and the only things that differ are whose half they are.
/// </remarks>
public static class ClaimPairRules
{
    /// <summary>
    /// Every claim keyed by its id, paired with the claim on the other half of its support —
    /// pairs only, so a split of one-plus-remainder, or a remainder with no IRD half, is
    /// absent. The keys on both sides of every pair; the lookup and the inverse are the same
    /// entry both ways round.
    /// </summary>
    public static Dictionary<int, int> Partners(IEnumerable<ClaimPairMember> claims)
    {
        var partner = new Dictionary<int, int>();
        // Claims with no key cannot be paired and are left out; a key shared by several claims is
        // grouped so that only a clean one-and-one split is kept.
        foreach (var pair in claims.Where(c => c.Key is not null).GroupBy(c => c.Key!))
        {
            var ird = pair.Where(c => c.IrdClaim).ToList();
            var paid = pair.Where(c => !c.IrdClaim).ToList();
            // Two IRD claims, or two contractor claims, under one key are ambiguous, so neither
            // gets a partner rather than being matched by guess.
            if (ird.Count == 1 && paid.Count == 1)
            {
                // Both directions are written so a lookup from either half finds the other without
                // a second search.
                partner[ird[0].ClaimId] = paid[0].ClaimId;
                partner[paid[0].ClaimId] = ird[0].ClaimId;
            }
        }
        return partner;
    }

    /// Claims shown as one support, where many lists have always counted one row. 
    public static int ClaimCount(IReadOnlyCollection<ClaimPairMember> rows)
    {
        var partners = Partners(rows);
        // A paired IRD half is not counted; its contractor half stands for the support. An
        // unpaired IRD claim still counts, so three rows of one pair plus one lone IRD claim give
        // 2.
        return rows.Count(r => !r.IrdClaim || !partners.ContainsKey(r.ClaimId));
    }

    /// A set of claim ids with each claim's pair added, pairs kept together, order kept. 
    public static int[] WithPartners(IEnumerable<int> ids, IReadOnlyDictionary<int, int> partners)
    {
        var list = new List<int>();
        foreach (var id in ids)
        {
            // A list scan keeps first-seen order and drops duplicates; it is quadratic, which is
            // fine only for short id sets.
            if (!list.Contains(id)) list.Add(id);
            // The partner is placed straight after its claim, so ids [5, 9] with 5↔6 give [5, 6,
            // 9].
            if (partners.TryGetValue(id, out var other) && !list.Contains(other)) list.Add(other);
        }
        return [.. list];
    }
}
