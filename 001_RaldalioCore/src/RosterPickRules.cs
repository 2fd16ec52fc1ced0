namespace Raldalio.Core;

/// <summary>
/// The rules a shared quick pick is held to, as plain checks, so the server that refuses what a
/// client sends and the page that says why use the same words and the same limits.
/// </summary>
public static class RosterPickRules
{
    /// <summary>
    /// The most views one person is remembered under.
    /// </summary>
    public const int MaxViews = 12;

    /// <summary>
    /// The most people named in any one list.
    /// </summary>
    public const int MaxPeople = 400;

    /// <summary>
    /// The longest a tab name may be; a longer one is cut to this length.
    /// </summary>
    public const int MaxName = 40;

    /// <summary>
    /// The name a tab is filed under, settled the one way every caller needs it. Runs of
    /// whitespace collapse to one space, so a double space does not make a second filing, the name
    /// is cut to <see cref="MaxName"/>, and a blank name is <c>null</c>, which is what the Default
    /// filing stands for.
    /// </summary>
    public static string? CleanName(string? name)
    {
        // Null, empty and all-whitespace names are all the Default filing.
        if (string.IsNullOrWhiteSpace(name))
            return null;

        // A null separator splits on any whitespace character, tabs and newlines included, and
        // drops the empty pieces. So "  a \t b " becomes "a b".
        var collapsed = string.Join(' ', name.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        // The cut is trimmed again, so a cut that lands just after a space gives 39 characters,
        // not a trailing space. CleanName never returns a name longer than MaxName.
        return collapsed.Length <= MaxName ? collapsed : collapsed[..MaxName].TrimEnd();
    }

    /// <summary>
    /// The people a tab names once, order as given, dropping entries that name nobody and keeping
    /// at most <see cref="MaxPeople"/>.
    /// </summary>
    public static List<int> CleanPeople(IEnumerable<int>? people)
        => [.. (people ?? []).Where(id => id > 0).Distinct().Take(MaxPeople)];

    /// <summary>
    /// Whether two names are the same name, ignoring case.
    /// </summary>
    public static bool SameName(string? a, string? b)
        => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
