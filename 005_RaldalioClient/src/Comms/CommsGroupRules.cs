using Raldalio.Application.DTOs.Comms;

namespace Raldalio.Client.Comms;

/// <summary>
/// What a group may be called, and what happens when someone leaves.
///
/// Kept apart from the page so both are written once. A group's name is
/// how someone picks it; two groups sharing one is a page that can only
/// ever offer one of them.
/// </summary>
public static class CommsGroupRules
{
    /// <summary>
    /// The label for clearing those who have left from a group.
    /// </summary>
    public const string TidyLabel = "Remove those who have left";

    public const string NoName = "Give the group a name.";

    /// <summary>
    /// Why the name won't do, or null if it will.
    ///
    /// <paramref name="self"/> is the group being renamed, so keeping its
    /// own name — or changing case — is not thought a second one.
    /// </summary>
    public static string? NameProblem(string name, IEnumerable<CommsGroupDto> groups, int? self = null)
    {
        // Trimmed before both checks, so "  Choir " is refused when "choir" exists.
        var tried = name.Trim();
        if (tried.Length == 0)
        {
            return NoName;
        }

        // The group being renamed is skipped by Id, so keeping its own name or changing only its
        // case passes; with self null every group counts, including one whose Id is null.
        return groups.Any(g =>
                g.Id != self
                && string.Equals(g.Name.Trim(), tried, StringComparison.CurrentCultureIgnoreCase))
            ? $"There is already a group called {tried}."
            : null;
    }

    /// <summary>
    /// What a tidy found to say about how a group stands. Null when nobody
    /// has left and everyone is on your list, as there is nothing to say.
    /// </summary>
    public static string? GoneLine(string name, int left, int notOnYourList)
    {
        var said = new List<string>();
        if (left > 0)
        {
            // Exactly one takes the singular wording.
            said.Add(left == 1 ? $"1 person on {name} has left" : $"{left} people on {name} have left");
        }

        if (notOnYourList > 0)
        {
            said.Add(notOnYourList == 1 ? $"1 is not on your list" : $"{notOnYourList} are not on your list");
        }

        // Null only when both counts are zero or below; with left 2 and notOnYourList 1 this gives
        // "2 people on Choir have left · 1 is not on your list".
        return said.Count == 0 ? null : string.Join(" · ", said);
    }
}
