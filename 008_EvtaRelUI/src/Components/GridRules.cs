using System.Globalization;
using System.Text.RegularExpressions;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Components;

public static class GridRules
{
    // The scope named when a search was run without one.
    public const string SearchedEveryone = "Everyone I can see";

    public const int StackWidth = 560;

    public const int MediumBodyPx = 16;

    public const int FilterValueCap = 8;

    public const int SelectTrack = 26;

    // Rows per page when a grid declares no page size.
    public const int DefaultPageSize = 100;

    // The heading over rows whose team is not the one picked, naming the search they came from.
    public static string OutsideHeading(string? team, string? searched, bool noneInside)
    {
        var side = string.IsNullOrWhiteSpace(team) ? "the team picked" : team;
        var reach = string.IsNullOrWhiteSpace(searched) ? SearchedEveryone : searched;
        // When no row is inside the picked team, the heading says so before naming where the
        // outside rows came from.
        return noneInside
            ? $"Nobody in {side} matches · outside {side}, from {reach}"
            : $"Outside {side} · from {reach}";
    }

    // The mark a row from another team carries.
    public static string OutsideMark(string? team)
        => "Outside " + (string.IsNullOrWhiteSpace(team) ? "the team picked" : team);

    // The same mark as a count.
    public static string OutsideCount(int count, string? team)
        => count.ToString("N0", CultureInfo.InvariantCulture) + " outside "
           + (string.IsNullOrWhiteSpace(team) ? "the team picked" : team);

    // Where the closing run of outside rows begins: -1 when there is none, or when an inside
    // row follows an outside one.
    public static int OutsideSplit(IReadOnlyList<bool> outside)
    {
        // With an empty list, or no outside rows at all, the loop never sets this, so -1 comes
        // back.
        var split = -1;
        for (var i = 0; i < outside.Count; i++)
        {
            // Only the first outside index is remembered. A later inside row voids the split, so a
            // run of outside rows counts only when it is at the end.
            if (outside[i]) { if (split < 0) split = i; }
            else if (split >= 0) return -1;
        }
        return split;
    }

    // How a sort direction is worded: by the column's own labels where it has them, otherwise
    // by age for dates and alphabetically for the rest.
    public static string Direction(bool mono, (string First, string Second)? labels, bool descending)
        => labels is { } l
            ? descending ? l.Second : l.First
            : mono ? (descending ? "newest first" : "oldest first")
            : descending ? "Z–A" : "A–Z";

    // What the card's head says about how many rows it holds, against the query's total where
    // one is known and against what was loaded otherwise.
    public static string CountSentence(int shown, int held, int? queryTotal, Func<int, string> count)
        => queryTotal is { } t
            ? shown == held ? count(t)
              : held >= t ? $"{shown} of {count(t)}"
              : $"{shown} of {held} loaded · {count(t)} in the query"
           : shown == held ? count(held) : $"{shown} of {count(held)}";

    // How many rows a group holds in all, and whether that count is the whole of it: a count
    // served for the group always is; a count of the page's rows is only when the grid is not
    // paged on the server.
    public static (int All, bool Whole) GroupCount(int? served, int onPage, bool serverPaged)
        => served is { } asked ? (asked, true) : (onPage, !serverPaged);

    // What the card's head says about its order, with a second sort where there is one.
    public static string Order(string noun, string direction, string? thenNoun = null, string? thenDirection = null)
        => thenNoun is not null ? $"sorted by {noun}, {direction}, then {thenNoun} {thenDirection}"
                                : "sorted by " + noun + ", " + direction;

    // Whether a column's values repeat enough, and are short enough, to be worth grouping by.
    public static bool Repeats(int rowCount, int distinctValues, int longestValue)
        => rowCount >= 4 && distinctValues >= 2 && distinctValues < rowCount && longestValue <= 64;

    // Where a column without a stated place ranks: the first column first, sums next, then a
    // panel-first column, then the rest in the order they come.
    public static int DefaultRank(int index, bool sum, bool panelFirst)
        => index == 0 ? 0 : sum ? DefaultPageSize
           : panelFirst ? 200 : 1000 + index;

    // Rewrites every px width as a multiple of the body font size, taking 16px as one.
    public static string ScaledWidth(string width)
        => Regex.Replace(width, @"(?<![\w.-])(\d+(?:\.\d+)?)px\b", m =>
        {
            // The captured pixels are divided by 16 and rounded to at most four decimals. For
            // example, 24px becomes calc(var(--font-size-body) * 1.5).
            var em = (double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) / 16)
                .ToString("0.####", CultureInfo.InvariantCulture);
            return $"calc(var(--font-size-body) * {em})";
        });

    // Puts the items marked first ahead of the rest, keeping the order within each half.

    public static List<T> PanelOrder<T>(IEnumerable<T> items, Func<T, bool> first)
        => items.OrderBy(i => first(i) ? 0 : 1).ToList();

    // Groups fields into sections in the order they arrive: the unnamed section first, then the
    // named ones in the given order, and any the order does not name last.

    public static List<(string Section, List<T> Details)> SheetSections<T>(
        IEnumerable<T> fields, Func<T, string?> sectionOf, IReadOnlyList<string>? order)
    {
        var groups = new List<(string Section, List<T> Details)>();
        foreach (var field in fields)
        {
            var name = sectionOf(field) ?? string.Empty;
            // Section names are matched exactly, so names differing only in case form separate
            // sections.
            var at = groups.FindIndex(s => s.Section == name);
            if (at < 0) groups.Add((name, new List<T> { field }));
            else groups[at].Details.Add(field);
        }
        return groups.OrderBy(s =>
        {
            // The unnamed section sorts ahead of all others, including the first named one at
            // index 0.
            if (s.Section.Length == 0) return -1;
            // Sections the order omits share int.MaxValue, and OrderBy is stable, so they keep
            // their arrival order at the end.
            if (order is null) return int.MaxValue;
            for (var i = 0; i < order.Count; i++)
                if (string.Equals(order[i], s.Section, StringComparison.Ordinal)) return i;
            return int.MaxValue;
        }).ToList();
    }

    // What a selection says about itself, naming the selected rows the applied filters hide;
    // nothing selected says nothing.

    public static string? SelectionSentence(int shown, int hidden)
        => shown == 0 && hidden == 0 ? null
           : hidden == 0 ? $"{shown} selected"
           : $"{shown} selected, and {hidden} more selected that what is applied above has hidden";

    // The selection without the key if it holds it, or with it if it does not.

    public static List<object> Toggle(IReadOnlyCollection<object> selected, object key)
        => selected.Contains(key) ? selected.Where(k => !Equals(k, key)).ToList()
           : [.. selected, key];

    // Ticking the head box: when every row in the pool is already selected they all come off,
    // otherwise the ones missing are added.
    public static List<object> ToggleAll(IReadOnlyCollection<object> selected, IReadOnlyList<object> pool)
        => pool.Count > 0 && pool.All(selected.Contains) ? selected.Where(k => !pool.Contains(k)).ToList()
           : [.. selected, .. pool.Where(k => !selected.Contains(k))];

    // A label as it reads mid-sentence: its first letter lowered, unless it opens an acronym.
    public static string Lower(string label)
        => label is { Length: > 0 } && !(label.Length > 1 && char.IsUpper(label[1]))
            ? char.ToLowerInvariant(label[0]) + label[1..] : label;

    // What a filter's summary says it holds: values joined by commas when included, by "or"
    // after "not" when left out.

    public static string PickedWords(IReadOnlyList<string> values, bool leftOut)
        => leftOut ? (values.Count == 0 ? string.Empty : "not " + string.Join(" or ", values))
           : string.Join(", ", values);

    // What a value box's head says.
    public static string PickedHead(int count, bool leftOut)
        => leftOut ? $"{count} left out" : $"{count} applied";

    // What a range's summary says: a time range whose two ends are the same minute names that
    // one time; otherwise both ends, or the one given.

    public static string RangeSentence(GridRangeKind kind, string from, string to)
    {
        bool floor = !string.IsNullOrEmpty(from), ceiling = !string.IsNullOrEmpty(to);
        // A time range names one time only when both ends parse to the same hour and minute. Text
        // that does not parse falls through to the two-end wording.
        if (kind == GridRangeKind.Time && floor
            && RangeBound(kind, from) is { } f && RangeBound(kind, to) is { } u && f == u)
            return P(from);
        return floor && ceiling ? P(from) + " to " + P(to)
            : floor ? "after " + P(from) : "before " + P(to);

        // Dates arrive as dash-separated year-month-day and are shown reversed with slashes, as
        // day/month/year. Number ends pass through as typed.
        string P(string s) => kind switch
        {
            GridRangeKind.Number => s,
            GridRangeKind.Time => TimeOf(s) is { } t ? Clock(t) : s,
            _ => string.Join("/", s.Split('-').AsEnumerable().Reverse()),
        };
    }

    // A range's end as a number to compare by: dates as YYYYMMDD, times as HHMM, numbers as
    // they are; null when it is missing or cannot be read.

    public static decimal? RangeBound(GridRangeKind kind, string? input)
    {
        if (string.IsNullOrWhiteSpace(input)) return null;
        if (kind == GridRangeKind.Time)
            return TimeFieldText.TryParse(input, out var t)
                ? TimeOnly.FromTimeSpan(t) is var d ? d.Hour * DefaultPageSize + d.Minute : (decimal?)null
                : null;
        // Removing the dashes turns a YYYY-MM-DD date into a YYYYMMDD number that orders like the
        // date. Text that does not parse gives null, and null does not limit the range.
        return decimal.TryParse(kind == GridRangeKind.Date ? input.Replace("-", "") : input,
            NumberStyles.Any, CultureInfo.InvariantCulture, out var d2) ? d2 : null;
    }

    // Whether a value falls between two ends: a missing value always does, and a missing end
    // does not limit.

    public static bool InRange(decimal? value, decimal? from, decimal? to)
        => value is not { } v || (from is not { } lo || v >= lo) && (to is not { } hi || v <= hi);

    // The same for a range of a kind: a time range whose start is later than its end crosses
    // midnight, so a value matches when it is after the start or before the end.

    public static bool InRange(GridRangeKind kind, decimal? value, decimal? from, decimal? to)
        => kind == GridRangeKind.Time && value is { } v && from is { } lo && to is { } hi && lo > hi
            ? v >= lo || v <= hi
            : InRange(value, from, to);

    // A date and a time of day counted the way range ends are.
    public static decimal DayOf(DateTime d) => d.Year * 10000 + d.Month * 100 + d.Day;
    /// <summary>
    /// For example, 9:30 becomes 930 and 21:05 becomes 2105, on the same scale as the time range
    /// ends.
    /// </summary>
    public static decimal TimeOfDay(DateTime t) => t.Hour * 100 + t.Minute;

    // A typed time read as a time of day, or null when it cannot be read.
    private static TimeOnly? TimeOf(string input)
        => TimeFieldText.TryParse(input, out var t) ? TimeOnly.FromTimeSpan(t) : null;

    // A time written twelve-hour, with the minutes left off on the hour.
    static string Clock(TimeOnly t)
    {
        // Hour 0 and hour 12 both show as 12. For example, 0:00 is "12am", 12:00 is "12pm", and
        // 13:05 is "1:05pm".
        var h = t.Hour % 12 is 0 ? 12 : t.Hour % 12;
        return $"{h}" + (t.Minute is 0 ? "" : ":" + t.Minute.ToString("00", CultureInfo.InvariantCulture))
            + (t.Hour < 12 ? "am" : "pm");
    }

    // The page size a grid uses: the one it declares, otherwise none when it is paged on the
    // server or selecting, and the default for the rest.

    public static int PageSizeFor(int declared, bool serverPaged, bool selecting)
        => declared > 0 ? declared : serverPaged || selecting ? 0 : DefaultPageSize;

    // The page clamped to the pages the rows make; an unpaged grid is one page.

    public static int ClampPage(int page, int rowTotal, int pageSize)
    {
        // A page size of zero or less means unpaged, and everything is on page 1.
        if (pageSize <= 0) return 1;
        // Partial pages count as a page, and an empty set still has one. For example, 250 rows at
        // 100 a page gives 3, and 0 rows gives 1.
        var last = Math.Max(1, (int)Math.Ceiling(rowTotal / (double)pageSize));
        return Math.Clamp(page, 1, last);
    }

    // The page a grid is left on when its rows change: back to the first unless the rows are
    // keyed and the key stayed the same, in which case the page is kept within range.

    public static int PageOnNewRows(int page, bool keyed, bool keyChanged, int rowTotal, int pageSize)
        => !keyed || keyChanged ? 1 : ClampPage(page, rowTotal, pageSize);

    // The rows in buckets that are not collapsed - the unit the page is counted in.

    public static int OpenRowCount<T>(IEnumerable<KeyValuePair<string, List<T>>> buckets, IReadOnlySet<string> collapsed)
        => buckets.Where(b => !collapsed.Contains(b.Key)).Sum(b => b.Value.Count);

    // Each bucket as the page sees it: all of its rows, and the part of them on the page shown.
    // A collapsed bucket shows its head and no rows.

    public static List<GridBucketWindow<T>> WindowBuckets<T>(
        IReadOnlyList<KeyValuePair<string, List<T>>> buckets, IReadOnlySet<string> collapsed, int page, int pageSize)
    {
        // An unpaged grid shows every open bucket whole and every collapsed one as its head alone.
        if (pageSize <= 0)
            return buckets.Select(b => new GridBucketWindow<T>(b.Key, b.Value,
                collapsed.Contains(b.Key) ? new List<T>() : b.Value)).ToList();
        var total = OpenRowCount(buckets, collapsed);
        // The page is clamped against open rows only, so collapsing buckets can pull a later page
        // back into range.
        page = ClampPage(page, total, pageSize);
        // The last page there is.
        var lastPage = ClampPage(int.MaxValue, total, pageSize);
        // Zero-based bounds of the page in open-row positions. The start is inclusive and the end
        // exclusive.
        var first = (page - 1) * pageSize;
        var last = first + pageSize;
        var windows = new List<GridBucketWindow<T>>();
        var taken = 0;
        foreach (var (key, rows) in buckets)
        {
            if (collapsed.Contains(key))
            {
                // A collapsed bucket's head goes on the page its position falls on, and on the
                // last page when it comes after every open row.
                if ((taken >= first && taken < last) || (page == lastPage && taken >= first))
                    windows.Add(new GridBucketWindow<T>(key, rows, []));
                continue;
            }
            // The overlap of this bucket's rows with the page's slice, in open-row positions. For
            // example, with a page size of 100 on page 2 (first 100, last 200), a bucket spanning
            // positions 150 to 229 contributes positions 150 to 199, which is GetRange(0, 50).
            var lo = Math.Max(taken, first);
            var hi = Math.Min(taken + rows.Count, last);
            if (lo < hi) windows.Add(new GridBucketWindow<T>(key, rows, rows.GetRange(lo - taken, hi - lo)));
            // Only open buckets advance the running position, so collapsed buckets never take up
            // page room.
            taken += rows.Count;
        }
        return windows;
    }

    // The lines a grid draws, in order. Rows sharing a fold key with at least one other row are
    // drawn once as a fold head where the first of them stands; an open fold's members follow
    // it, up to shownPerFold unless it shows all, with an overflow line when it holds more.
    // Where rows fall into more than one rank, or a rank is headed, a band line starts each run
    // of the same rank.

    public static List<GridLine<T>> Lines<T>(
        IReadOnlyList<T> shown, Func<T, string?> foldOf, Func<string, IReadOnlyList<T>, T> line,
        IReadOnlySet<string> open, IReadOnlySet<string> showAll, int shownPerFold,
        Func<T, int>? rank = null, Func<int, string>? bandLabel = null, Func<T, bool>? unbanded = null,
        Func<int, bool>? headed = null)
    {
        var folds = new Dictionary<string, List<T>>(StringComparer.Ordinal);
        if (foldOf is not null && line is not null)
            foreach (var row in shown)
                if (foldOf(row) is { } key)
                {
                    // Members are gathered in shown order, so a fold's first member is where its
                    // head is placed.
                    if (!folds.TryGetValue(key, out var pool1)) folds[key] = pool1 = [];
                    pool1.Add(row);
                }
        Dictionary<int, int>? bands = null;
        if (rank is not null && bandLabel is not null)
        {
            // Rows marked unbanded never start or count toward a band, and never break a run.
            var bandRows = shown.Where(r => unbanded?.Invoke(r) != true).ToList();
            var counts = bandRows.GroupBy(rank).ToDictionary(g => g.Key, g => g.Count());
            // A single rank gets no band lines unless that rank is headed. With bands null, the
            // whole band step below is skipped.
            if (counts.Count > 1 || headed is not null && counts.Keys.Any(headed))
                bands = counts;
        }
        var lines = new List<GridLine<T>>();
        var prefaced = new HashSet<string>(StringComparer.Ordinal);
        int? band = null;
        foreach (var row in shown)
        {
            var key = foldOf?.Invoke(row);
            // A key held by only one shown row is drawn as a plain row, not as a fold of one.
            var folded = key is not null && folds.TryGetValue(key, out var sat) && sat.Count > 1;
            // A fold is drawn once, where its first row stands.
            if (folded && !prefaced.Add(key!)) continue;
            if (bands is not null && unbanded?.Invoke(row) != true)
            {
                var b = rank!(row);
                if (b != band)
                {
                    band = b;
                    // The band line carries the number of banded rows of that rank across all
                    // shown rows, not just the length of this run. If ranks interleave, the same
                    // band can start more than once.
                    lines.Add(new(GridLineKind.Band, default!, null, null, bands[b], bandLabel!(b)));
                }
            }
            if (!folded)
            {
                lines.Add(new(GridLineKind.Row, row, null, null, 0));
                continue;
            }
            var members = folds[key!];
            lines.Add(new(GridLineKind.Fold, line(key!, members), key, members, members.Count));
            if (open.Contains(key!))
            {
                // Only an open fold lists members. Showing all lifts the shownPerFold cap for that
                // fold alone.
                var shownMembers = showAll.Contains(key!) ? members : members.Take(shownPerFold);
                foreach (var member in shownMembers)
                    lines.Add(new(GridLineKind.Member, member, key, null, 0));
                // The overflow line holds the count past the cap. It is added whenever the fold is
                // larger than the cap, even when the fold shows all.
                if (members.Count > shownPerFold) lines.Add(new(GridLineKind.More, default!, key, null, members.Count - shownPerFold));
            }
        }
        return lines;
    }

    // How many lines stand at the top level: plain rows and fold heads.

    public static int TopLines<T>(IEnumerable<GridLine<T>> lines)
        => lines.Count(l => l.Kind is GridLineKind.Row or GridLineKind.Fold);
}
