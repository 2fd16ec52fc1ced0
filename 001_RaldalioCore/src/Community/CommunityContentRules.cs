using System.Text.RegularExpressions;

namespace Raldalio.Core.Community;

/// <summary>
/// What may not be posted on the community board, as pure functions.
/// </summary>
public static class CommunityContentRules
{
    // 9 to 15 digits, optionally separated by spaces, dashes, dots or brackets, as a phone number is usually written.
    private static readonly Regex Phone = new(@"(?<!\d)(?:\+?\d[\s\-().]?){8,14}\d(?!\d)", RegexOptions.Compiled);
    /// <summary>
    /// The match is case-insensitive, so the upper-case classes also cover lower-case addresses.
    /// </summary>
    private static readonly Regex Email = new(@"[A-Z0-9._%+\-]+@[A-Z0-9.\-]+\.[A-Z]{2,}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    private static readonly Regex Link = new(@"(https?://|www\.)\S+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>Whether a message has what looks like someone's phone number in it.</summary>
    public static bool ContainsPhoneNumber(string text) => Phone.IsMatch(text);

    /// <summary>Whether a message has what looks like an email address in it.</summary>
    public static bool ContainsEmailAddress(string text) => Email.IsMatch(text);

    /// <summary>
    /// Whether a message has what looks like a phone number or an email address in it.
    /// </summary>
    public static bool ContainsPersonalDetails(string text) => ContainsPhoneNumber(text) || ContainsEmailAddress(text);

    /// <summary>
    /// Whether a message has what looks like a link to an outside website.
    /// </summary>
    public static bool ContainsLink(string text) => Link.IsMatch(text);

    /// <summary>
    /// Words a person is likely to use when they may be being harmed, hurting themselves, or thinking about ending
    /// their life.
    /// </summary>
    public static readonly string[] SafeguardingPhrases =
    [
        "kill myself", "end my life", "want to die", "suicide", "suicidal", "hurt myself", "self harm", "self-harm",
        "do not want to be here", "don't want to be here", "no reason to live", "not want to be here anymore",
        "being abused", "someone is hurting me"
    ];

    /// <summary>
    /// Whether a message says one of <see cref="SafeguardingPhrases"/>. Apostrophes fold together and punctuation
    /// becomes spaces before matching, so "I can't go on, I don't want to be here." is caught as written.
    /// </summary>
    public static bool IsSafeguardingConcern(string text)
    {
        // The same Normalise runs on text and phrase, so apostrophe style and case cannot stop a
        // match. This is a substring check: "suicide" also matches inside longer words.
        var t = Normalise(text);
        return SafeguardingPhrases.Any(p => t.Contains(Normalise(p), StringComparison.Ordinal));
    }

    /// <summary>
    /// The first of <c>blocked</c> that [text] contains — a whole word or phrase at a time, not a substring:
    /// "pie" must not flag "pierce". Null if there is none.
    /// </summary>
    public static string? FirstBlockedWord(string text, IEnumerable<string> blocked)
    {
        // The padding spaces let a blocked word match at the very start or end of the message.
        var t = " " + Normalise(text) + " ";
        foreach (var b in blocked)
        {
            // An entry that normalises to nothing is skipped, because " " + "" + " " would match
            // any double space.
            var word = Normalise(b);
            // The entry is returned as given, not normalised, so the caller sees its own list
            // value.
            if (word.Length > 0 && t.Contains(" " + word + " ", StringComparison.Ordinal))
                return b;
        }
        return null;
    }

    /// <summary>
    /// The text with each entry of <c>blocked</c>, as a whole word or phrase in any case, replaced by asterisks.
    /// </summary>
    public static string MaskBlockedWords(string text, IEnumerable<string> blocked)
    {
        // Blank entries are skipped. Masking uses the trimmed entry, and the asterisk count equals
        // its length, so the text length never changes.
        foreach (var b in blocked.Where(b => !string.IsNullOrWhiteSpace(b)))
            text = Regex.Replace(text, @"\b" + Regex.Escape(b.Trim()) + @"\b", new string('*', b.Trim().Length), RegexOptions.IgnoreCase);
        return text;
    }

    /// <summary>The distinct first names following an @ in <c>text</c>, exactly as typed — the caller works out which people they are, not this.</summary>
    public static IReadOnlyList<string> MentionedFirstNames(string text) =>
        Regex.Matches(text, @"@([\p{L}][\p{L}'\-]*)").Select(m => m.Groups[1].Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// The text is lowercased, curly apostrophes become straight ones, and each run of anything
    /// other than letters, digits, apostrophes, spaces or hyphens becomes one space. Existing
    /// spaces are not collapsed.
    /// </summary>
    private static string Normalise(string s) =>
        Regex.Replace(s.ToLowerInvariant().Replace('’', '\''), @"[^\p{L}\p{N}' \-]+", " ").Trim();
}
