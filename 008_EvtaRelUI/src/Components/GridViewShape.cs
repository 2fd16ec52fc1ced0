namespace EvtaRel.UI.Components;

/// <summary>
/// The shape of a grid view: the picks per column, the columns left behind, the ranges, the
/// search, the two orders and what is hidden. Held in one place so a preset, a save and
/// the line in the address bar describe the same thing; recording them in three places is
/// how a reopened view lands somewhere else.
/// </summary>
public sealed record GridViewShape(
    IReadOnlyDictionary<string, IReadOnlyList<string>> Picks,
    IReadOnlyCollection<string> LeftOut,
    IReadOnlyDictionary<string, (string? From, string? To)> Ranges,
    string Query,
    string Group,
    string Group2,
    GridSort? Sort,
    GridSort? Then,
    IReadOnlyCollection<string> Hidden)
{
    public static GridViewShape Default(GridSort? sort, GridSort? then, string group) => new(
        new Dictionary<string, IReadOnlyList<string>>(),
        [],
        new Dictionary<string, (string?, string?)>(),
        string.Empty, group, string.Empty, sort, then, []);

    /// <summary>
    /// Only the parts the view <em>has</em>; the rest keep what this shape already holds.
    /// </summary>
    public GridViewShape Over(GridView view) => this with
    {
        Picks = view.Picks ?? Picks,
        LeftOut = view.LeftOut ?? LeftOut,
        Ranges = view.Ranges ?? Ranges,
        Query = view.Query ?? Query,
        Group = view.Group ?? Group,
        Group2 = view.Group2 ?? Group2,
        Sort = view.Sort ?? Sort,
        Then = view.Then ?? Then,
        Hidden = view.Hidden ?? Hidden,
    };

    public string Signature
    {
        get
        {
            // A column with no picks is dropped, and keys and values are sorted ordinally, so
            // views that differ only in pick order share a signature. "!" marks a left-out column
            // and "=" one that is kept.
            IEnumerable<string> picks = Picks
                .Where(p => p.Value.Count > 0)
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => p.Key + (LeftOut.Contains(p.Key) ? "!" : "=")
                    + string.Join('\u001F', p.Value.Order(StringComparer.Ordinal)));
            // A range with neither end set is dropped, so an empty range and a missing one compare
            // the same.
            IEnumerable<string> ranges = Ranges.Where(r => r.Value.From?.Length > 0 || r.Value.To?.Length > 0)
                .OrderBy(r => r.Key, StringComparer.Ordinal)
                .Select(r => $"{r.Key}={r.Value.From}\u001F{r.Value.To}");
            // A second group counts only under a first one and only when it differs from it, so a
            // repeated or orphan Group2 does not split signatures.
            string second = Group.Length > 0 && Group2 != Group ? Group2 : string.Empty;
            // A tiebreak on the same key as the main sort adds no order, so it drops out of the
            // signature.
            string tiebreak = Then is not null && Then.Key != Sort?.Key
                ? Then.Key + (Then.Descending ? "-" : "+") : string.Empty;
            // Control separators keep the parts apart, so text typed in the query cannot easily
            // look like a boundary between them.
            return string.Join('\u001E',
                string.Join('\u001D', picks), string.Join('\u001D', ranges), Query.Trim(), Group, second,
                Sort is { } s ? s.Key + (s.Descending ? "-" : "+") : string.Empty,
                tiebreak,
                string.Join('\u001D', Hidden.Order(StringComparer.Ordinal)));
        }
    }
}
