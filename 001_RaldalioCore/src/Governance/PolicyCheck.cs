/*
 * Finds which lines of extracted source pages are absent from a set of policy blocks. Pages are
 * split into lines. Repeated headers, page numbers and wordless lines are set aside as furniture.
 * The remaining words are aligned in order against the words of the blocks. A line or block is
 * lost when most of its words are unmatched, or four in a row are. Lost lines are labelled from
 * the caller's key sets, and runs of unexplained ones are reported with the block they follow.
 */
using System.Text.RegularExpressions;

namespace Raldalio.Core.Governance;

public static partial class PolicyCheck
{
    /// <summary>
    /// `Align` builds its seed keys from exactly three consecutive words, so `Run` has to stay 3 to
    /// agree with them.
    /// </summary>
    const int Window = 400;
    const int Run = 3;
    const int MissingRun = 4;

    public static PolicyCheckResult Check(IReadOnlyList<string> pages, IReadOnlyList<PolicyBlock> blocks,
        IEnumerable<string>? leftOut = null, IEnumerable<string>? changed = null)
    {
        // Null key lists mean no keys. Keys are compared ordinally against the "page:ordinal" form
        // that `Lines` produces.
        var removed = new HashSet<string>(leftOut ?? [], StringComparer.Ordinal);
        var modified = new HashSet<string>(changed ?? [], StringComparer.Ordinal);
        var lines = Lines(pages);
        var rejected = Furniture(lines);
        // Each source word is kept with the index of its line. Furniture lines are skipped, and
        // markers are stripped so that clause numbering never counts as content.
        var sourceParts = new List<(string Word, int Line)>();
        for (var i = 0; i < lines.Count; i++)
            if (!rejected.Contains(i))
                foreach (var word in PolicyText.Words(Unnumbered(lines[i].Text)))
                    sourceParts.Add((word, i));
        var bodyParts = new List<(string Word, int Block)>();
        for (var b = 0; b < blocks.Count; b++)
            foreach (var word in PolicyText.Words(PolicyText.Unmarked(blocks[b].Text)))
                bodyParts.Add((word, b));
        // `sourceMatched` is indexed by position in `sourceParts`. `bodyMatched.Index` maps each
        // source word to its paired body word, or to null.
        var (sourceMatched, bodyMatched) = Align(sourceParts.Select(s => s.Word).ToList(), bodyParts.Select(b => b.Word).ToList());
        var wordsByLine = Enumerable.Range(0, lines.Count).Select(_ => new List<int>()).ToArray();
        for (var k = 0; k < sourceParts.Count; k++) wordsByLine[sourceParts[k].Line].Add(k);
        var partsOfBlock = Enumerable.Range(0, blocks.Count).Select(_ => new List<int>()).ToArray();
        for (var k = 0; k < bodyParts.Count; k++) partsOfBlock[bodyParts[k].Block].Add(k);
        var states = new PolicyLineState[lines.Count];
        for (var i = 0; i < lines.Count; i++)
        {
            if (rejected.Contains(i)) { states[i] = PolicyLineState.PageFurniture; continue; }
            var parts = wordsByLine[i];
            // A line with no words is never lost. For a lost line, `LeftOut` takes precedence over
            // `Changed`. For example, six words with four unmatched is lost, while three unmatched
            // and no run of four is kept.
            var lost = parts.Count > 0 && Lost(parts.Select(k => !sourceMatched[k]).ToList());
            states[i] = !lost ? PolicyLineState.Kept
                : removed.Contains(lines[i].Key) ? PolicyLineState.LeftOut
                : modified.Contains(lines[i].Key) ? PolicyLineState.Changed
                : PolicyLineState.Missing;
        }
        // a maximal run of lost lines, staying on one page.
        var missing = new List<PolicyMissing>();
        for (var i = 0; i < lines.Count; i++)
        {
            if (states[i] != PolicyLineState.Missing) continue;
            var run = new List<int> { i };
            while (i + 1 < lines.Count && states[i + 1] == PolicyLineState.Missing && lines[i + 1].Page == lines[i].Page) run.Add(++i);
            var first = wordsByLine[run[0]].Count > 0 ? wordsByLine[run[0]][0] : -1;
            var after = -1;
            // Walks back to the nearest matched word before the run and takes the block of its
            // paired body word. `after` stays -1 when nothing precedes it or the run has no words.
            for (var k = first - 1; k >= 0; k--)
                if (sourceMatched[k]) { after = bodyMatched.Index[k] is {} b ? bodyParts[b].Block : -1; break; }
            missing.Add(new PolicyMissing(run.Select(r => lines[r].Key).ToList(), lines[run[0]].Page,
                string.Join(" ", run.Select(r => Unnumbered(lines[r].Text))), after));
        }
        var lostBlocks = new List<string>();
        for (var b = 0; b < blocks.Count; b++)
        {
            var parts = partsOfBlock[b];
            // Blocks are judged by the same rule, from the body side of the alignment.
            if (parts.Count > 0 && Lost(parts.Select(k => !bodyMatched.Matched[k]).ToList())) lostBlocks.Add(blocks[b].Id);
        }
        return new PolicyCheckResult(lines.Select((x, i) => x with { State = states[i] }).ToList(), missing, lostBlocks);
    }

    // A `PolicySourceLine` for one line of source text.
    public static List<PolicySourceLine> Lines(IReadOnlyList<string> pages) => Lines(pages, false);
    // The cells of a table line: columns are fields, never reading order.
    public static List<PolicySourceLine> Cells(IReadOnlyList<string> pages) => Lines(pages, true);

    /// <summary>
    /// Keys are the 1-based page number and a 0-based count of non-empty lines on that page. For
    /// example, the third non-empty line on page 2 gets "2:2".
    /// </summary>
    static List<PolicySourceLine> Lines(IReadOnlyList<string> pages, bool cells)
    {
        var lines = new List<PolicySourceLine>();
        for (var p = 0; p < pages.Count; p++)
        {
            // `Plain` runs first to drop soft hyphens. After that, the hyphen rejoins words broken
            // at a line end only before a lowercase letter, so "regu-\nlation" becomes
            // "regulation" but "Anti-\nMoney" stays split.
            var text = Hyphen().Replace(Plain(pages[p] ?? "").Replace("\r\n", "\n").Replace('\r', '\n'), "$1$2");
            var on = 0;
            foreach (var raw in text.Split('\n'))
            {
                // Cell mode collapses non-tab whitespace to single spaces and turns each tab, with
                // its neighbouring spaces, into one tab, so column breaks survive. Otherwise every
                // whitespace run becomes one space.
                var clean = cells ? CellGap().Replace(SpaceGap().Replace(raw, " "), "\t").Trim() : Gap().Replace(raw, " ").Trim();
                if (clean.Length == 0) continue;
                lines.Add(new PolicySourceLine($"{p + 1}:{on++}", p + 1, on - 1, clean, PolicyLineState.Kept));
            }
        }
        return lines;
    }

    // Every line with its display state: a `PolicyLineState.PageFurniture` line, otherwise `PolicyLineState.Kept` — their choice comes later.
    public static List<PolicySourceLine> Marked(IReadOnlyList<string> pages)
    {
        var lines = Lines(pages);
        var furniture = Furniture(lines);
        return lines.Select((l, i) => furniture.Contains(i) ? l with { State = PolicyLineState.PageFurniture } : l).ToList();
    }

    // The line without its leading bullet or number marker.
    public static string Unnumbered(string line) => LeadingNumber().Replace(line, "").Trim();

    // Typeset letterforms back to the letters the reader types with.
    public static string Plain(string text)
    {
        // When no soft hyphen or ligature in U+FB00–FB06 occurs, the input is returned unchanged.
        if (!text.Any(c => c == '\u00ad' || c is >= '\ufb00' and <= '\ufb06')) return text;
        var sb = new System.Text.StringBuilder(text.Length + 8);
        foreach (var c in text) sb.Append(c switch { '\u00ad' => "", 'ﬀ' => "ff", 'ﬁ' => "fi", 'ﬂ' => "fl", 'ﬃ' => "ffi", 'ﬄ' => "ffl", 'ﬅ' or 'ﬆ' => "st", _ => c.ToString() });
        return sb.ToString();
    }

    // A page number, a line with no word, or a short line whose digit pattern recurs on two or more pages.
    static HashSet<int> Furniture(List<PolicySourceLine> lines)
    {
        // Each digit run becomes "#" in the lowercased text, so "Page 3 of 10" and "Page 4 of 12"
        // share "page # of #". `by` records the set of pages each pattern appears on.
        var patterns = lines.Select(l => Digits().Replace(l.Text.ToLowerInvariant(), "#")).ToList();
        var by = new Dictionary<string, HashSet<int>>(StringComparer.Ordinal);
        for (var i = 0; i < lines.Count; i++)
        {
            if (!by.TryGetValue(patterns[i], out var pages)) by[patterns[i]] = pages = new();
            pages.Add(lines[i].Page);
        }
        var set = new HashSet<int>();
        for (var i = 0; i < lines.Count; i++)
            if (PageNumber().IsMatch(lines[i].Text) || PolicyText.Words(Unnumbered(lines[i].Text)).Count == 0
                || (by[patterns[i]].Count >= 2 && PolicyText.Words(lines[i].Text).Count <= 20)) set.Add(i);
        return set;
    }

    // Lost when `true` in most of its parts, or `MissingRun` in a row.
    static bool Lost(List<bool> unmatched)
    {
        // This needs a strict majority: 2 unmatched of 4 fail this test, and 3 of 5 pass it.
        if (unmatched.Count(u => u) * 2 > unmatched.Count) return true;
        var run = 0;
        // The run resets on every matched word.
        foreach (var u in unmatched) if ((run = u ? run + 1 : 0) >= MissingRun) return true;
        return false;
    }

    // Monotone two-pointer: a `Run` of matching parts pairs the points, then extend. `Window` bounds search and wandering.
    static (bool[] Source, BodyMatch Body) Align(List<string> s, List<string> b)
    {
        var sourceMatched = new bool[s.Count];
        var bodyMatched = new bool[b.Count];
        var paired = new int?[s.Count];
        var seeds = new Dictionary<(string, string, string), List<int>>();
        // Every three-word window of the body is indexed by its words. Positions are added in
        // ascending order, which `FirstAtOrAfter` relies on.
        for (var h = 0; h + Run <= b.Count; h++)
        {
            var key = (b[h], b[h + 1], b[h + 2]);
            if (!seeds.TryGetValue(key, out var at)) seeds[key] = at = new();
            at.Add(h);
        }
        int i = 0, j = 0;
        while (i < s.Count && j < b.Count)
        {
            if (s[i] == b[j]) { sourceMatched[i] = bodyMatched[j] = true; paired[i] = j; i++; j++; continue; }
            int? gi = null, gj = null;
            // For each source offset, the earliest body seed at or after `j` is found, and the
            // pair with the smallest total skip is kept. The loop breaks once `di` alone reaches
            // that total, because no later offset can do better. For example, with a best of 2+5,
            // the loop stops at `di` = 7.
            for (var di = 0; di <= Window && i + di + Run <= s.Count; di++)
            {
                if (gi is {} a && gj is {} c && di >= a + c) break;
                if (!seeds.TryGetValue((s[i + di], s[i + di + 1], s[i + di + 2]), out var candidates)) continue;
                var q = FirstAtOrAfter(candidates, j);
                if (q >= 0 && q - j <= Window && (gi is null || di + (q - j) < gi.Value + gj!.Value)) { gi = di; gj = q - j; }
            }
            // A chosen seed never has both skips zero, since that would need s[i] == b[j]. So each
            // iteration advances, and without a seed only the source word is dropped.
            if (gi is {} skip1 && gj is {} skip2) { i += skip1; j += skip2; continue; }
            i++;
        }
        return (sourceMatched, new BodyMatch(bodyMatched, paired));
    }

    // The first element of `sorted` at or after `k`, or -1.
    static int FirstAtOrAfter(List<int> sorted, int k)
    {
        int lo = 0, hi = sorted.Count;
        // This is a lower-bound binary search over the ascending positions.
        while (lo < hi) { var m = (lo + hi) / 2; if (sorted[m] < k) lo = m + 1; else hi = m; }
        return lo < sorted.Count ? sorted[lo] : -1;
    }

    /// <summary>
    /// `Matched` is per body word, and `Index` is per source word.
    /// </summary>
    sealed record BodyMatch(bool[] Matched, int?[] Index);

    [GeneratedRegex(@"(\p{L})-[ \t]*\n[ \t]*(\p{Ll})")] private static partial Regex Hyphen();
    [GeneratedRegex(@"\s+")] private static partial Regex Gap();
    /// <summary>
    /// This matches whitespace other than tab.
    /// </summary>
    [GeneratedRegex(@"[^\S\t]+")] private static partial Regex SpaceGap();
    [GeneratedRegex(@" ?\t ?")] private static partial Regex CellGap();
    // An X.Y clause number followed by a blank is a clause number and never a sentence that continues.
    [GeneratedRegex(@"^(?:[•●▪◦○·\-–—*o]\s+|\(?\d{1,3}(?:\.\d{1,3})+(?:[.)]\s*|\s+)|\(?(?:\d{1,3}|[a-zA-Z]|[ivxIVX]{1,4})[.)]\s*|\d{1,3}\s+(?=\p{Lu}))")] private static partial Regex LeadingNumber();
    [GeneratedRegex(@"\d+")] private static partial Regex Digits();
    /// <summary>
    /// This matches whole lines such as "12", "Page 3", "3 of 10" or "3/10", in any case.
    /// </summary>
    [GeneratedRegex(@"^\s*(?:page\s*)?\d{1,4}(?:\s*(?:of|/)\s*\d{1,4})?\s*$", RegexOptions.IgnoreCase)] private static partial Regex PageNumber();
}
