namespace EvtaRel.UI.Components;

/// <summary>
/// Everything a grid can be filtered by: a search query, picked values per member (kept, or left out for the members in <see cref="LeftOut"/>), ranges per member, and a tile.
/// </summary>
public sealed record GridFilterSet(
    string Query,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Picks,
    IReadOnlyCollection<string> LeftOut,
    IReadOnlyDictionary<string, (string From, string To)> Ranges,
    string Tile)
{
    public static readonly GridFilterSet None = new(string.Empty, new Dictionary<string, IReadOnlyList<string>>(), Array.Empty<string>(), new Dictionary<string, (string, string)>(), string.Empty);

    /// <summary>
    /// An unused LeftOut entry alone does not count as a filter; only a pick with values does.
    /// </summary>
    public bool IsAnything => Query.Trim().Length > 0
        || Tile.Length > 0
        || Picks.Any(p => p.Value.Count > 0)
        || Ranges.Any(r => !string.IsNullOrWhiteSpace(r.Value.From) || !string.IsNullOrWhiteSpace(r.Value.To));

    /// <summary>Everything a filter IS, as one comparable value — so "you changed something" and "go back to page one" can be asked in the same breath instead of being asked twice and drifting apart.</summary>
    public string Signature
    {
        get
        {
            var s = new System.Text.StringBuilder(Query.Trim());
            // The record separator and unit separator characters keep parts apart, so a value that
            // contains "=" or "~" cannot merge with its neighbour.
            s.Append('\u001E').Append(Tile);
            // Empty picks are skipped, and members and values are sorted and deduplicated, so the
            // same choice made in a different order gives the same signature.
            foreach (var (member, values) in Picks.Where(p => p.Value.Count > 0).OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                // "!" marks a left-out pick and "=" a kept one, so flipping only that setting
                // still counts as a change.
                s.Append('\u001E').Append(member).Append(LeftOut.Contains(member) ? "!" : "=").AppendJoin('\u001F', values.Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal));
            }
            foreach (var (member, (from, to)) in Ranges.OrderBy(r => r.Key, StringComparer.Ordinal))
            {
                var f = from?.Trim() ?? string.Empty;
                var t = to?.Trim() ?? string.Empty;
                // A range with both ends blank adds nothing, matching how IsAnything ignores it.
                if (f.Length > 0 || t.Length > 0)
                {
                    s.Append('\u001E').Append(member).Append('~').Append(f).Append('\u001F').Append(t);
                }
            }

            return s.ToString();
        }
    }
}
