namespace EvtaRel.UI.Shell;

/// <summary>
/// Decisions about list windows that are popped out — pure, so they can be
/// tested without a browser.
/// </summary>
public static class GridWindowRules
{
    /// <summary>
    /// Whether popping out should stay with this window rather than open another.
    ///
    /// Compares the path only, ignoring the query string, a trailing slash and
    /// case, so two navigations to the same page with different queries count
    /// as the same window.
    /// </summary>
    public static bool StaysHere(string current, string target)
    {
        Uri? a = null, b = null;
        // Either string that is not an absolute URI makes the answer false, so a new window opens.
        return Uri.TryCreate(current, UriKind.Absolute, out a) &&
               Uri.TryCreate(target, UriKind.Absolute, out b) &&
               string.Equals(a.AbsolutePath.TrimEnd('/'), b.AbsolutePath.TrimEnd('/'),
                   StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The title this window wears — page, tab and grid in that order, blanks
    /// skipped and each name kept once (case-insensitive), joined with " · ".
    /// "List" when none is given.
    /// </summary>
    public static string Title(string? page, string? tab, string? grid)
    {
        var names = new List<string>();
        foreach (var candidate in new[] { page, tab, grid })
        {
            if (string.IsNullOrWhiteSpace(candidate)) continue;

            var name = candidate.Trim();
            // page "Orders", tab "orders", grid "Open" gives "Orders · Open"; the first spelling
            // wins.
            if (!names.Contains(name, StringComparer.OrdinalIgnoreCase)) names.Add(name);
        }

        // Three blank names give "List".
        return names.Count == 0 ? "List" : string.Join(" · ", names);
    }
}
