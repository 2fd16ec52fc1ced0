using System.Text.RegularExpressions;
using Raldalio.Client.Profile;

namespace EvtaRel.UI.Components;

/// <summary>
/// Word-level view of a grammar rewrite: this answers "which <em>words</em>
/// changed", so the box being saved can underline the exact fix —
/// <c>searching</c>, not the whole sentence <c>we are searching</c>.
/// </summary>
public static partial class DsGrammarMarks
{
    /// <summary>One run of the diff: the exact source text and whether it was rewritten.</summary>
    public readonly record struct Segment(string Text, bool Changed);

    /// <summary>The runs turning <paramref name="before"/> into <paramref name="after"/>.</summary>
    /// <remarks>
    /// Bound so a pathological pair of edited paragraphs cannot stall the
    /// page: beyond the budget the text comes back unmarked.
    /// </remarks>
    public static IReadOnlyList<Segment> Of(string before, string after)
    {
        // Spaces stay tokens, so the runs rebuild the new text exactly;
        // only the words take part in the LCS below.
        string[] tokens = Spacing().Split(after ?? string.Empty)
            .Where(t => t.Length > 0).ToArray();
        // Old whitespace is dropped outright, so only words are compared; spacing changes alone
        // never mark anything.
        string[] oldWords = Spacing().Split(before ?? string.Empty)
            .Where(t => t.Length > 0 && !IsSpace(t)).ToArray();
        // Maps each word's position to its token, e.g. tokens "we"," ","are" give visible = [0,
        // 2].
        int[] visible = tokens.Select((t, i) => (t, i)).Where(p => !IsSpace(p.t))
            .Select(p => p.i).ToArray();    // word index → token index

        bool[] changed = new bool[tokens.Length];
        // Cost cap on the LCS table: 2,000 old words by 2,000 new words is exactly the limit; past
        // it no token is marked.
        if ((long)oldWords.Length * visible.Length <= 4_000_000)
        {
            string[] newWords = visible.Select(i => tokens[i]).ToArray();
            var lcs = new int[oldWords.Length + 1, newWords.Length + 1];
            // Filled from the back, so lcs[i, j] is the common subsequence length of the suffixes
            // starting at i and j.
            for (int i = oldWords.Length - 1; i >= 0; i--)
                for (int j = newWords.Length - 1; j >= 0; j--)
                    lcs[i, j] = oldWords[i] == newWords[j]
                        ? lcs[i + 1, j + 1] + 1
                        : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
            // Walk the table: a new word off the common subsequence is a change.
            int oi = 0, ni = 0;
            // Equal words are kept; an old word is skipped only when dropping it keeps a longer
            // common run; otherwise the new word counts as changed.
            while (ni < newWords.Length)
                if (oi < oldWords.Length && oldWords[oi] == newWords[ni])           { oi++; ni++; }
                else if (oi < oldWords.Length && lcs[oi + 1, ni] > lcs[oi, ni + 1]) { oi++; }
                else                                                                { changed[visible[ni++]] = true; }
        }

        // Tokens are never empty here, so reading the first character is enough.
        static bool IsSpace(string token) => char.IsWhiteSpace(token[0]);

        var spans = new List<Segment>();
        // Adjacent tokens with the same flag merge into one segment, so a space between two
        // changed words joins them and the runs join back into the new text.
        for (int i = 0; i < tokens.Length; i++)
        {
            if (spans.Count > 0 && spans[^1].Changed == changed[i])
                spans[^1] = spans[^1] with { Text = spans[^1].Text + tokens[i] };
            else
                spans.Add(new Segment(tokens[i], changed[i]));
        }
        return spans;
    }

    // Captured, so Split keeps the whitespace runs as tokens of their own.
    [GeneratedRegex("(\\s+)")]
    private static partial Regex Spacing();
}
