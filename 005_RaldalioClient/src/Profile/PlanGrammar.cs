using System.Text;
using System.Text.RegularExpressions;

namespace Raldalio.Client.Profile;

/// <summary>
/// A grammar pass over a care plan, which lives for years and is read by strangers, including
/// inspectors.
///
/// <para>
/// What it will not do is change what someone meant. It expands contractions only where the full
/// form is clear from the words around them, leaves quoted speech alone, and reports what it fixed.
/// </para>
/// </summary>
public static partial class PlanGrammar
{
    /// <summary>One correction, spoken back: what was wrong, and how many times.</summary>
    public sealed record Fix(string Label, int Count)
    {
        /// <summary>"doesnt" becomes a tally, not a line per occasion. ×1 is not worth saying.</summary>
        public string Display => Count > 1 ? $"{Label} ×{Count}" : Label;
    }

    public sealed record Result(string Text, IReadOnlyList<Fix> Fixes)
    {
        public int Count => Fixes.Sum(f => f.Count);
    }

    public static Result Correct(string raw)
    {
        // The null-coalesce makes null and whitespace-only alike give empty text with no fixes,
        // never a lone full stop.
        if (string.IsNullOrWhiteSpace(raw ?? ""))
        {
            return new Result(string.Empty, System.Array.Empty<Fix>());
        }

        var fixes = new List<Fix>();
        var text = raw;

        // Contractions, then I, then spacing, then capitals, then the full stop.
        var exp = new Dictionary<string, int>(StringComparer.Ordinal);
        text = ExpandContractions(text, exp);
        foreach (var (what, n) in exp)
        {
            Add(what, n);
        }

        var i = 0;
        // LoneI is case-sensitive, so only lowercase "i" as a whole word is counted; "I" already
        // correct costs nothing.
        text = LoneI().Replace(text, _ => { i++; return "I"; });
        Add("i → I", i);

        var sp = 0;
        text = DoubleSpace().Replace(text, _ => { sp++; return " "; });
        Add("Double space closed up", sp);

        var before = 0;
        text = SpaceBeforePunctuation().Replace(text, m => { before++; return m.Groups[1].Value; });
        Add("Space before punctuation removed", before);

        var caps = 0;
        // Group 1 keeps the sentence end, quote or line break as typed; only the first letter
        // after it is raised.
        text = SentenceStart().Replace(text, m => { caps++; return m.Groups[1].Value + char.ToUpperInvariant(m.Groups[2].Value[0]); });
        Add("Sentence start capitalised", caps);

        // Trailing whitespace is dropped before the check, so text ending in spaces still gets its
        // full stop and the stop sits against the last word.
        var trimmed = text.TrimEnd();
        // Terminal also accepts a comma, colon or closing quote as an ending, so those are left as
        // they are.
        if (trimmed.Length > 0 && !Terminal().IsMatch(trimmed))
        {
            trimmed += ".";
            Add("Full stop added", 1);
        }

        return new Result(trimmed, fixes);

        void Add(string label, int n)
        {
            if (n > 0)
            {
                fixes.Add(new Fix(label, n));
            }
        }
    }

    /// <summary>
    /// Contractions as people type them without their apostrophe, and what they are written out as.
    /// </summary>
    private static readonly Dictionary<string, string> Bare = new(StringComparer.OrdinalIgnoreCase)
    {
        // don't
        ["dont"] = "do not",
        ["doesnt"] = "does not",
        ["didnt"] = "did not",
        ["isnt"] = "is not",
        ["wasnt"] = "was not",
        ["arent"] = "are not",
        ["werent"] = "were not",
        ["cant"] = "cannot",
        ["couldnt"] = "could not",
        ["wouldnt"] = "would not",
        ["shouldnt"] = "should not",
        ["havent"] = "have not",
        ["hasnt"] = "has not",
        ["hadnt"] = "had not",
        ["wont"] = "will not",
        ["mustnt"] = "must not",
        ["neednt"] = "need not",
        // they're, you're, I'm
        ["theyre"] = "they are",
        ["youre"] = "you are",
        ["im"] = "I am",
        ["ive"] = "I have",
        ["wouldve"] = "would have",
        ["couldve"] = "could have",
        ["shouldve"] = "should have",
        ["mightve"] = "might have",
        ["mustve"] = "must have",
        // that's, there's, what's, he's, she's
        //   These take 'is' or 'has', and the word after decides which.
        ["thats"] = "that",
        ["theres"] = "there",
        ["whats"] = "what",
        ["hes"] = "he",
        ["shes"] = "she",
        // o'clock is an apostrophe by history, not usage
        ["oclock"] = "o'clock",
    };

    /// <summary>The bare forms that take "is" or "has" from the word after them.</summary>
    private static readonly HashSet<string> BareS = new(StringComparer.OrdinalIgnoreCase)
    {
        "thats", "theres", "whats", "hes", "shes",
    };

    /// <summary>The words after which "'s" is expanded to "is" or "has".</summary>
    private static readonly HashSet<string> SSubjects = new(StringComparer.OrdinalIgnoreCase)
    {
        "he", "she", "it", "that", "there", "here", "what", "who", "where", "when", "how", "why",
    };

    private static readonly HashSet<string> Pronouns = new(StringComparer.OrdinalIgnoreCase)
    {
        "i", "you", "he", "she", "it", "we", "they", "that", "there", "who", "what", "this",
    };

    /// <summary>
    /// Participles. "he's been" is "has"; "he's quiet" is "is".
    /// </summary>
    private static readonly HashSet<string> HasNext = new(StringComparer.OrdinalIgnoreCase)
    {
        "been", "got", "gotten", "gone", "had", "done", "seen", "taken", "given", "made", "become",
        "come", "left", "told", "said", "known", "lost", "found", "started", "finished", "forgotten",
        "moved", "managed",
    };

    private static readonly HashSet<string> HadNext = new(StringComparer.OrdinalIgnoreCase)
    {
        "better", "been", "had", "gone", "done", "seen", "got", "taken", "given", "made", "left",
        "told", "said", "known", "lost", "found", "come", "become", "forgotten", "finished", "started",
    };

    private static readonly HashSet<string> Adverbs = new(StringComparer.OrdinalIgnoreCase)
    {
        "just", "already", "never", "always", "not", "really", "recently", "also", "only", "ever",
    };

    /// <summary>
    /// Expands the contractions in a text, outside quotations, without counting them.
    /// </summary>
    public static string ExpandContractions(string text) => ExpandContractions(text ?? string.Empty, null);

    /// <summary>
    /// Expands the contractions in a text and, when given a tally, counts each one under a label
    /// of what was typed and what it became.
    /// </summary>
    private static string ExpandContractions(string text, Dictionary<string, int>? counts)
    {
        // Text inside quotation marks is left as written: what somebody said is not what this
        // software thinks they meant.
        var sb = new StringBuilder(text.Length + 16);
        var last = 0;
        foreach (Match m in Quoted().Matches(text))
        {
            // Only the stretches between quotations are expanded; each quotation is appended
            // unchanged, so contractions in "he said 'dont'" survive.
            sb.Append(ExpandSegment(text.Substring(last, m.Index - last), counts)).Append(m.Value);
            last = m.Index + m.Length;
        }
        sb.Append(ExpandSegment(text.Substring(last), counts));
        return sb.ToString();
    }

    private static string ExpandSegment(string segment, Dictionary<string, int>? counts)
    {
        if (segment.Length == 0)
        {
            return segment;
        }

        // What a contraction stands for is decided by the word after it: "she'd gone" is had,
        // "he's quiet" is is.
        segment = Apostrophed().Replace(segment, m => ContractionDuty(
                m.Groups["tail"].Value.ToLowerInvariant(), m.Groups["base"].Value.ToLowerInvariant(),
                NextWord(m.Groups["n1"].Value, m.Groups["n2"].Value)) is { } expanded
            ? Written(m.Value, expanded, counts)
            : m.Value);

        // The same contraction typed without its apostrophe. The next word is the same question
        // as before; "hes been off his feed" is has.
        return BareWord().Replace(segment, m =>
        {
            // The lookup ignores case, so "Dont" and "DONT" expand too; Written restores only the
            // first capital.
            // "IM" in capitals is the intramuscular route, not "I'm", so it is left as typed.
            if (m.Groups["w"].Value == "IM" || !Bare.TryGetValue(m.Groups["w"].Value, out var full))
            {
                return m.Value;
            }

            if (BareS.Contains(m.Groups["w"].Value))
            {
                // For "hes", "thats" and the like the table holds only the subject; the verb comes
                // from the next word, with an adverb skipped.
                full += HasNext.Contains(NextWord(m.Groups["n1"].Value, m.Groups["n2"].Value)) ? " has" : " is";
            }

            return Written(m.Groups["w"].Value, full, counts);
        });
    }

    /// <summary>What an apostrophe stands for, given what follows it, or null to leave it.</summary>
    private static string? ContractionDuty(string tail, string bl, string next) => tail switch
    {
        "t" when bl == "can" => "cannot",
        "t" when bl == "won" => "will not",
        "t" when bl == "shan" => "shall not",
        "t" when bl.Length > 2 && bl.EndsWith('n') && bl != "ain" => bl[..^1] + " not",
        "s" when bl == "let" => "let us",
        // "'s" is is, has, the possessive or a year ("the '70s"); it is only expanded after a
        // pronoun or a question word.
        "s" when SSubjects.Contains(bl) => bl + (HasNext.Contains(next) ? " has" : " is"),
        "re" => bl + " are",
        "ve" => bl + " have",
        "ll" when Pronouns.Contains(bl) => bl + " will",
        "m" when bl == "i" => "i am",
        "d" when Pronouns.Contains(bl) => bl + (HadNext.Contains(next) ? " had" : " would"),
        _ => null,
    };

    /// <summary>
    /// An adverb between "'s" and its participle says nothing about which one the sentence means:
    /// "he's just gone", "she's never left", "it's recently moved". What follows decides it.
    /// </summary>
    private static string NextWord(string first, string second) => Adverbs.Contains(first) ? second : first;

    /// <summary>
    /// The full form, capitalised as it was typed, counted under a label of what was typed and
    /// what it became.
    /// </summary>
    private static string Written(string typed, string full, Dictionary<string, int>? counts)
    {
        full = MinorI().Replace(full, "I");
        if (counts != null)
        {
            // Curly apostrophes are folded to straight ones so "don’t" and "don't" share one label
            // and one count.
            var label = typed.Replace('’', '\'').ToLowerInvariant() + " → " + full;
            label = MinorI().Replace(label, "I");
            counts[label] = counts.GetValueOrDefault(label) + 1;
        }
        // Only the first letter follows the typed case: "Don't" gives "Do not", and "DON'T" gives
        // "Do not" too.
        return char.IsUpper(typed[0]) ? char.ToUpperInvariant(full[0]) + full[1..] : full;
    }

    /// <summary>
    /// The house style for plan prose: contractions are written out fully, and an em dash, a
    /// double hyphen or a spaced en dash set off as an aside becomes a comma.
    /// </summary>
    public static string HouseStyle(string text)
    {
        var s = ExpandContractions(text);
        s = SpacedDash().Replace(s, ", ");
        // A dash turned comma can sit beside an existing comma or stop; this keeps only the second
        // mark, e.g. "word, ." becomes "word.".
        s = DoubleCommaOrCommaStop().Replace(s, m => m.Groups[1].Value);
        return s;
    }

    /// <returns>An empty list when the two are the same words.</returns>
    public static IReadOnlyList<Fix> Diff(string? before, string? after)
    {
        var a = Words(before);
        var b = Words(after);
        // The table holds (a+1)×(b+1) ints; the cap keeps it near 16 MB at most, e.g. 2000 words
        // against 2000 words just fits.
        if ((long)a.Length * b.Length > 4000000)
        {
            // Too long to walk word by word.
            return new[] { new Fix("Corrected throughout", 1) };
        }

        // Longest common subsequence, then what is not in it is what the pass did.
        var n = new int[a.Length + 1, b.Length + 1];
        for (var row = a.Length - 1; row >= 0; row--)
        {
            for (var col = b.Length - 1; col >= 0; col--)
            {
                // Filled from the bottom right, so n[row, col] is the common length of a[row..]
                // and b[col..]; the extra row and column stay zero.
                n[row, col] = a[row] == b[col] ? n[row + 1, col + 1] + 1 : Math.Max(n[row + 1, col], n[row, col + 1]);
            }
        }

        // Runs of change are the unit: one line per thing done.
        var gone = new List<string>();
        var came = new List<string>();
        var order = new List<string>();
        // Ordinal, so labels differing only in case or curly quotes are counted as separate kinds.
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        void Flush()
        {
            if (gone.Count == 0 && came.Count == 0)
            {
                return;
            }
            var label = gone.Count == 0 ? $"Added “{string.Join(' ', came)}”"
                : came.Count == 0 ? $"Removed “{string.Join(' ', gone)}”"
                : $"{string.Join(' ', gone)} → {string.Join(' ', came)}";
            if (!counts.ContainsKey(label))
            {
                order.Add(label);
            }
            counts[label] = counts.GetValueOrDefault(label) + 1;
            gone.Clear();
            came.Clear();
        }

        int i = 0, j = 0;
        while (i < a.Length || j < b.Length)
        {
            // A shared word ends the current run, so "dont" → "do not" is one label rather than
            // one per word.
            if (i < a.Length && j < b.Length && a[i] == b[j])
            {
                Flush();
                i++;
                j++;
            }
            else if (j < b.Length && (i == a.Length || n[i, j + 1] >= n[i + 1, j]))
            {
                came.Add(b[j++]);
            }
            else
            {
                gone.Add(a[i++]);
            }
        }
        Flush();

        // Word-level LCS cannot see a changed gap, so an all-equal walk still needs this check;
        // trimmed ends alone do not count as a change.
        if (order.Count == 0)
        {
            // The words are the same, so only the whitespace can have changed.
            if (!string.Equals(before?.Trim(), after?.Trim(), StringComparison.Ordinal))
            {
                return new[] { new Fix("Spacing tidied", 1) };
            }
        }

        // One line per kind, with how often.
        return order.Select(l => new Fix(l, counts[l])).ToList();
    }

    private static string[] Words(string? text) =>
        string.IsNullOrWhiteSpace(text) ? Array.Empty<string>() : text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

    // Text allows smart apostrophes alongside the plain typewriter ASCII.
    [GeneratedRegex("\\b(?<base>[A-Za-z]+)['’](?<tail>t|s|re|ve|ll|m|d)\\b(?=(?:\\s+(?<n1>[A-Za-z]+))?(?:\\s+(?<n2>[A-Za-z]+))?)", RegexOptions.IgnoreCase)]
    private static partial Regex Apostrophed();
    /// <summary>
    /// The lookarounds keep BareWord off words next to an apostrophe, so possessives and
    /// contractions already handled are not expanded a second time.
    /// </summary>
    [GeneratedRegex("(?<!['’])\\b(?<w>[A-Za-z]+)\\b(?!['’])(?=(?:\\s+(?<n1>[A-Za-z]+))?(?:\\s+(?<n2>[A-Za-z]+))?)")]
    private static partial Regex BareWord();
    // An em dash or two or more hyphens, with or without spaces around them, or an en dash with
    // spaces on both sides, between two words. The lookbehind keeps a leading minus out of it.
    [GeneratedRegex("(?<=\\S)[ \\t]*(?:--+|—)[ \\t]*(?=\\S)|(?<=\\S)[ \\t]+–[ \\t]+(?=\\S)")]
    private static partial Regex SpacedDash();
    [GeneratedRegex(", *([,.;:!?])")]
    private static partial Regex DoubleCommaOrCommaStop();
    // Straight double quotes and "curly" quotes both bound a quotation; within one of those,
    // text is somebody else's and is left exactly as it was written.
    [GeneratedRegex("\"[^\"\\n]*\"|“[^”]*”")]
    private static partial Regex Quoted();
    [GeneratedRegex("\\bi\\b")]
    private static partial Regex MinorI();
    [GeneratedRegex("\\bi\\b")]
    private static partial Regex LoneI();
    [GeneratedRegex(" {2,}")]
    private static partial Regex DoubleSpace();
    [GeneratedRegex("\\s+([,.;:!?])")]
    private static partial Regex SpaceBeforePunctuation();
    // Start of the plan, after a sentence, and on a new line.
    [GeneratedRegex("(^|[.!?][\"')]?\\s+|\\n+[ \\t]*)([a-z])")]
    private static partial Regex SentenceStart();
    // Punctuation that already ends the plan, so no full stop is added after it.
    [GeneratedRegex("[.!?:,;\"'”’)\\]]$")]
    private static partial Regex Terminal();
}
