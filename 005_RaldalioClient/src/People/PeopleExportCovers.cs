namespace Raldalio.Client.People;

/// <summary>
/// The line of filters the People export reads on its cover. Kept outside the page so that what it says of a search, a
/// position or a working cover - the parts a reading audience has to be able to check - can be read apart from the
/// component and changed without disturbing it.
/// </summary>
public static class PeopleExportCovers
{
    /// <summary>
    /// The filters that produced the export, one phrase each - or the fact that there were none - so a reader of a printed or
    /// PDF copy can tell a full register from one that had been narrowed, and by what.
    /// </summary>
    /// <remarks>
    /// Built from the same things the page reads the scope from, so the cover cannot drift away from what the register
    /// actually contains: the walk, the kind chips, the search, the latest reading and its period, the working cover, and the
    /// typed team.
    /// </remarks>
    public static string Line(
        bool ended,
        IReadOnlyList<string>? teams,
        bool teamTyped,
        string? search,
        IReadOnlyList<SearchPill> readings,
        System.Collections.Generic.IReadOnlyList<string>? positions,
        IReadOnlyList<string>? leaders,
        string? pick,
        IReadOnlyList<string>? policeChecks = null)
    {
        // The walk always leads the line, so even an unfiltered export states whether it holds
        // current people or those who have left.
        var parts = new List<string> { ended ? "People who have left" : "Current people" };

        // A typed team replaces the team phrase entirely; the typed name is expected to reach the
        // cover through a reading or the pick instead.
        if (!teamTyped)
        {
            // Only when nothing at all limits the register does the cover say everyone.
            parts.Add(teams switch
            {
                null => "Everyone you can see",
                [] => "The teams picked on People",
                [var one] => "Team: " + one,
                _ => "Teams: " + string.Join(", ", teams)
            });
        }

        if (!string.IsNullOrWhiteSpace(search))
        {
            // Trimmed so stray spaces typed into the box do not print on the cover.
            parts.Add("Search: " + search.Trim());
        }

        // Readings are copied in the order given, each as its own "Label: Value" phrase.
        foreach (var reading in readings)
        {
            parts.Add($"{reading.Label}: {reading.Value}");
        }

        if (positions is { Count: > 0 })
        {
            parts.Add("Position or service: " + string.Join(", ", positions));
        }

        if (leaders is { Count: > 0 })
        {
            parts.Add("Led by: " + string.Join(", ", leaders));
        }

        if (policeChecks!= null && policeChecks.Count > 0)
        {
            parts.Add("Police check: " + string.Join(", ", policeChecks));
        }

        if (!string.IsNullOrWhiteSpace(pick))
        {
            // Trimmed before capitalising, so a pick of " working cover" prints as "Working
            // cover"; a pick that is only whitespace is skipped above, so the first character
            // always exists.
            parts.Add(Capitalised(pick.Trim()));
        }

        // With only the walk and "Everyone you can see" the line reads "Current people · Everyone
        // you can see".
        return string.Join(" · ", parts);
    }

    static string Capitalised(string words) => char.ToUpperInvariant(words[0]) + words[1..];
}
