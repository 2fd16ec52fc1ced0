using System.Text.Json.Serialization;
using Raldalio.Core.Entities.Tenant.FormsEngine;
using Raldalio.Core.Forms;

namespace Raldalio.Core.Forms;

/// <summary>The name of someone being set up to work at the organisation.</summary>
public sealed record NewStaffName(
    [property: JsonPropertyName("first")] string First,
    [property: JsonPropertyName("middle")] string? Middle,
    [property: JsonPropertyName("last")] string Last,
    [property: JsonPropertyName("legal")] string Legal)
{
    /// <summary>
    /// Compared after Clean and lower-casing, so "  Family   Name " matches.
    /// </summary>
    private static readonly string[] LastLabels = ["last name", "surname", "family name"];
    private static readonly string[] MiddleLabels = ["middle name", "middle names"];

    /// <summary>Whether a box on the form asks for the last name.</summary>
    public static bool IsLastBox(string? label) =>
        LastLabels.Contains(Clean(label).ToLowerInvariant());

    /// <summary>Whether a box on the form asks for the middle names.</summary>
    public static bool IsMiddleBox(string? label) =>
        MiddleLabels.Contains(Clean(label).ToLowerInvariant());

    /// <summary>
    /// The name from the boxes that were filled in, falling back on the name
    /// the person was invited by.
    /// </summary>
    public static NewStaffName Read(string? legalBox, string? middleBox, string? lastBox, string? invited)
    {
        // Clean collapses runs of spaces, which Without depends on when it matches a trailing
        // word.
        var legal = Clean(legalBox);
        var middle = Clean(middleBox);
        var last = Clean(lastBox);
        var invitedWords = Words(invited);
        var middleOrNone = middle.Length > 0 ? middle : null;

        // With a last name given, it wins; the first name is whatever is left of the legal or
        // invited name once the last and middle names are taken off its end.
        if (last.Length > 0) {
            // The invited name gives only its first word here, e.g. "Ana Maria Lopez" with last
            // "Lopez" gives first "Ana".
            var given = legal.Length > 0 ? legal : invitedWords.FirstOrDefault() ?? last;
            // The last name is taken off before the middle name, so "Ana Maria Lopez" with middle
            // "Maria" and last "Lopez" gives "Ana".
            var first = Without(Without(given, last), middle);
            return new NewStaffName(first, middleOrNone, last, Joined(first, middle, last));
        }

        // Without a last name, everything after the first word and any given middle name counts as
        // the last name: "Ana Maria Lopez" gives first "Ana" and last "Maria Lopez".
        var words = Words(legal.Length > 0 ? legal : invited);
        var firstWord = words.FirstOrDefault() ?? "";
        if (words.Length > 1) {
            var rest = string.Join(' ', words.Skip(1));
            if (middle.Length > 0 && rest.StartsWith(middle + " ", StringComparison.OrdinalIgnoreCase)) {
                rest = rest[(middle.Length + 1)..];
            }
            return new NewStaffName(firstWord, middleOrNone, rest, Joined(firstWord, middle, rest));
        }
        // A single legal word takes the invited name's last word as the last name.
        if (invitedWords.Length > 1) {
            var invitedLast = invitedWords[^1];
            return new NewStaffName(firstWord, middleOrNone, invitedLast, Joined(firstWord, middle, invitedLast));
        }
        // A single word is used as both first and last name, but appears only once in the legal
        // name; with nothing given, all parts are empty.
        return new NewStaffName(firstWord, middleOrNone, firstWord, Joined(firstWord, middle, ""));
    }

    private static string Without(string words, string tail)
    {
        // Takes off the tail only when a space comes right before it, so "Annabel" keeps "bel"; a
        // name no longer than the tail is kept whole.
        if (tail.Length == 0 || words.Length <= tail.Length
            || !words.EndsWith(" " + tail, StringComparison.OrdinalIgnoreCase)) {
            return words;
        }
        return words[..(words.Length - tail.Length - 1)].TrimEnd();
    }

    private static string Joined(params string[] parts) =>
        string.Join(' ', parts.Where(p => p.Length > 0));

    private static string Clean(string? text) => string.Join(' ', Words(text));

    private static string[] Words(string? text) =>
        (text ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
}
