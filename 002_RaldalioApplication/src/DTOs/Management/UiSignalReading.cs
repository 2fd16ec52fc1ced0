using System.Text.RegularExpressions;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One reading of whether the field-tune suggestions are stable enough to act on.
///
/// A suggestion is a joint reading: <em>the thing operators do not say until they
/// are already unhappy</em>. A single
/// e-mail is an anecdote. A pile-up of the same word across a screen, or the same
/// open column across lines, is a signal.
///
/// The tuner itself does not know that. It aggregates, so feeding it more e-mail
/// simply makes more rows — and the list fills with single-observation guesses that
/// look identical to well-founded ones. This exists so the UI can hold that back
/// until the picture is stable, instead of showing the engineer something they will
/// learn to ignore.
///
/// The thresholds are the tuner's own. This record
/// only decides whether to display them.
/// </summary>
public sealed record UiSignalReading(
    int Days,
    bool Ready,
    IReadOnlyList<UiSignalScreenRow> Screens,
    IReadOnlyList<UiUnusedRow> Unused,
    int Batches,
    DateTime? NewestUtc)
{
    /// <summary>
    /// The empty reading for a window that has not settled: Ready is false, both lists are empty,
    /// Batches is zero and there is no newest timestamp, so callers can bind it without null
    /// checks.
    /// </summary>
    public static UiSignalReading NotReady(int days) =>
        new(days, false, Array.Empty<UiSignalScreenRow>(), Array.Empty<UiUnusedRow>(), 0, null);
}

/// <summary>
/// Makes operator prose safe to put in a flat, scannable column.
///
/// Operators write long: full sentences, both sides of an argument, and paragraph
/// breaks written in plain text — the form message "Site.Tip.MocLine" produces
/// "…deliver.\n\nBut when time is tight, don't wait…". Shown raw, a line is the
/// opening sentence (160 characters takes under half the body, so the shortest form
/// in a batch wins the whole line) or a single line far taller than the ones beside
/// it. The phrase to reuse is the first word – value that follows, which 160
/// characters always contains.
/// </summary>
public static partial class UiSignalText
{
    /// <summary>
    /// Ellipsis for removed material. A helper so the contract tests can key on the
    /// same value instead of repeating the magic glyph.
    /// </summary>
    public const string Gap = "…";

    /// <summary>
    /// The window a list line shows, per the reference design. Enough for a short
    /// word — "Short batches" is 14 — and a search term, which reads the model's own
    /// phrases rather than rendering this text, or none of a long one.
    /// </summary>
    public const int ItemLength = 160;

    /// <summary>The window the one line under a phrase table row shows.</summary>
    public const int DetailLength = 80;

    /// <summary>
    /// Returns null rather than an empty string for blank input, for input with no letters left
    /// after stripping, and for a line that lost words and kept fewer than two. Over max, the text
    /// is cut at max characters and trailing spaces are trimmed, with no ellipsis added.
    /// </summary>
    public static string? Clean(string? text, int max = ItemLength)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        // Controls are replaced before splitting because only spaces separate tokens; a raw
        // newline or tab would otherwise glue two words into one token.
        var s = Controls().Replace(text, " "); // form messages can carry control markup
        s = Emails().Replace(s, " ");           // the sender's address is not a phrase
        // The quote pass runs after the e-mail pass, so an address inside quotes is already gone,
        // and the replacement " … " is spaced so the gap glyph becomes a token of its own.
        s = Quoted().Replace(s, " … ");          // quoted material is context the model does not keep
        s = Digits().Replace(s, " ");            // fallback script, quantities

        var tokens = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length == 0) return null;

        // Punctuation is trimmed only for the checks below; the kept token is still the raw one,
        // so "Batches," is output with its comma.
        var bare = tokens.Select(w => w.Trim(',', ';', '(', ')', '[', ']', '.', ':', '!', '?')).ToArray();
        // Every copy of one tooltip is the same run. Two different runs side by side
        // are two different questions with the same first word ("The proof…" / "The
        // finished job sheet will…") and must not be joined.
        var hasLetter = tokens.Select(w => HasLetter().IsMatch(w)).ToArray();
        // A run of consecutive capitalised tokens is judged as one group: if any token in it is
        // unknown, the whole run is marked, so "Short Batches Xyz" is dropped together rather than
        // leaving a fragment.
        var looksProper = bare.Select(b => b.Length > 0 && char.IsUpper(b[0])).ToArray();
        var known = new bool[tokens.Length];
        for (var i = 0; i < tokens.Length; i++)
        {
            if (!looksProper[i]) continue;
            // Advancing i to j makes the loop step past the run, so each token is judged in
            // exactly one run.
            var j = i; while (j + 1 < tokens.Length && looksProper[j + 1]) j++;
            var newJargon = false;
            for (var k = i; k <= j; k++) newJargon |= !IsKnown(bare[k]);
            // Despite its name, known[k] is true when the run holds an unknown word, and those are
            // the tokens replaced below.
            for (var k = i; k <= j; k++) known[k] = newJargon;
            i = j;
        }

        var kept = new List<string>(tokens.Length);
        var removed = 0;
        var words = 0;
        for (var i = 0; i < tokens.Length; i++)
        {
            var raw = tokens[i];
            // Tokens without a letter are dropped silently unless they are one of the three
            // separator glyphs; those glyphs are kept but not counted as words.
            if (hasLetter[i] || raw == Gap || raw == "·" || raw == "›")
            {
                if (bare[i] == Gap || known[i])
                {
                    removed++;
                    // Adjacent removals collapse into a single gap: three dropped tokens in a row
                    // yield one "…", not three.
                    if (kept.Count == 0 || kept[^1] != Gap) kept.Add(Gap);
                }
                else
                {
                    kept.Add(raw);
                    if (hasLetter[i]) words++;
                }
            }
        }

        if (words == 0) return null;
        // With something removed and only one word left, the line would be a lone word between
        // gaps, so it is withheld instead.
        if (removed > 0 && words < 2) return null;

        var result = string.Join(' ', kept).Trim();
        if (result.Length > max) result = result[..max].TrimEnd();
        return result.Length == 0 ? null : result;
    }

    /// <summary>
    /// Loaded once on first use. A missing resource yields an empty set, which makes IsKnown false
    /// for every word, so every capitalised run is then replaced.
    /// </summary>
    private static readonly Lazy<HashSet<string>> LoadedWords = new(() =>
    {
        using var stream = typeof(UiSignalText).Assembly.GetManifestResourceStream("UiSignalWords.txt");
        if (stream is null) return new HashSet<string>(StringComparer.Ordinal);
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToHashSet(StringComparer.Ordinal);
    });

    public static IReadOnlySet<string> Words => LoadedWords.Value;

    public static bool IsKnown(string word)
    {
        // Curly apostrophes are folded to straight ones before the possessive is stripped, so
        // "Line’s" and "Line's" both look up "line".
        var w = word.ToLowerInvariant().Replace('’', '\'');
        if (w.EndsWith("'s", StringComparison.Ordinal)) w = w[..^2];
        // A hyphenated word is known only if every part is: "re-run" needs both "re" and "run" in
        // the list.
        var parts = w.Split('-', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length > 0 && parts.All(Words.Contains);
    }

    [GeneratedRegex(@"[\u0000-\u001F\u007F]")] private static partial Regex Controls();
    [GeneratedRegex(@"\S+@\S+")] private static partial Regex Emails();
    /// <summary>
    /// A single-quoted span must start at the text start or after whitespace, so an apostrophe
    /// inside a word such as "don't" does not open a quote.
    /// </summary>
    [GeneratedRegex("[\"“”][^\"“”]*[\"“”]|‘[^’]*’|(?<=^|\\s)'[^']*'(?=\\s|$|[.,;:!?])")] private static partial Regex Quoted();
    [GeneratedRegex(@"\d+")] private static partial Regex Digits();
    [GeneratedRegex(@"\p{L}")] private static partial Regex HasLetter();
}
