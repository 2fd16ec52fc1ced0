using System.Linq;

namespace Raldalio.Core.Funding;

/// <summary>
/// The whose-name rules, and what an arrangement is called everywhere it is
/// named.
/// </summary>
public static class PayeeNameRules
{
    /// <summary>The longest name this surface accepts.</summary>
    public const int NameMax = 30;

    /// <summary>
    /// Only the trimmed length counts, so surrounding spaces never push a name over the limit; null
    /// and empty pass.
    /// </summary>
    public static string? NameRefusal(string? name) =>
        (name?.Trim().Length ?? 0) > NameMax ? $"At most {NameMax} characters." : null;

    /// <summary>
    /// The contact's own name: the last word is the last name, the words
    /// before it the first name, and each part may be at most
    /// <see cref="NameMax"/> characters.
    /// </summary>
    public static string? ContactRefusal(string? name)
    {
        // Splitting on single spaces with empties removed means runs of spaces do not add empty
        // words to the first name.
        var words = (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return null;
        // For a one-word name the first name is empty and only that word is checked as the last
        // name.
        var first = string.Join(' ', words[..^1]);
        var last = words[^1];
        // First and last are checked separately, so "Anna Maria Smith" is measured as 10 and 5,
        // not 16.
        return first.Length <= NameMax && last.Length <= NameMax
            ? null
            : $"The first and last name can each be at most {NameMax} characters.";
    }

    /// <summary>
    /// The single display name for an arrangement: its own name, else the
    /// company, else "{first} {last}" when that join has content, else
    /// <c>Payee #{id}</c>.
    /// </summary>
    public static string Display(
        string? arrangementName, string? company, string? first, string? last, int contractorId)
    {
        if (!string.IsNullOrWhiteSpace(arrangementName)) return arrangementName!.Trim();
        if (!string.IsNullOrWhiteSpace(company)) return company!.Trim();
        // With both parts null the join is a single space, which trims to empty and falls through
        // to the id.
        var joined = (first + " " + last).Trim();
        return joined.Length > 0 ? joined : $"Payee #{contractorId}";
    }
}
