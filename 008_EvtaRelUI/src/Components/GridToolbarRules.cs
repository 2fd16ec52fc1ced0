namespace EvtaRel.UI.Components;

/// <summary>
/// The tiles the view can take real estate to show, and what they mean. The page hands over
/// which values exist and how many rows each holds; the off-screen tiles, the more menu and
/// the filter chips all follow from that.
/// </summary>
public static class GridToolbarRules
{
    /// <summary>
    /// How long the more menu has to be before it is worth a find box. A shorter list is
    /// reached just as well by looking.
    /// </summary>
    public const int FindFrom = 12;

    /// <summary>
    /// Turns the rows into tiles: every value the domain holds, the ones always shown and
    /// the ones offered. The counts come from the page when it passes them, else from the
    /// rows shown. An "All" tile leads.
    /// </summary>
    public static IReadOnlyList<GridTile> Tiles<TRow>(IEnumerable<TRow> domain, IReadOnlyCollection<TRow> shown, Func<TRow, string> value, GridTiles<TRow> tiles)
    {
        // Values in the order they are first met: domain rows, then Always, then Offered. Null and
        // empty values never become tiles, and a repeat keeps its first place.
        List<string> present = [];
        HashSet<string> seen = new(StringComparer.Ordinal);
        foreach (TRow row in domain)
        {
            string v = value(row) ?? string.Empty;
            if (v.Length > 0 && seen.Add(v))
                present.Add(v);
        }

        // A closed question's answer is on screen from the first paint; see GridTiles.Always.
        foreach (string v in tiles.Always ?? [])
            if (v.Length > 0 && seen.Add(v))
                present.Add(v);

        // Taken before the offered values are added, so it holds only values from the rows or from
        // Always; narrowing tests against it when the page passes no counts.
        HashSet<string> held = new(present, StringComparer.Ordinal);

        // The open question's own answers, whether they are among the rows or not. They are
        // offered without being held, so without counts from the page they read as narrowing.
        foreach (string v in tiles.Offered ?? [])
            if (v.Length > 0 && seen.Add(v))
                present.Add(v);

        // Values missing from Order rank after every listed one, and the stable sorts below keep
        // them in first-met order among themselves.
        IReadOnlyList<string> order = tiles.Order ?? [];
        int Rank(string v) { int i = IndexOf(order, v); return i >= 0 ? i : int.MaxValue; }

        // The page's counts are copied with ordinal keys; without them, rows shown are grouped by
        // value, so a value with no shown rows counts as zero.
        IReadOnlyDictionary<string, int> counts = tiles.Counts is { } c
            ? new Dictionary<string, int>(c, StringComparer.Ordinal)
            : shown.GroupBy(r => value(r) ?? string.Empty, StringComparer.Ordinal)
                   .ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);
        // An Always value is never narrowing. With page counts, a zero or missing count narrows;
        // without them, only a value absent from the rows and from Always does.
        bool narrowing(string v) => tiles.Always?.Contains(v) != true
            && (tiles.Counts is null ? !held.Contains(v) : counts.GetValueOrDefault(v) == 0);
        int count(string v) => counts.GetValueOrDefault(v);
        int off(string v) => narrowing(v) ? 1 : 0;

        // By count, a tie falls back to the Order rank, so counts of 4, 9 and 4 give the 9 first
        // and then the two 4s by rank.
        IEnumerable<string> offProper = tiles.Rank == GridTileRank.Count
            ? present.OrderByDescending(count).ThenBy(Rank)
            : present.OrderBy(Rank);

        // The total comes from the page's counts when it passes one, else from the rows shown.
        int allCount = (tiles.Counts?.TryGetValue("_all", out int all) ?? false) ? all : shown.Count;
        // The All tile carries an empty value, so it can never match a picked value, and it is
        // never marked narrowing or for attention.
        List<GridTile> result =
        [
            new GridTile(string.Empty, tiles.AllLabel, allCount, Sub(tiles, "_all"), false, false),
        ];

        // The stable sort on off moves narrowing tiles to the end while keeping the ranked order
        // inside each group. A custom label wins over a fixed one, and the raw value is the last
        // resort.
        result.AddRange(
            offProper.OrderBy(off)
                     .Select(v => new GridTile(
                         v,
                         tiles.LabelFor?.Invoke(v, counts.GetValueOrDefault(v)) ?? tiles.Labels?.GetValueOrDefault(v) ?? v,
                         counts.GetValueOrDefault(v),
                         Sub(tiles, v),
                         narrowing(v),
                         tiles.Attention?.Contains(v) == true && counts.GetValueOrDefault(v) > 0)));

        return result;
    }

    /// <summary>
    /// Splits the tiles into those on the strip, at most <paramref name="max"/> non-empty
    /// ones, and the rest for the more menu.
    /// </summary>
    /// <param name="picked">
    /// A tile the user is on at the moment. When ranked by count it keeps a place on the
    /// strip rather than falling into the more menu.
    /// </param>
    public static (IReadOnlyList<GridTile> Bar, IReadOnlyList<GridTile> More) Split(
        IReadOnlyList<GridTile> tiles, int max, string picked, GridTileRank rank)
    {
        // Empty tiles never take a place on the strip.
        List<GridTile> bar = tiles.Where(t => !t.Empty).Take(max).ToList();

        // The chosen tile takes the place of the last one the strip would show, not a place
        // on top of it.
        if (rank == GridTileRank.Count && picked.Length > 0 && bar.Count > 1
            && !bar.Any(t => t.Value == picked))
        {
            // Only a non-empty tile can stand in for the last place, so a picked value with no
            // rows still goes to the more menu.
            GridTile? kept = tiles.FirstOrDefault(t => t.Value == picked && !t.Empty);
            if (kept is not null)
                bar[^1] = kept;
        }

        // Contains on a record compares by value, so any tile equal to one on the strip stays off
        // the more menu, including the All tile.
        return (bar, tiles.Where(t => !bar.Contains(t)).ToList());
    }

    /// <summary>
    /// The tiles the menu can be narrowed to by their own words. Worth it from
    /// <see cref="FindFrom"/> up; a shorter list is already fully on screen.
    /// </summary>
    public static IReadOnlyList<GridTile> Find(IReadOnlyList<GridTile> more, string query)
        => string.IsNullOrWhiteSpace(query)
            ? more
            : [.. more.Where(t => t.Label.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase))];

    /// <summary>
    /// Tiles that fit before the more menu has to take the rest: the page's own number, else
    /// six on a full toolbar and five otherwise.
    /// </summary>
    public static int Max<TRow>(GridTiles<TRow> tiles, GridToolbar? toolbar)
        => tiles.Max ?? (toolbar == GridToolbar.Full ? 6 : 5);

    /// <summary>Whether there is anything the more menu would open to show.</summary>
    public static bool ShowsMore(int overflow, int actions) => overflow > 0 || actions > 0;

    /// <summary>
    /// What the more control says it holds: "6 more" for the values past the strip, just
    /// "More" once it also holds commands like Clear, which would not read as a number of values.
    /// </summary>
    public static string MoreLabel(int overflow, int actions)
        => actions > 0 ? "More" : $"{overflow} more";

    /// <summary>
    /// Whether this control draws as the segmented thing with the sorts after it, or as a
    /// flat row of tabs for a handful of working values.
    /// </summary>
    public static bool Segmented<TRow>(GridTiles<TRow> tiles, int tileCount)
        => tileCount <= Max(tiles, GridToolbar.Compact);

    /// <summary>
    /// Whether a filter belongs in the chip rail for this page. The column the tiles are on
    /// is already chosen by the strip, so repeating it below would draw the control twice;
    /// on a full toolbar the scopes are left out too.
    /// </summary>
    public static bool OfferedInFilter(string key, string tileColumn, IReadOnlyCollection<string> scopes, GridToolbar? toolbar)
        => key != tileColumn && (toolbar != GridToolbar.Full || !scopes.Contains(key));

    /// <summary>
    /// Whether the toolbar splits onto two lines: only when both widths are known and the
    /// need is wider than the room.
    /// </summary>
    public static bool TwoLines(double need, double available) => need > 0 && available > 0 && need > available;

    /// <summary>
    /// Which tabs the strip shows and whether it needs a line of its own, given the widths
    /// measured on the page.
    /// </summary>
    public static StripFit FitStrip(
        IReadOnlyList<double> tabs, double gap, double more, bool moreAlways, double tools, double between, double available,
        int open)
    {
        // Need is the width of every tab plus the gaps between them, with the more control added
        // only when it always shows; three tabs of 40 with a gap of 8 need 136.
        int n = tabs.Count;
        double need = n == 0 ? 0 : tabs.Sum() + gap * (n - 1) + (moreAlways ? more : 0);
        List<int> all = [.. Enumerable.Range(0, n)];
        if (n == 0)
            return new StripFit(false, all);

        // One line fits. With nothing on the other side there is still a gap before the
        // tools; with nothing on this side, the tools fit on their own and that is enough.
        if (tools <= 0 ? need <= available : need + between + tools <= available)
            return new StripFit(false, all);

        // The strip stays on the tools' line when what is left of that line holds at least
        // one tab and the more control; otherwise it gets a line of its own.
        if (tools > 0)
        {
            double room = available - between - tools;
            // When the more control always shows, its width comes off the room up front and no
            // reserve is passed; otherwise it is passed as a reserve for Shown to keep if tabs
            // drop.
            IReadOnlyList<int> alone = TabStripFit.Shown(tabs, gap, room - (moreAlways ? more : 0), moreAlways ? 0 : more, open);
            // The more control is always counted here, so a cut strip that fits its tabs but not
            // the control still moves to a line of its own.
            double width = alone.Sum(i => tabs[i]) + gap * Math.Max(0, alone.Count - 1) + more;
            if (alone.Count > 0 && width <= room)
                return new StripFit(false, alone);
        }

        // On its own line the strip has the full width to work with, and it can still lose tabs to
        // the more menu.
        IReadOnlyList<int> shown = TabStripFit.Shown(tabs, gap, available - (moreAlways ? more : 0), moreAlways ? 0 : more, open);
        return new StripFit(true, shown);
    }

    /// <summary>
    /// A blank sub entry counts as none, so a whitespace-only value never reaches a tile.
    /// </summary>
    static string? Sub<TRow>(GridTiles<TRow> tiles, string key)
        => tiles.Subs is { } s && s.TryGetValue(key, out string? v) && !string.IsNullOrWhiteSpace(v) ? v : null;

    static int IndexOf(IReadOnlyList<string> list, string v)
    {
        for (int i = 0; i < list.Count; i++)
            if (string.Equals(list[i], v, StringComparison.Ordinal))
                return i;
        return -1;
    }
}
