using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// The bounded lists. There are two lists and only two. Picks holds up to 30
/// names, first picked first. Recent opens holds up to 20 names, newest open
/// first. Dates the machine writes are UTC.
/// </summary>
public static class CopyListRules
{
    public const int PicksCap = 30;
    public const int RecentCap = 20;

    /// <summary>
    /// Never throws. Adding the name already there changes nothing; a full
    /// list loses nothing picked already.
    /// </summary>
    public static OfflinePicksRecord Add(OfflinePicksRecord current, string name, DateTime nowUtc, out CopyListResult result)
    {
        ArgumentNullException.ThrowIfNull(current);
        // Names compare ordinally and exactly; the null return pairs with a non-Kept result, which
        // callers read through result.
        if (current.Picks.Any(pick => pick.Name == name))
        {
            result = CopyListResult.Unchanged;
            return null!;
        }
        // A full list refuses the new name rather than dropping an old one, so nothing already
        // picked is lost.
        if (current.Picks.Count >= PicksCap)
        {
            result = CopyListResult.Full;
            return null!;
        }
        result = CopyListResult.Kept;
        // Appending keeps the first-picked-first order.
        return current with { Picks = [.. current.Picks, new OfflinePickEntry(name, nowUtc)] };
    }

    /// <summary>
    /// Never throws. Null when the name was not there to remove.
    /// </summary>
    public static OfflinePicksRecord? Remove(OfflinePicksRecord current, string name)
    {
        ArgumentNullException.ThrowIfNull(current);
        if (!current.Picks.Any(pick => pick.Name == name))
        {
            return null;
        }
        // Every entry with the name is removed, including duplicates.
        return current with { Picks = [.. current.Picks.Where(pick => pick.Name != name)] };
    }

    /// <summary>
    /// Never throws.
    /// </summary>
    public static OfflineRecentRecord Record(OfflineRecentRecord current, string name, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(current);
        // The open goes to the front and any earlier open of the same name is dropped, so each
        // name appears once.
        OfflineRecentRecord moved = new() { Opens = [.. new[] { new CopyRecentOpen(name, nowUtc) }, .. current.Opens.Where(open => open.Name != name)] };
        return Kept(moved, nowUtc);
    }

    /// <summary>
    /// Drops what is past seven days, whoever wrote it, and keeps the 20
    /// newest of what is left. Never throws.
    /// </summary>
    public static OfflineRecentRecord Kept(OfflineRecentRecord current, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(current);
        // With a seven-day window and now at noon on day 8, an open at 11:59 on day 1 is dropped.
        DateTime oldest = nowUtc - CopyLimits.RecentWindow;
        // An open written up to a minute ahead of this clock is not dropped
        // as out of range.
        DateTime newest = nowUtc + TimeSpan.FromMinutes(1);
        return new OfflineRecentRecord
        {
            Opens = [.. current.Opens
                .Where(open => open.OpenedAtUtc >= oldest && open.OpenedAtUtc <= newest)
                .OrderByDescending(open => open.OpenedAtUtc)
                .DistinctBy(open => open.Name)
                .Take(RecentCap)]
        };
    }

    /// <summary>
    /// Whether pruning would change what is on disk.
    /// </summary>
    public static bool Differs(OfflineRecentRecord current, OfflineRecentRecord kept)
    {
        // Order matters too: the same entries in a different order count as a difference and cause
        // a rewrite.
        return current.Opens.Count != kept.Opens.Count || current.Opens.Zip(kept.Opens).Any(pair => pair.First != pair.Second);
    }
}
