using System.Text.RegularExpressions;

namespace Raldalio.Client.Funding;

/// <summary>
/// The rule for what may be entered as a payee's invoice number.
///
/// An invoice number is a bare reference - digits, maybe a few letters and a
/// dash: 24987, INV-0042, A-3318. A client's name, the payee, or the purpose
/// of the claim is information about the claim rather than its reference, and
/// each is already recorded on the claim beside this one. So if the invoice
/// number spells any of them out, the claim would be carrying the same fact
/// twice.
///
/// The rule lives here rather than in a component so that the wording it
/// produces is tested.
/// </summary>
public static class ClaimReferenceRules
{
    /// <summary>The longest reference a claim may carry.</summary>
    public const int LongestNumber = 24;

    /// <summary>
    /// Returns null when the reference is acceptable, otherwise the sentence to show. The checks
    /// for name, payee and purpose run before the shape check, so a reference such as "Smith 24987"
    /// is told what it repeats rather than only that it is not a number.
    /// </summary>
    public static string? Finding(
        string? reference, string clientFirstName, string clientLastName,
        string payeeName, string purposeLabel, bool ownRecord = false)
    {
        var say = ownRecord ? "your note below" : "the client note below";

        // A null or whitespace-only reference counts as not entered and is never refused here.
        var typed = (reference ?? string.Empty).Trim();
        if (typed.Length == 0)
        {
            return null;
        }

        var mentions = new List<string>();

        // Client names are matched whole and are not split into words, so a two-word first name is
        // only caught when it is typed in full. Any name of fewer than 3 characters is skipped by
        // Mentions.
        if (Mentions(typed, new[] { clientFirstName, clientLastName }))
        {
            mentions.Add(ownRecord ? "your name" : "the client's name");
        }

        if (Mentions(typed, Words(payeeName)))
        {
            mentions.Add("the payee");
        }

        // The whole purpose label and each of its longer uncommon words are tried, so a label
        // counts whether it is typed in full or in part.
        if (Mentions(typed, new[] { purposeLabel }.Concat(Words(purposeLabel))))
        {
            mentions.Add("the funding purpose");
        }

        if (mentions.Count > 0)
        {
            return "That does not look like an invoice number. "
                + $"{Sentence(mentions)} {(mentions.Count == 1 ? "is" : "are")} already " +
                $"recorded on this claim, so leave {(mentions.Count == 1 ? "it" : "them")} out. " +
                $"Anything more about what the claim " +
                $"was used for goes in {say}.";
        }

        // A null separator splits on any whitespace. With a limit of 2 words, "INV 0042" passes
        // but a short phrase does not.
        var words = typed.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
        // A reference must contain at least one digit, so a reference made only of letters such as
        // "ABC" is refused however short it is.
        if (typed.Length > LongestNumber || words > 2 || !typed.Any(char.IsDigit))
        {
            return "That does not look like an invoice number. Enter only the number on the "
                + $"payee's invoice, and put anything else in {say}.";
        }

        return null;
    }

    // A word is only worth guarding against if it says something. "ltd" and "the"
    // would be refused wherever they happened to appear.
    private static readonly HashSet<string> Common = new(StringComparer.OrdinalIgnoreCase)
    {
        "ltd", "limited", "the", "and", "group", "trust", "company", "services",
        "service", "support", "care", "health", "other", "costs", "fee",
    };

    private static IEnumerable<string> Words(string? text)
        => (text ?? string.Empty)
            .Split(new[] { ' ', '/', '-', '&', ',', '.', '(', ')' }, StringSplitOptions.RemoveEmptyEntries)
            .Where(w => w.Length >= 4 && !Common.Contains(w));

    // A whole word, not a substring, so a short term does not turn an invoice
    // number into a dispute wherever it sits inside a longer word.
    private static bool Mentions(string typed, IEnumerable<string?> terms)
        => terms.Where(t => t is not null && t.Length >= 3)
                .Any(t => Regex.IsMatch(typed, $@"(?<![\p{{L}}]){Regex.Escape(t!.Trim())}(?![\p{{L}}])",
                    RegexOptions.IgnoreCase));

    /// <summary>
    /// Joins up to any number of parts: ["a","b","c"] gives "a, b and c". The first letter is
    /// capitalised because the result opens a sentence. It is only called when the list has at
    /// least one part, so who[0] is never read from an empty string.
    /// </summary>
    private static string Sentence(List<string> parts)
    {
        string who = parts.Count == 1 ? parts[0]
            : parts.Count == 2 ? $"{parts[0]} and {parts[1]}"
            : $"{string.Join(", ", parts.Take(parts.Count - 1))} and {parts[^1]}";
        return char.ToUpperInvariant(who[0]) + who[1..];
    }
}
