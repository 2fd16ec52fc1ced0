namespace Raldalio.Core.Governance;

/// <summary>
/// Searches Policies and Procedures for people who are not sure what they are called: the staff
/// member who needs the leave policy, not one who knows a published number.
/// </summary>
/// <remarks>
/// A match is in the title or the text, and every word of the query has to be there -- "Employment
/// Leave" finds a policy titled "Staff Leave" whose clauses speak of Employment.
/// </remarks>
public static class PolicySearch
{
    /// <summary>A query is a name, never a document: cap it before anything splits or matches.</summary>
    public const int MaxQuery = 200;

    /// <summary>The characters of flattened procedure text shown either side of the first match.</summary>
    public const int Around = 60;

    /// <summary>The search terms of a query: whitespace-separated, <see cref="MaxQuery"/> respected, none twice.</summary>
    public static IReadOnlyList<string> Terms(string query)
    {
        // A null query is read as empty and yields no terms.
        var trimmed = (query ?? "").Trim();
        if (trimmed.Length == 0) return [];
        // The cut happens before splitting, so a term straddling the 200th character is kept only
        // in part.
        return trimmed[..Math.Min(trimmed.Length, MaxQuery)].Split(' ',
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>True when every term is somewhere in the policy: its title or its text.</summary>
    public static bool Matches(IReadOnlyList<string> terms, string title, string text)
        => terms.All(t => title.Contains(t, StringComparison.OrdinalIgnoreCase)
                          || text.Contains(t, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The clause text around the first match, flattened to one line: the search is over the WORDING, not
    /// over its line breaks. <c>null</c> when no term is in the text at all.
    /// </summary>
    public static string? Snippet(IReadOnlyList<string> terms, string text)
    {
        // Runs of any whitespace, line breaks included, collapse to single spaces so the snippet
        // reads as one line.
        var flat = string.Join(' ', text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        // The earliest match of any term anchors the snippet, not the first term in query order.
        var start = terms.Select(t => flat.IndexOf(t, StringComparison.OrdinalIgnoreCase))
            .Where(i => i >= 0).DefaultIfEmpty(-1).Min();
        if (start < 0) return null;
        var from = Math.Max(0, start - Around);
        // The window extends by the longest term so that term fits whole: a match at 100 with
        // terms of 5 and 9 letters ends at 169.
        var to = Math.Min(flat.Length, start + Around + terms.Max(t => t.Length));
        if (from > 0)
        {
            var cut = flat.IndexOf(' ', from);
            // The cut is taken only when the next space lies before the match, so the matched word
            // is never lost.
            if (cut >= 0 && cut < start) from = cut + 1; // never start mid-word
        }
        if (to < flat.Length)
        {
            var cut = flat.LastIndexOf(' ', to);
            // Ending at a space only when it lies past the match start keeps the match inside the
            // snippet.
            if (cut > start) to = cut;
        }
        return (from > 0 ? "…" : "") + flat[from..to].Trim() + (to < flat.Length ? "…" : "");
    }
}
