using System.Collections.Concurrent;

namespace Raldalio.Application.Help;

/// <summary>
/// Finding the guide people are after, in their own words. They are
/// asked the shortest questions, and weeks later they come back with
/// a sentence that has half of the real words in it. Matching those
/// words against a list of titles finds nothing and preserves the
/// nothing.
/// </summary>
public static class HelpGuideSearch
{
    /// <summary>Longest thing that will be looked up.</summary>
    public const int MaxLength = 100;

    // The best moment of a guide is not the top of it, so the top of
    // it is not where the reason for being found is shown.
    const int Before = 45;
    /// <summary>
    /// The snippet starts up to 45 characters before the first match and ends up to 75 after its
    /// start, so the match sits near the left with more room for what follows.
    /// </summary>
    const int After  = 75;

    // Read again for every words box, every moment, and every Help
    // screen opened, and the list is always the same and always hundreds
    // of guides long.
    static readonly ConcurrentDictionary<string, string[]> _lines =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Filler words are compared with apostrophes removed, so "don't" and "dont" both match "dont".
    /// </summary>
    static readonly HashSet<string> Small = new(StringComparer.OrdinalIgnoreCase)
    {
        "a", "about", "after", "am", "an", "and", "are", "as", "at",
        "be", "been", "but", "by", "can", "cant", "cannot", "could",
        "did", "do", "does", "doesnt", "dont", "for", "from", "get", "got", "had", "has", "have", "how",
        "i", "if", "im", "in", "is", "isnt", "it", "its", "me", "my", "need", "needs", "not",
        "of", "on", "or", "our", "out", "please", "should", "so", "someone",
        "that", "the", "their", "them", "there", "these", "they", "this", "those",
        "to", "trying", "up", "us", "want", "wants", "was", "we", "were", "what", "when",
        "where", "which", "who", "why", "will", "with", "would", "you", "your"
    };

    /// <summary>
    /// A term counts as mentioned when it or any of its listed alike words appears anywhere in the
    /// line, case ignored, including inside longer words.
    /// </summary>
    internal static bool Mentions(string line, string term) => Forms(term).Any(f => Contains(line, f));

    /// <summary>What counts as a thing to look up, in what somebody typed.</summary>
    public static IReadOnlyList<string> Terms(string? words, int most = 100)
    {
        // Null, empty or all-space input gives no terms, and Find then returns None without
        // reading any guide.
        if (string.IsNullOrWhiteSpace(words))
            return [];

        // The input is cut to `most` characters before splitting, so a word straddling the cut is
        // kept only in part.
        var terms = (words.Length > most ? words[..most] : words)
            .Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.Trim('"', '\'', '“', '”', '‘', '’', ',', '.', '?', '!', ':', ';', '(', ')'))
            .Where(t => t.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Filler words are dropped only when something else is left; a query made entirely of
        // filler such as "how do I" still searches on those words.
        var said = terms.Where(t => !Small.Contains(t.Replace("'", "").Replace("’", ""))).ToList();

        return said.Count > 0 ? said : terms;
    }

    /// <summary>
    /// What a thing might have been written as. Weeks later somebody comes
    /// back with "recurring" when the guide says "repeat".
    /// </summary>
    public static IReadOnlyList<string> Forms(string term) =>
        HelpSearchWords.Alike.TryGetValue(term, out var more)
            ? [term, .. more]
            : [term];

    public static HelpSearchResult Find(string? words, IEnumerable<HelpGuide> guides, Func<HelpGuide, bool> here,
        HelpReader? reader = null, int most = 100) =>
        Find(words, guides, here, g => LinesOf(g, reader), most);

    public static HelpSearchResult Find(string? words, IEnumerable<HelpGuide> guides, Func<HelpGuide, bool> here,
        Func<HelpGuide, IReadOnlyList<string>> lines, int most = 100)
    {
        // Terms are the distinct words typed, with alike forms left out, so a guide is counted
        // against what was typed, not against the synonyms.
        var terms = Terms(words, most);
        if (terms.Count == 0) return HelpSearchResult.None;

        // Marks include every alike form, so highlighting and snippet choice also pick up "repeat"
        // when "recurring" was typed.
        var marks = terms.SelectMany(Forms).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        // A guide has to have most of the words in it. One stray word
        // turning up somewhere brings back hundreds of guides that have
        // nothing to do with the question.
        var most_needed = terms.Count / 2 + 1;
        // Hits is how many typed terms the guide mentions anywhere; Rank is 1 to 3 by where they
        // appear.
        var hits = new List<(HelpGuide Guide, IReadOnlyList<string> Lines, int Hits, int Rank)>();
        foreach (var guide in guides)
        {
            var text = lines(guide);
            var ask = terms.Count(term =>
                Mentions(guide.Title, term) || Mentions(guide.Summary, term)
                || guide.Asks.Any(a => Mentions(a, term)) || text.Any(l => Mentions(l, term)));
            // A guide needs more than half the terms: one term needs 1, two need 2, three need 2,
            // four need 3.
            if (ask < most_needed) continue;

            // A page about the thing outranks a page in which the thing
            // comes up once in passing. "How do I put off" is about
            // putting things off; "rescheduling" turns up in the middle
            // of twenty other pages.
            var title = terms.Count(t => Mentions(guide.Title, t));
            // Rank 3 needs every term in the title, or all in a single ask; 2 means some term in
            // the title, summary, an ask or a "## " heading; 1 means body text only.
            var rank = title == terms.Count ? 3
                     : guide.Asks.Any(a => terms.All(t => Mentions(a, t))) ? 3
                     : title > 0 ? 2
                     : terms.Any(t => Mentions(guide.Summary, t) || guide.Asks.Any(a => Mentions(a, t))) ? 2
                     : text.Any(l => IsHeading(l) && terms.Any(t => Mentions(l, t))) ? 2
                     : 1;

            hits.Add((guide, text, ask, rank));
        }

        // "All of these" decides whether you are found at all; it is no
        // good at all for deciding the order. Somebody asking after a
        // shift being cancelled wants the page about cancelling a shift,
        // not the eleven pages that mention a shift in passing — and ran
        // out of patience long before they reached it.
        var single = hits.Where(f => f.Hits == terms.Count).ToList();
        // Guides holding every term are shown on their own when there are any; only when none
        // exists do the partial matches come back, and the result is flagged as partial.
        var pick = single.Count == 0 ? hits : single;
        // Order is by how many terms were found first, then by rank.
        var ordered = pick.OrderByDescending(f => f.Hits).ThenByDescending(f => f.Rank).ToList();

        var shown = ordered.Select(f =>
        {
            var isHere = here(f.Guide);
            // A guide on the current screen is shown without its centre.
            var centre = isHere ? null : f.Guide.Centre;

            // When the title already shows a match, the summary is shown; otherwise the body line
            // with the most matches is shown around its first match.
            if (!marks.Any(m => Contains(f.Guide.Title, m)))
            {
                var line = Best(f.Lines, marks);
                if (line is not null)
                    return (new HelpSearchHit(f.Guide, Mark(f.Guide.Title, marks), centre, Mark(Around(line, marks), marks), true), isHere);
            }

            return (new HelpSearchHit(f.Guide, Mark(f.Guide.Title, marks), centre, Mark(f.Guide.Summary, marks), false), isHere);
        }).ToList();

        // Guides on the current screen and guides elsewhere are returned as two separate lists,
        // each in ranked order.
        return new HelpSearchResult(string.Join(' ', terms),
            shown.Where(h => h.Item2).Select(h => h.Item1).ToList(),
            shown.Where(h => !h.Item2).Select(h => h.Item1).ToList(),
            single.Count == 0 && shown.Count > 0);
    }

    // Not Mark(...).Count(p => p.Marked) — that lets somebody pad a
    // guide's summary with their own search terms and bury the rest.
    static string? Best(IReadOnlyList<string> lines, IReadOnlyList<string> terms)
    {
        string? found = null;
        var score = 0;
        foreach (var line in lines)
        {
            var n = terms.Count(t => Contains(line, t));
            // Strict greater-than keeps the earliest line among ties, and a line with no match is
            // never chosen.
            if (n > score) { score = n; found = line; }
        }

        return found is null ? null : Plain(found);
    }

    /// <summary>
    /// The words around the best moment, not the top of the page — the top of
    /// a guide is where the reason for finding it is not.
    /// </summary>
    public static string Around(string line, IReadOnlyList<string> terms)
    {
        line = Plain(line);

        // The snippet centres on the earliest match of any term; with no match it starts at the
        // top of the line.
        var at = terms.Select(t => line.IndexOf(t, StringComparison.OrdinalIgnoreCase))
                      .Where(i => i >= 0).DefaultIfEmpty(0).Min();

        var start = Math.Max(0, at - Before);
        var end = Math.Min(line.Length, at + After);
        // Start is moved forward to the next space, and end back to the last space, so no word is
        // cut in half; they are moved only while the match stays inside.
        if (start > 0) { var n = line.IndexOf(' ', start); if (n >= 0 && n < at) start = n + 1; }
        if (end < line.Length) { var n = line.LastIndexOf(' ', end); if (n > at) end = n; }

        return (start > 0 ? "…" : "") + line[start..end].Trim() + (end < line.Length ? "…" : "");
    }

    public static IReadOnlyList<HelpMatchPart> Mark(string? text, IReadOnlyList<string> terms)
    {
        var parts = new List<HelpMatchPart>();
        if (string.IsNullOrEmpty(text))
            return parts;

        var at = 0;
        while (at < text.Length)
        {
            var found = -1;
            var length = 0;
            foreach (var term in terms)
            {
                var n = text.IndexOf(term, at, StringComparison.OrdinalIgnoreCase);
                if (n < 0) continue;

                // At the same position the longest term wins, so "cancellation" is marked whole
                // rather than "cancel" plus a plain tail.
                if (found < 0 || n < found || (n == found && term.Length > length))
                {
                    found = n;
                    length = term.Length;
                }
            }

            if (found < 0)
                break;

            if (found > at) parts.Add(new HelpMatchPart(text[at..found], false));
            parts.Add(new HelpMatchPart(text.Substring(found, length), true));
            // Scanning restarts after the marked text, so overlapping matches are never marked
            // twice.
            at = found + length;
        }

        if (at < text.Length) parts.Add(new HelpMatchPart(text[at..], false));
        return parts;
    }

    /// <summary>What a guide says, including the lines that change with the screen.</summary>
    static IReadOnlyList<string> LinesOf(HelpGuide guide, HelpReader? reader)
    {
        // The key holds one '1' or '0' per condition the reader passes, so readers who see the
        // same lines share one cached copy, and readers who see different lines get separate
        // copies.
        var mine = reader == null ? string.Empty
            : string.Concat(HelpGuides.PartNeeds(guide.Id).Concat(guide.Steps.Select(s => s.Needs))
                .Select(needs => reader.Passes(needs) ? '1' : '0'));

        // Cached for the life of the process by guide and visible conditions, and never cleared.
        return _lines.GetOrAdd($"{guide.Id}|{mine}", _ => (HelpGuides.Text(guide.Id, reader) ?? string.Empty)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
    }

    static bool IsHeading(string line) => line.StartsWith("## ", StringComparison.Ordinal);

    /// <summary>
    /// Drops a leading "## " or "- " marker, so snippets don't begin with markdown.
    /// </summary>
    static string Plain(string line) =>
        line.StartsWith("## ", StringComparison.Ordinal) || line.StartsWith("- ", StringComparison.Ordinal)
            ? line[(line.IndexOf(' ') + 1)..]
            : line;

    static bool Contains(string text, string term) =>
        text.Contains(term, StringComparison.OrdinalIgnoreCase);
}
