using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
namespace Raldalio.Core.Governance;

// The table a governed file keeps of itself. Clean text only: the structure
// in which the steward's columns were still separate is not recoverable after the file is digested.
public static partial class PolicyHistory
{
    public const int MaxRows = 100;
    public const int VersionMax = 20;
    public const int ByMax = 200;
    public const int ApprovedByMax = 60;

    private enum Col
    {
        Version,
        Date,
        By,
        ApprovedBy,
        Changes,
        Other
    }

    private static readonly JsonSerializerOptions Json = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    // Every spelling a file uses for a column, nothing else.
    private static Dictionary<string, Col> Build(Dictionary<Col, string[]> byCol)
    {
        // The names are in lower case and matched exactly, so the text must be lowered first. A
        // spelling given for two columns goes to the last one.
        var d = new Dictionary<string, Col>(StringComparer.Ordinal);
        foreach (var (c, words) in byCol)
        foreach (var w in words)
            d[w] = c;
        return d;
    }

    private static readonly Dictionary<string, Col> Names = Build(new()
    {
        [Col.Version]    = ["version", "version no", "version number", "ver", "v", "rev", "rev no", "revision", "revision no",
                            "revision number", "issue", "issue no", "issue number", "edition", "doc version", "document version",
                            "amendment no", "version control"],
        [Col.Date]       = ["date", "dated", "date of change", "date changed", "change date", "issue date", "date issued",
                            "date of issue", "revision date", "version date", "effective date", "date effective", "date approved",
                            "approval date", "approved on", "date of approval", "review date", "date reviewed", "reviewed on",
                            "date of review", "amendment date", "date amended", "date of amendment", "date updated", "updated on",
                            "last updated", "publication date", "date published"],
        [Col.By]         = ["author", "authors", "by", "changed by", "updated by", "amended by", "revised by", "prepared by",
                            "written by", "reviewed by", "reviewer", "reviewers", "owner", "policy owner", "document owner", "name",
                            "editor", "modified by", "made by", "responsible", "responsible person", "person", "who", "drafted by",
                            "created by"],
        [Col.ApprovedBy] = ["approved by", "approver", "approvers", "authorised by", "authorized by", "approval", "approved",
                            "signed off by", "sign off", "endorsed by", "ratified by", "approving body"],
        [Col.Changes]    = ["changes", "change", "changes made", "description", "description of change", "description of changes",
                            "summary", "summary of change", "summary of changes", "change summary", "details", "details of change",
                            "details of changes", "change details", "comments", "comment", "notes", "note", "reason",
                            "reason for change", "reason for changes", "reason for review", "reason for amendment", "amendments",
                            "amendment", "amendment details", "nature of change", "nature of amendment", "what changed",
                            "revision details", "revision notes", "remarks", "purpose of change", "history", "change history",
                            "action", "status and changes"],
        [Col.Other]      = ["next review", "next review date", "review due", "due for review", "date of next review", "status",
                            "section", "sections", "section changed", "sections changed", "page", "pages", "pages affected", "clause",
                            "clauses", "no", "number", "item"],
    });

    // Names that are also everyday words: a run of words read as a header counts them against itself.
    private static readonly HashSet<string> Weak = new(
        ["by", "v", "no", "name", "who", "approved", "approval", "number", "item", "note"],
        StringComparer.Ordinal);

    // A change is said in words, and a name is not: none of these is ever part of a name.
    private static readonly HashSet<string> ChangeWords = new(
        ["first", "initial", "new", "updated", "update", "updates", "reviewed", "review", "revised", "revision", "minor", "major",
         "added", "add", "amended", "amendment", "amendments", "changed", "change", "changes", "removed", "remove", "created",
         "draft", "policy", "no", "format", "formatting", "reformatted", "rewritten", "rewrite", "annual", "full", "general",
         "complete", "combined", "merged", "moved", "aligned", "align", "included", "clarified", "corrected", "refreshed", "issued",
         "issue", "document", "references", "reference", "section", "sections", "clause", "clauses", "typo", "wording", "legislation",
         "replaced", "replaces", "nil", "none", "original", "version", "the", "a", "an", "to", "in", "of", "for", "per", "as",
         "approved", "adopted", "inserted", "deleted", "renamed", "reworded", "simplified", "expanded", "extended", "updating", "reviewing",
         "periodic", "scheduled"],
        StringComparer.Ordinal);

    private enum Shape { Cells, Spaces, Lines }

    private sealed record HeaderRow(IReadOnlyList<Col> Cols, Shape Shape, int Width, int Next);

    // The first history table in the pages: its rows, ordered, and the lines it occupies (heading, header and rows).
    public static PolicyHistoryRead Read(IReadOnlyList<string> pages)
    {
        // lines and marked are read from the same pages and indexed alike; body holds only the
        // indexes that are not page furniture.
        var lines = PolicyCheck.Cells(pages);
        var marked = PolicyCheck.Marked(pages);
        var body = Enumerable.Range(0, lines.Count).Where(i => marked[i].State != PolicyLineState.PageFurniture).ToList();
        // Every position is tried as a header in turn. A header with no row under it does not end
        // the search.
        for (var at = 0; at < body.Count; at++)
        {
            var header = Header(lines, body, at);
            if (header == null)
                continue;
            var (rows, redo) = Rows(lines, body, header);
            if (rows.Count == 0)
                continue;
            // The heading just above the header belongs to the table as well.
            var marked2 = new List<int>();
            if (at > 0 && IsHeading(lines[body[at - 1]].Text))
                marked2.Add(body[at - 1]);
            // Width counts header lines in body, which for the Lines shape is one line per column.
            marked2.AddRange(Enumerable.Range(at, header.Width).Select(k => body[k]));
            marked2.AddRange(redo);
            // Row lines and header lines can repeat, so the list is made distinct and sorted.
            return new(Order(Tidy(rows)), marked2.Distinct().Order().ToList());
        }
        return PolicyHistoryRead.None;
    }

    // A header is one line of tab-separated names, one line of names with only spaces between them,
    // or one name per line.
    private static HeaderRow? Header(List<PolicySourceLine> lines, List<int> body, int at)
    {
        var text = lines[body[at]].Text;
        if (text.Contains('\t'))
        {
            var cells = text.Split('\t').Select(c => Name(c)).ToList();
            return cells.All(c => c != null) && Useful(cells)
                ? new(cells.Select(c => (Col)c!).ToList(), Shape.Cells, 1, at + 1) : null;
        }
        var packed = Segment(text);
        if (packed is { Count: >= 2 } && Useful(packed.Cast<Col?>().ToList()))
            return new(packed, Shape.Spaces, 1, at + 1);

        // Every column is its own line: the name ends the line, so the split is forced.
        var lines2 = new List<Col>();
        // Eight is the most columns Useful accepts, so more lines are never read. A tabbed line
        // belongs to a different layout.
        for (var at2 = at; at2 < body.Count && lines2.Count < 8; at2++)
        {
            if (lines[body[at2]].Text.Contains('\t'))
                break;
            var c = Name(lines[body[at2]].Text);
            if (c == null)
                break;
            lines2.Add((Col)c);
        }
        // Next skips every header line, so rows start after the last name.
        return lines2.Count >= 2 && Useful(lines2.Cast<Col?>().ToList()) ? new(lines2, Shape.Lines, lines2.Count, at + lines2.Count) : null;
    }

    private static bool Useful(IReadOnlyList<Col?> cols)
    {
        var known = cols.OfType<Col>().Where(c => c != Col.Other).ToList();
        // A header needs at least two known columns, no known column twice, and a version or a
        // date column to order the rows by. Other columns do not count towards the two.
        return known.Count >= 2 && known.Distinct().Count() == known.Count
             && (known.Contains(Col.Version) || known.Contains(Col.Date))
             // Nine cells is already not a header: a steward's table is a handful of columns.
             && cols.Count <= 8;
    }

    private static Col? Name(string cell)
    {
        var key = string.Join(' ', PolicyText.Words(cell.Replace('#', ' ')));
        return key.Length > 0 && Names.TryGetValue(key, out var c) ? c : null;
    }

    // Splits a line with no separator into column names. Every word must belong to a name; of the ways to
    // split it, the one with the most names wins, names that are also everyday words counting against it.
    private static List<Col>? Segment(string text)
    {
        var words = PolicyText.Words(text.Replace('#', ' '));
        // More than 16 words is taken as prose, not a header. An empty line has no split at all.
        if (words.Count is > 16 or 0)
            return null;
        var cost = new double[words.Count + 1];
        var back = new int[words.Count + 1];
        var col = new Col[words.Count + 1];
        // MinValue marks a word position that no run of names reaches yet; positions left at it
        // are skipped below.
        Array.Fill(cost, double.MinValue);
        cost[0] = 0;
        for (var i = 0; i < words.Count; i++)
        {
            if (cost[i] == double.MinValue)
                continue;
            // No column name runs longer than five words, so longer runs are not looked up.
            for (var len = 1; len <= 5 && i + len <= words.Count; len++)
            {
                var key = string.Join(' ', words.Skip(i).Take(len));
                if (!Names.TryGetValue(key, out var c))
                    continue;
                // Each name a split uses adds 1, and an everyday-word name takes off 0.5, so a
                // split into more real names wins. For "version date changes", reading "version"
                // and "date" apart (1 + 1) beats the single name "version date" (1).
                var worth = cost[i] + (Weak.Contains(key) ? -0.5 : 1);
                if (worth > cost[i + len])
                {
                    cost[i + len] = worth;
                    back[i + len] = i;
                    col[i + len] = c;
                }
            }
        }
        // When the end is unreachable, some word belongs to no name, so the line is not a header.
        if (cost[words.Count] == double.MinValue)
            return null;
        var found = new List<Col>();
        // back[] points to where each chosen name started. Walking it from the end and inserting
        // at the front gives the names in line order.
        for (var at = words.Count; at > 0; at = back[at])
            found.Insert(0, col[at]);
        return found;
    }

    // Reads the rows under a header until a line is neither a row nor a continuation of the last row's
    // changes. Returns the rows and the lines they took.
    private static (List<PolicyHistoryRow> Rows, List<int> Continuation) Rows(List<PolicySourceLine> lines, List<int> body,
        HeaderRow header)
    {
        var rows = new List<Dictionary<Col, string>>();
        var kept = new List<int>();
        // The first header column decides which lines start a row in the Lines shape.
        var lead = header.Cols[0];
        // At most MaxRows rows are read; continuation lines do not count towards the limit.
        for (var at = header.Next; at < body.Count && rows.Count < MaxRows; at++)
        {
            var text = lines[body[at]].Text;
            Dictionary<Col, string>? row = null;
            var used = 1;
            switch (header.Shape)
            {
                case Shape.Cells when text.Contains('\t'):
                    // When a tabbed row has the header's cell count, the cells line up by position
                    // and empty ones are kept.
                    var cells = text.Split('\t').Select(c => c.Trim()).ToList();
                    // When the count differs from the header's, empty cells are dropped before fitting.
                    row = Fit(cells.Count == header.Cols.Count ? cells : cells.Where(c => c.Length > 0).ToList(),
                              header.Cols, assigned: true);
                    break;
                // A Cells header may have rows with no tab, read the same way as a Spaces row.
                case Shape.Cells:
                case Shape.Spaces:
                    row = Spaced(text, header.Cols);
                    break;
                case Shape.Lines:
                    // In the Lines shape a row starts on a line that is wholly a version or date,
                    // as the lead column is, and takes the lines after it until the next such
                    // line, a heading, a tabbed line, or as many lines as columns.
                    if (Whole(text, lead))
                    {
                        var chunk = new List<string> { text };
                        while (chunk.Count < header.Cols.Count && at + chunk.Count < body.Count)
                        {
                            var next = lines[body[at + chunk.Count]].Text;
                            if (Whole(next, lead) || IsHeading(next) || next.Contains('\t')) break;
                            chunk.Add(next);
                        }
                        row = Fit(chunk, header.Cols, assigned: false);
                        used = chunk.Count;
                    }
                    break;
            }
            if (row != null && Starts(row))
            {
                rows.Add(row);
                for (var k = 0; k < used; k++)
                    kept.Add(body[at + k]);
                // The loop also adds one, so a row of several lines moves past all of them.
                at += used - 1;
                continue;
            }
            // The Lines shape has no continuations: its rows already span lines. A line before any
            // row, or one that does not carry on, ends the table.
            if (rows.Count == 0 || header.Shape == Shape.Lines || !Carries(text, rows[^1]))
                break;
            var previous = rows[^1];
            // A tab in a continuation becomes a space, so the joined changes stay on one line.
            previous[Col.Changes] = (previous.GetValueOrDefault(Col.Changes) + " " + text.Replace('\t', ' ')).Trim();
            kept.Add(body[at]);
        }
        return (rows.Select(r => new PolicyHistoryRow(
                !r.TryGetValue(Col.Version, out var v) ? null : Cut(v, VersionMax),
                !r.TryGetValue(Col.Date, out var d) ? null : Day(d),
                Cut(r.GetValueOrDefault(Col.By), ByMax),
                Cut(r.GetValueOrDefault(Col.ApprovedBy), ApprovedByMax),
                Cut(r.GetValueOrDefault(Col.Changes), 4_000))).ToList(), kept);
    }

    // A line continues the last row's changes when it starts in lower case, or when those changes end on a
    // mark or word that needs more.
    private static bool Carries(string text, Dictionary<Col, string> last)
    {
        var t = text.Trim();
        // A numbered line is a clause of the document, not a continuation.
        if (t.Length == 0 || IsHeading(t) || PolicyText.Words(t).Count > 30 || NumberedLine().IsMatch(t))
            return false;
        // Lower case at the start is read as a sentence that goes on from the line before.
        if (char.IsLower(t[0]))
            return true;
        var said = last.GetValueOrDefault(Col.Changes)?.TrimEnd() ?? "";
        return said.EndsWith(',') || said.EndsWith('&') || said.EndsWith('-') || said.EndsWith('/') || Joiner().IsMatch(said);
    }

    // Reads a row from a line with no separators, column by column from the left. The changes run to the end,
    // less any names that trail them for the columns after it.
    private static Dictionary<Col, string>? Spaced(string text, IReadOnlyList<Col> cols)
    {
        var rest = text.Replace('\t', ' ').Trim();
        var row = new Dictionary<Col, string>();
        var changesAt = -1;
        for (var k = 0; k < cols.Count; k++)
        {
            switch (cols[k])
            {
                case Col.Version:
                    var v = LeadingVersion().Match(rest);
                    if (!v.Success) return null;
                    row[Col.Version] = v.Groups["v"].Value;
                    rest = rest[v.Length..].TrimStart();
                    break;
                case Col.Date:
                    var day = LeadingDay(rest);
                    if (day == null) return null;
                    row[Col.Date] = rest[..day.Value];
                    rest = rest[day.Value..].TrimStart();
                    break;
                // A name runs only as far as its name-words go.
                case Col.By:
                case Col.ApprovedBy:
                    // Once the changes column has been passed, names are left for the pass from
                    // the end of the line below.
                    if (changesAt >= 0)
                        break;
                    // With only Other columns after it, the name takes everything that is left,
                    // not just name-words.
                    if (cols.Skip(k + 1).All(c => c == Col.Other))
                    {
                        // Nothing but other columns follows, so the rest is the name.
                        if (rest.Length > 0)
                            row[cols[k]] = rest;
                        rest = "";
                        break;
                    }
                    var word = LeadingName(rest);
                    // A missing name leaves the column unset and does not reject the row, unlike a
                    // missing version or date.
                    if (word <= 0) break;
                    row[cols[k]] = rest[..word].Trim();
                    rest = rest[word..].TrimStart();
                    break;
                case Col.Changes:
                    changesAt = k;
                    break;
            }
        }
        if (changesAt >= 0)
        {
            // Names for the columns after the changes are taken from the end of the line, last column first.
            foreach (var col in cols.Skip(changesAt + 1).Reverse())
            {
                if (col is not (Col.By or Col.ApprovedBy))
                    continue;
                var at = TrailingName(rest);
                // A name that cannot be found is skipped, and the next column to the left is still
                // tried.
                if (at < 0) continue;
                row[col] = rest[at..].Trim();
                rest = rest[..at].TrimEnd();
            }
            if (rest.Length > 0)
                row[Col.Changes] = rest;
        }
        return row;
    }

    // Cells to columns. Assigned cells line up with the header by position when there are as many; otherwise
    // each cell goes to the next column whose kind it reads as (a version, a date, a name), and the changes
    // or another column take what is left. Null when a cell fits no column.
    private static Dictionary<Col, string>? Fit(List<string> cells, IReadOnlyList<Col> cols, bool assigned)
    {
        var row = new Dictionary<Col, string>();
        if (assigned && cells.Count == cols.Count)
        {
            for (var k = 0; k < cols.Count; k++)
                if (cells[k].Length > 0 && cols[k] != Col.Other)
                    row[cols[k]] = cells[k];
            return row;
        }
        var at = 0;
        foreach (var cell in cells.Select(c => c.Trim()).Where(c => c.Length > 0))
        {
            var k = at;
            while (k < cols.Count && !Reads(cell, cols[k])) k++;
            if (k == cols.Count)
            {
                if (!row.ContainsKey(Col.Changes) || !cols.Contains(Col.Changes)) return null;
                row[Col.Changes] += " " + cell;
                continue;
            }
            if (cols[k] != Col.Other) row[cols[k]] = cell;
            at = k + 1;
        }
        return row;
    }

    private static bool Reads(string cell, Col col) => col switch
    {
        Col.Version => VersionToken().IsMatch(cell),
        Col.Date => WholeDay(cell),
        Col.By or Col.ApprovedBy => IsName(cell),
        _ => true
    };

    // A row starts on a version or a date that reads as one: the columns rows are ordered by.
    private static bool Starts(Dictionary<Col, string> row) =>
        (row.TryGetValue(Col.Version, out var v) && VersionToken().IsMatch(v.Trim()))
        || (row.TryGetValue(Col.Date, out var d) && Day(d) != null);

    // The whole line is a cell of the lead column's kind.
    private static bool Whole(string text, Col lead) => lead switch
    {
        Col.Version => VersionToken().IsMatch(text.Trim()),
        Col.Date => WholeDay(text),
        _ => false
    };

    private static bool WholeDay(string text)
    {
        var day = LeadingDay(text.Trim());
        // A null day compares false, so a line with no date is not whole. The whole trimmed line
        // must be the date.
        return day >= text.Trim().Length;
    }

    private static bool IsHeading(string text) => HistoryHeading().IsMatch(text.Trim());

    // Where a run of up to four name-words at the start of the text ends; 0 when there is none.
    private static int LeadingName(string text)
    {
        var end = 0;
        var names = 0;
        foreach (Match t in Token().Matches(text))
        {
            // A name is at most four words, so a name run does not eat the changes after it.
            if (names >= 4) break;
            if (!NameWord(t.Value)) break;
            end = t.Index + t.Length;
            names++;
        }
        return end;
    }

    // The whole cell is a name, or a list of names joined by "&" or "and".
    private static bool IsName(string cell)
    {
        var words = Token().Matches(cell.Trim()).ToList();
        return words.Count is > 0 and <= 5 && words.All(t => NameWord(t.Value) || t.Value is "&" or "and");
    }

    private static int TrailingName(string text)
    {
        var tokens = Token().Matches(text).ToList();
        var start = -1;
        // Looks back over at most the last four tokens; start stays -1 when the last token is not
        // a name word.
        for (var k = tokens.Count - 1; k >= 0 && tokens.Count - k <= 4; k--)
        {
            if (!NameWord(tokens[k].Value))
                break;
            start = tokens[k].Index;
        }
        return start;
    }

    private static bool NameWord(string word)
    {
        // Trailing commas and colons are dropped so that "Smith," still counts as a name word.
        var said = word.TrimEnd(',', ';', ':');
        if (said.Length == 0) return false;
        // Exact, and against the word itself rather than the whole cell.
        if (ChangeWords.Contains(said.ToLowerInvariant().TrimEnd('.'))) return false;
        // "&" and "and" join names; they are not one.
        if (said is "&" or "and") return false;
        // A name word starts with a capital and holds only letters, apostrophes, hyphens and full
        // stops. "O'Neil" and "J." pass, "2nd" does not.
        if (!char.IsUpper(said[0])) return false;
        return said.All(ch => char.IsLetter(ch) || ch is '\'' or '-' or '.' or '’');
    }

    // The date the cell begins with, or null. A date is never mid-cell.
    public static DateTime? Day(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var s = text.Trim();
        return LeadingDay(s) == null ? null : ParseDay(s);
    }

    private static int? LeadingDay(string text)
    {
        // The order matters: ISO comes before the numeric form, and the numeric form is read day
        // first, so "03/04/2024" is 3 April 2024.
        foreach (var pattern in new Regex[] { IsoDay(), NumericDay(), NamedDay(), MonthFirstDay(), MonthYear() })
        {
            var m = pattern.Match(text);
            // A pattern counts only when its text is a real day, so "31/02/2024" falls through to
            // the next pattern and then to null.
            if (m.Success && ParseDay(m.Value) != null)
                return m.Length;
        }
        return null;
    }

    private static DateTime? ParseDay(string text)
    {
        static int I(Group g) => int.Parse(g.Value, CultureInfo.InvariantCulture);
        DateTime? Make(int y, int m, int d)
        {
            // A two-digit year below 70 is in the 2000s, otherwise the 1900s: "69" is 2069 and
            // "70" is 1970.
            if (y < 100) y += y < 70 ? 2000 : 1900;
            // Only years from 1970 to 2100 are taken as dates.
            if (y is < 1970 or > 2100 || m is < 1 or > 12 || d < 1 || d > DateTime.DaysInMonth(y, m))
                return null;
            return new DateTime(y, m, d);
        }
        var iso = IsoDay().Match(text);
        if (iso.Success) return Make(I(iso.Groups["y"]), I(iso.Groups["m"]), I(iso.Groups["d"]));
        var num = NumericDay().Match(text);
        if (num.Success) return Make(I(num.Groups["y"]), I(num.Groups["m"]), I(num.Groups["d"]));
        if (NamedDay() is var named && named.Match(text) is { Success: true } dn && Month(dn.Groups["m"].Value) is int mm)
            return Make(I(dn.Groups["y"]), mm, I(dn.Groups["d"]));
        if (MonthFirstDay().Match(text) is { Success: true } my && Month(my.Groups["m"].Value) is int mm2)
            return Make(I(my.Groups["y"]), mm2, I(my.Groups["d"]));
        if (MonthYear().Match(text) is { Success: true } mmy && Month(mmy.Groups["m"].Value) is int mm3)
            return Make(I(mmy.Groups["y"]), mm3, 1);
        return null;
    }

    // A full month name or its common abbreviation, English only.
    private static int? Month(string word)
    {
        var key = word.TrimEnd('.');
        // At least three letters are needed because shorter keys match several months. The first
        // match wins, so "mar" is March, not May.
        if (key.Length < 3)
            return null;
        var names = CultureInfo.InvariantCulture.DateTimeFormat.MonthNames;
        for (var m = 0; m < 12; m++)
            if (names[m].StartsWith(key, StringComparison.OrdinalIgnoreCase) || key.Equals("sept", StringComparison.OrdinalIgnoreCase) && m == 8)
                return m + 1;
        return null;
    }

    // Cuts every cell to its limit, drops rows with nothing in them and keeps at most MaxRows.
    public static List<PolicyHistoryRow> Tidy(IEnumerable<PolicyHistoryRow> rows) =>
        (rows ?? []).OfType<PolicyHistoryRow>().Select(r => new PolicyHistoryRow(
                Cut(r.Version, VersionMax), r.Date?.Date, Cut(r.By, ByMax), Cut(r.ApprovedBy, ApprovedByMax),
                Cut(r.Changes, 4_000)))
            .Where(r => r.Version != null || r.Date != null || r.By != null || r.ApprovedBy != null || r.Changes != null)
            .Take(MaxRows).ToList();

    // Oldest row first. A table whose versions all run newest-first is turned round; a table with no versions
    // is sorted by date, undated rows first.
    public static List<PolicyHistoryRow> Order(IReadOnlyList<PolicyHistoryRow> rows)
    {
        // Rows with no version at all are sorted by date, undated rows first, and rows with the
        // same date keep their table order.
        if (rows.Count < 2)
            return [.. rows];
        if (rows.All(r => r.Version == null))
            return rows.Select((r, i) => (R: r, i)).OrderBy(x => x.R.Date).ThenBy(x => x.i).Select(x => x.R).ToList();
        var keys = rows.Select(r => VersionKey(r.Version)).ToList();
        // The table is reversed only when every version reads and each one is strictly lower than
        // the one before. Any tie, gap or rise leaves the table order as it is.
        if (keys.All(k => k != null) && Enumerable.Range(1, keys.Count - 1).All(i => VersionOrder.Instance.Compare(keys[i - 1], keys[i]) > 0))
            return [.. rows.Reverse()];
        return [.. rows];
    }

    private sealed class VersionOrder : IComparer<int[]>
    {
        public static readonly VersionOrder Instance = new();

        public int Compare(int[]? a, int[]? b)
        {
            // A missing key sorts before any key.
            if (a == null || b == null)
                return (a != null).CompareTo(b != null);
            // Missing parts count as 0, so "1" and "1.0" are equal and "1.10" comes after "1.9".
            for (var k = 0; k < Math.Max(a.Length, b.Length); k++)
            {
                int x = k < a.Length ? a[k] : 0, y = k < b.Length ? b[k] : 0;
                if (x != y)
                    return x.CompareTo(y);
            }
            return 0;
        }
    }

    // The rows before the newest one when the newest row is this file itself; otherwise all of them.
    public static IReadOnlyList<PolicyHistoryRow> Earlier(IReadOnlyList<PolicyHistoryRow> rows, bool newestIsThis) =>
        newestIsThis && rows.Count > 0 ? rows.Take(rows.Count - 1).ToList() : rows;

    // The newest row when it is this file itself, else null.
    public static PolicyHistoryRow? This(IReadOnlyList<PolicyHistoryRow> rows, bool newestIsThis) =>
        newestIsThis && rows.Count > 0 ? rows[^1] : null;

    // Earlier rows dated after the newest approval, and undated ones; all of them when there is no approval.
    public static IReadOnlyList<PolicyHistoryRow> New(IReadOnlyList<PolicyHistoryRow> earlier, DateTime? newestApproved) =>
        newestApproved is not { } after ? earlier :
            earlier.Where(r => r.Date is not { } d || d.Date > after.Date).ToList();

    // Null when coherent; otherwise what is wrong with the first row that has no date, or is dated after today
    // or after the approval.
    public static string? Problem(IReadOnlyList<PolicyHistoryRow> earlier, DateTime? approvedOn, DateTime today)
    {
        // Checks are run in this order for each row: no date, then after today, then after the
        // approval. Only the first problem found is reported.
        for (var i = 0; i < earlier.Count; i++)
        {
            var row = earlier[i];
            var name = RowName(row, i);
            if (row.Date is not { } d)
                return name + " of the version history has no date. Give it one, or take the row out.";
            if (d.Date > today.Date)
                return name + " of the version history is dated after today.";
            if (approvedOn is { } on && d.Date > on.Date)
                return name + " of the version history is dated "
                    + d.ToString("d MMM yyyy", CultureInfo.InvariantCulture) + ", after this file was approved. Correct its date, or tick that the newest row is this file.";
        }
        return null;
    }

    private static string RowName(PolicyHistoryRow row, int i) =>
        row.Version is { } v ? "The row for version " + v : "Row " + (i + 1).ToString(CultureInfo.InvariantCulture);

    // The approver as the layout reads it, else the cell as written.
    public static string ApproverOf(PolicyHistoryRow row) =>
        row.ApprovedBy is not { } a ? "" : PolicyLayout.Approver(a) ?? Cut(a, ApprovedByMax)!;

    // The parts that are given, joined by " · ". A missing part says nothing.
    public static string Line(string? fileVersion, string? by, string? approvedBy, string? changes)
    {
        var said = new List<string>();
        if (fileVersion is { Length: > 0 } v) said.Add(v + " in the file");
        if (by is { Length: > 0 } b) said.Add(b);
        if (approvedBy is { Length: > 0 } a) said.Add("approved by " + a);
        if (changes is { Length: > 0 } c) said.Add(c);
        return string.Join(" · ", said);
    }

    // ---------- the draft as JSON ----------

    public static string Serialize(PolicyHistoryDraft draft) => JsonSerializer.Serialize(draft, Json);

    // The draft in the JSON with its rows tidied; null when the text is empty or not valid JSON.
    public static PolicyHistoryDraft? Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;
        try
        {
            var d = JsonSerializer.Deserialize<PolicyHistoryDraft>(json, Json);
            // Rows read back from JSON pass through Tidy, so stored drafts keep the same limits as
            // rows read from the text.
            return d is null ? null : d with { Rows = Tidy(d.Rows) };
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string? Cut(string? s, int max)
    {
        if (s is null) return null;
        var t = Spaces().Replace(s, " ").Trim();
        // A cell over its limit keeps max - 1 characters plus "…", so it is exactly max long: a
        // 25-character version becomes 19 characters and "…". Whitespace runs become one space
        // first, and text that is only spaces becomes null.
        return t.Length == 0 ? null : t.Length > max ? t[..(max - 1)] + "…" : t;
    }

    private static int[]? VersionKey(string? version)
    {
        if (version is null) return null;
        var m = VersionDigits().Match(version);
        // Only the first run of digits and dots counts: "v2.1a" gives [2, 1]. A version with no
        // digits gives null, and then Order keeps the table order.
        return m.Success ? m.Value.Split('.').Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray() : null;
    }

    [GeneratedRegex(@"^(?:v(?:er(?:sion)?)?\.?\s*)?\d{1,3}(?:\.\d{1,3}){0,3}[a-z]?$", RegexOptions.IgnoreCase)]
    private static partial Regex VersionToken();

    // The version a cell opens with, followed by a space or the end.
    [GeneratedRegex(@"^(?<v>(?:v(?:er(?:sion)?)?\.?\s*)?\d{1,3}(?:\.\d{1,3}){0,3}[a-z]?)(?=\s|$)", RegexOptions.IgnoreCase)]
    private static partial Regex LeadingVersion();

    [GeneratedRegex(@"\d{1,3}(?:\.\d{1,3}){0,3}")]
    private static partial Regex VersionDigits();

    [GeneratedRegex(@"^(?<y>\d{4})-(?<m>\d{1,2})-(?<d>\d{1,2})\b")]
    private static partial Regex IsoDay();

    [GeneratedRegex(@"^(?<d>\d{1,2})[/.\-](?<m>\d{1,2})[/.\-](?<y>\d{4}|\d{2})\b")]
    private static partial Regex NumericDay();

    [GeneratedRegex(@"^(?<d>\d{1,2})(?:st|nd|rd|th)?[\s\-]+(?<m>(?:jan|feb|mar|apr|may|jun|jul|aug|sep|oct|nov|dec)[a-z]*\.?)[\s\-,]+(?<y>\d{4}|\d{2})\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex NamedDay();

    [GeneratedRegex(@"^(?<m>(?:jan|feb|mar|apr|may|jun|jul|aug|sep|oct|nov|dec)[a-z]*\.?)\s+(?<d>\d{1,2})(?:st|nd|rd|th)?,?\s+(?<y>\d{4})\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex MonthFirstDay();

    // "August 2024": a date given only to the month.
    [GeneratedRegex(@"^(?<m>(?:jan|feb|mar|apr|may|jun|jul|aug|sep|oct|nov|dec)[a-z]*\.?)[\s\-,]+(?<y>\d{4})\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex MonthYear();

    // The table's own heading, bare or prefixed with the kind of change that logs it ("Change history") or the
    // thing kept ("Policy history", "Document control"), or a short heading that begins with one.
    // A sentence that merely contains one must not match.
    [GeneratedRegex(@"^(?:document|version|revision|amendment|change|review|issue|policy)?\s*(?:history|control|record|log|register|table|details)(?:\s+(?:history|control|record|log|and\s+review|table))?\s*:?$|^(?:document|version|revision|amendment|change|review)\s+(?:history|control|record|log)\b.{0,30}$",
        RegexOptions.IgnoreCase)]
    private static partial Regex HistoryHeading();

    // A numbered clause, either kind: "3.1 The first full version of this" or "2. Comments were reviewed".
    [GeneratedRegex(@"^\(?\d{1,3}(?:\.\d{1,3})*[.)]\s+\p{L}|^\d{1,3}\s+\p{Lu}\p{Ll}")]
    private static partial Regex NumberedLine();

    // Text that ends on a word needing more after it.
    [GeneratedRegex(@"\b(?:and|to|of|for|the|with|in|on|from|a|an|by)$", RegexOptions.IgnoreCase)]
    private static partial Regex Joiner();

    [GeneratedRegex(@"\S+")]
    private static partial Regex Token();

    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();
}
