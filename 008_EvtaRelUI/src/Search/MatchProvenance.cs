using Raldalio.Application.DTOs.Users;

namespace EvtaRel.UI.Search;

/// <summary>
/// Explains why a search result matched when what matched is a field the list does not show.
/// </summary>
public static class MatchProvenance
{
    /// <summary>
    /// The line under a result whose matches are all non-visible fields, or <c>null</c> when a
    /// visible field matched. Shows at most two matches as <c>Matched label · value</c>.
    /// </summary>
    public static string? HiddenMatchLine(IReadOnlyList<SearchMatchField>? matches)
    {
        if (matches is null) { return null; }
        // A visible match already tells the story.
        if (matches.Any(m => m.Visible))
        {
            return null;
        }
        // Every match is non-visible here, so the filter only caps the line at two matches; an
        // empty list reaches the null below.
        var shown = matches.Where(m => !m.Visible).Take(2).Select(m => $"{m.Label} · {m.Value}").ToList();
        return shown.Count == 0 ? null : "Matched " + string.Join("  ·  ", shown);
    }

    /// <summary>
    /// Like <see cref="HiddenMatchLine"/>, but aware of the search words: <c>null</c> when the
    /// visible matches cover every word; otherwise the two non-visible matches that hit the most
    /// words, keeping their original order on ties.
    /// </summary>
    public static string? ListMatchLine(IReadOnlyList<SearchMatchField>? matches, string? search)
    {
        if (matches is null || matches.Count == 0) { return null; }
        // Words are lowercased and de-duplicated, so "ann ANN" counts as one word.
        var words = (search ?? string.Empty).ToLowerInvariant()
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().ToList();
        var shown = matches.Where(m => m.Visible).ToList();
        // With no search words, any visible match is enough to stay silent.
        if (shown.Count > 0 && (words.Count == 0 || words.All(w => shown.Any(m => m.Value.ToLowerInvariant().Contains(w))))) { return null; }
        // The index is taken after filtering, so ties keep the order among non-visible matches
        // only.
        var hidden = matches.Where(m => !m.Visible)
            .Select((m, i) => (m, i, n: words.Count(w => m.Value.ToLowerInvariant().Contains(w))))
            .OrderByDescending(x => x.n).ThenBy(x => x.i).Take(2).Select(x => $"{x.m.Label} · {x.m.Value}").ToList();
        return hidden.Count == 0 ? null : "Matched " + string.Join("  ·  ", hidden);
    }
}
