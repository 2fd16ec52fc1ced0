using System.Globalization;
using System.Text;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The booking drawer's search, and the small decisions around it.
///
/// Diacritic-blind and word-order-blind: a search for <c>Niue</c> finds <c>Niuē</c>, and the words of a
/// query may come in any order. Words are folded on both sides and matched against one string.
///
/// The pure decisions behind the rendering live here so they are testable without rendering anything: the
/// fold, the match, what a keypress opens the menu with, an avatar's letters, and a first name.
/// </summary>
public static class DrawerSearch
{
    /// <summary>
    /// Lower-cased, diacritic-stripped and recomposed, so <c>Niuē</c> and <c>niue</c> are the same string.
    /// </summary>
    private static string Fold(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return "";
        // FormD splits an accented letter into base and mark, e.g. "ē" into "e" plus a macron, so
        // the mark can be dropped.
        var decomposed = s.Normalize(NormalizationForm.FormD);
        var folded = new StringBuilder(decomposed.Length);
        foreach (var ch in decomposed)
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) folded.Append(char.ToLowerInvariant(ch));
        // Recomposing keeps the query and the fields in one form, so Contains compares them the
        // same way.
        return folded.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Every word of the query must appear somewhere in the folded fields, in any order: <c>hilton henry</c>
    /// finds a record whose name reads <c>Hilton, Henry B</c>. Words are matched as parts of the text, so
    /// <c>hen</c> finds <c>Henry</c> too.
    /// </summary>
    public static bool Matches(string query, params string?[] hay)
    {
        var words = Fold(query).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // An empty or blank query matches every record.
        if (words.Length == 0) return true;                      // an empty box holds the resting list
        // Fields are joined with spaces, so a word cannot match across two fields; blank fields
        // are skipped.
        var all = Fold(string.Join(' ', hay.Where(h => !string.IsNullOrWhiteSpace(h))));
        // Ordinal is enough once both sides are folded, and the query words are parts of the text
        // rather than whole words.
        return words.All(w => all.Contains(w, StringComparison.Ordinal));
    }

    /// <summary>
    /// The character a keypress opens the menu with: a single letter or digit typed without a modifier.
    /// Anything else opens nothing.
    /// </summary>
    public static string? OpensWith(string key, bool ctrl = false, bool alt = false, bool meta = false) =>
        ctrl || alt || meta || string.IsNullOrEmpty(key) ? null
        : key.Length == 1 && char.IsLetterOrDigit(key[0]) ? key
        : null;

    /// <summary>
    /// Two letters for the avatar puck: the first letters of the first and last words, capitalised. A
    /// single word gives its first letter capitalised and its second as it stands, and no words give
    /// <c>?</c>.
    /// </summary>
    public static string Initials(string name)
    {
        // A null name is read as empty and gives "?" rather than throwing.
        var words = (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.Length)
        {
            case 0:  return "?";
            // A one-letter word gives just that letter, e.g. "j" gives "J"; "jo" gives "Jo", and
            // its second letter keeps its own case.
            case 1:  return words[0].Length <= 1
                        ? words[0].ToUpperInvariant()
                        : char.ToUpperInvariant(words[0][0]) + ("" + words[0][1]);
            // Middle words are skipped: "Henry B Hilton" gives "HH".
            default: return string.Concat(char.ToUpperInvariant(words[0][0]), char.ToUpperInvariant(words[^1][0]));
        }
    }

    /// <summary>The first of a name's words.</summary>
    public static string First(string? name) => (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";

    /// <summary>The query with its spaces trimmed and runs of them made one, as an address is kept.</summary>
    public static string Cleaned(string? query) =>
        string.Join(' ', (query ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>Whether what is typed reads as a street address: a number and a word, two words at least.</summary>
    public static bool SeemsAddress(string? query)
    {
        var text = Cleaned(query);
        return text.Contains(' ') && text.Any(char.IsDigit) && text.Any(char.IsLetter);
    }
}
