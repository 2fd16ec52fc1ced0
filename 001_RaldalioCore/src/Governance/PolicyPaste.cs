using System.Text.RegularExpressions;

namespace Raldalio.Core.Governance;

/// <summary>
/// What a pasted text block is turned into. <paramref name="Numbered"/> says whether the pasted text
/// brought its own numbering: most of its headings were numbered, or, where it had no headings at all,
/// it carried a numbered clause.
/// </summary>
public sealed record PolicyPasted(List<PolicyBlock> Blocks, bool Numbered);

/// <summary>
/// Reads pasted word-processor text into the <b>blocks</b> it belonged to -- <b>headings</b>, <b>clauses</b>
/// and <b>bullets</b> -- instead of glueing the whole thing into paragraphs.
/// </summary>
/// <remarks>
/// Each non-empty physical line of the paste is read on its own: markers, bullets and numbering decide
/// its kind first, and only a line none of them claims is judged by its shape.
/// </remarks>
public static partial class PolicyPaste
{
    /// <summary>A line is as long as a document heading gets.</summary>
    public const int HeadingMax = 80;

    /// <summary>
    /// A heading-shaped line holds at most this many words; a thirteenth word makes it prose.
    /// </summary>
    private const int HeadingWords = 12;

    /// <summary>
    /// Reads a pasted text block into blocks. <paramref name="title"/> is the sheet's own title: when the
    /// first line of the paste restates it, that line is dropped.
    /// </summary>
    /// <remarks>
    /// <paramref name="body"/> is the kind a prose line takes before the first heading; after a heading,
    /// prose lines become <see cref="PolicyBlockKind.Clause"/>. Bullets stay bullets either way.
    /// </remarks>
    public static PolicyPasted Read(
        string? text, string? title = null, PolicyBlockKind body = PolicyBlockKind.Paragraph)
    {
        // Matching the title compares words, not characters, so case and markup do not keep it in.
        var physical = (text ?? "")
            .Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')
            .Select(l => (Raw: l, Line: Spaces().Replace(l, " ").Trim()))
            .Where(l => l.Line.Length > 0 && !Rule().IsMatch(l.Line))
            .ToList();
        // Only the first line is tested against the title, so a restatement further down stays in
        // the document.
        if (physical.Count > 0 && title is { Length: > 0 } && SameWords(physical[0].Line, title))
            physical.RemoveAt(0);
        // Soft marks a heading judged by shape alone; Numbered records that the line carried its
        // own numbering.
        var rows = new List<(PolicyBlockKind? Kind, string Text, bool Numbered, bool Soft)>();
        for (var i = 0; i < physical.Count; i++)
        {
            // Raw keeps the line's original tabs and leading spaces, which the bullet test needs
            // for "o" followed by a tab; Line has its whitespace collapsed.
            var (raw, line) = physical[i];
            // A heading is heading-shaped: up to twelve words, no closing punctuation, not a whole sentence.
            var next = i + 1 < physical.Count && IsBullet(physical[i + 1].Raw, physical[i + 1].Line);
            // The order of these tests is the precedence: a marked heading beats a bullet, a
            // bullet beats numbering, and shape is tried last.
            if (MarkedHeading().Match(line) is { Success: true } marked)
                rows.Add(Headed(marked.Groups["t"].Value));
            else if (IsBullet(raw, line))
                rows.Add((PolicyBlockKind.Bullet, PolicyCheck.Unnumbered(line), false, false));
            // Decimal numbering is a clause level, never a heading.
            else if (SubNumber().IsMatch(line))
                rows.Add((PolicyBlockKind.Clause, PolicyCheck.Unnumbered(line), true, false));
            else if (HeadNumber().IsMatch(line))
            {
                // A number opening prose stays a clause; only a heading-shaped remainder becomes a heading.
                var content = PolicyCheck.Unnumbered(line);
                // The paste's last line is never a heading, since nothing follows for it to head.
                rows.Add(LooksLikeHeading(content, next, i == physical.Count - 1)
                    ? (PolicyBlockKind.Heading, Heading(content), true, false)
                    : (PolicyBlockKind.Clause, content, true, false));
            }
            else if (BareNumber().IsMatch(line) && LooksLikeHeading(PolicyCheck.Unnumbered(line), next, i == physical.Count - 1))
                rows.Add((PolicyBlockKind.Heading, Heading(PolicyCheck.Unnumbered(line)), true, false));
            // A whole-paragraph bold run, under a size limit and not the last line, is a heading.
            else if (WholeBold().Match(line) is { Success: true } bold && bold.Groups["t"].Value.Length <= HeadingMax && i < physical.Count - 1)
                rows.Add(Headed(bold.Groups["t"].Value));
            else if (LooksLikeHeading(line, next, i == physical.Count - 1))
                // Judged by shape alone: a soft heading, kept only if such lines are not the majority.
                rows.Add((PolicyBlockKind.Heading, Heading(line), false, true));
            else
                rows.Add((null, line, false, false));
        }
        // Soft headings survive only while they are at most half the rows: 3 soft of 6 keeps them,
        // 4 of 6 drops them to prose.
        var tendency = rows.Count(r => r.Soft) * 2 <= rows.Count;
        var blocks = new List<PolicyBlock>();
        var headed = false;
        var kept = 0;
        // Left counts the numbered headings among the kept ones, deciding at the end whether the
        // paste brought its own numbering.
        var left = 0;
        var clause = false;
        foreach (var (kind, line, numbered, soft) in rows)
        {
            // Rows with no kind stay null here and take their kind below from whether a heading
            // has come yet.
            var speak = kind;
            // When most of a paste is shape-guessed headings it is prose: those lines lose their heading kind.
            if (soft && !tendency)
                speak = null;
            // Demoted soft headings count neither as headings nor as numbered ones.
            if (speak == PolicyBlockKind.Heading)
            {
                headed = true;
                kept++;
                if (numbered) left++;
            }
            else if (speak == PolicyBlockKind.Clause && numbered)
                clause = true;
            // A heading or clause whose text stripped to nothing adds no block, though a heading
            // still counts towards the numbering vote above.
            if (!string.IsNullOrEmpty(line))
                blocks.Add(new PolicyBlock(PolicyText.NewId(),
                    speak ?? (headed ? PolicyBlockKind.Clause : body), line));
        }
        // With headings, most of them numbered decides it; without any, a numbered clause does.
        return new PolicyPasted(PolicyText.Tidy(blocks),
            kept > 0
                ? left * 2 > kept
                : clause);
    }

    /// <summary>
    /// A tab after a lone "o" is how a word processor's hollow-circle bullet arrives, which the
    /// bullet pattern does not catch.
    /// </summary>
    private static bool IsBullet(string raw, string line)
        => Bullet().IsMatch(line) || raw.TrimStart().StartsWith("o\t", StringComparison.Ordinal);

    /// <summary>
    /// A line is heading-shaped when it opens with a capital or a digit, stays within the length and word
    /// limits, has no closing punctuation and is not the paste's last line.
    /// </summary>
    private static bool LooksLikeHeading(string line, bool nextIsBullet, bool last)
    {
        // Length is measured before markers are removed, so markup counts towards the 80-character
        // limit.
        if (last || line.Length == 0 || line.Length > HeadingMax) return false;
        var text = PolicyText.Unmarked(line);
        // Digits are allowed first so a heading left with a leading year or figure still
        // qualifies.
        if (text.Length == 0 || (!char.IsUpper(text[0]) && !char.IsDigit(text[0]))) return false;
        var words = PolicyText.Words(text).Count;
        if (words > HeadingWords || words == 0) return false; // zero: punctuation alone is not a heading
        return text[^1] switch
        {
            ':' => !nextIsBullet && text.Length <= 40, // "Values:" is a lead-in; a colon before bullets is not
            '.' or ';' or '!' or '?' or ',' => false,  // a sentence is not a heading
            _ => true,
        };
    }

    /// <summary>A marked or bold line is a heading; its numbering, if any, comes off.</summary>
    private static (PolicyBlockKind? Kind, string Text, bool Numbered, bool Soft) Headed(string marked)
    {
        // Markers come off before the numbering tests, so a bold "3. Scope" is read as numbered.
        var unmarked = PolicyText.Unmarked(marked.Trim());
        var numbered = SubNumber().IsMatch(unmarked) || HeadNumber().IsMatch(unmarked) || BareNumber().IsMatch(unmarked);
        var stripped = numbered ? PolicyCheck.Unnumbered(unmarked) : unmarked;
        // A marked line that was nothing but a number keeps that number as its heading text and
        // counts as unnumbered.
        return (PolicyBlockKind.Heading, Heading(stripped.Length > 0 ? stripped : unmarked), numbered && stripped.Length > 0, false);
    }

    /// <summary>
    /// The heading text with markers and a trailing colon removed: "Minimal Use Of IT Resources:" is the
    /// heading "Minimal Use Of IT Resources".
    /// </summary>
    private static string Heading(string text)
        => PolicyText.Unmarked(text.Trim()).TrimEnd(':').Trim();

    /// <summary>A line the sheet's own title restated: the same words, whatever case or markup it carries.</summary>
    private static bool SameWords(string a, string b)
    {
        // A title written as a marked heading is compared without its hashes.
        var marked = MarkedHeading().Match(a);
        var one = PolicyText.Words(PolicyText.Unmarked(marked is { Success: true } ? marked.Groups["t"].Value : a));
        // An empty word list never matches, so a line of punctuation alone is not taken for the
        // title.
        return one.Count > 0 && one.SequenceEqual(PolicyText.Words(b));
    }

    [GeneratedRegex(@"\s+")] private static partial Regex Spaces();
    /// <summary>
    /// Horizontal rules are dropped as whole lines before any kind is judged.
    /// </summary>
    [GeneratedRegex(@"^(?:-{3,}|\*{3,}|_{3,}|={3,})$")] private static partial Regex Rule();
    [GeneratedRegex(@"^#{1,6}\s+(?<t>.+?)\s*#*$")] private static partial Regex MarkedHeading();
    [GeneratedRegex(@"^\*\*(?<t>[^*]+)\*\*:?$")] private static partial Regex WholeBold();
    /// <summary>
    /// Single letters and short roman numerals with "." or ")" read as list items, so "a) text" is
    /// a bullet rather than prose.
    /// </summary>
    [GeneratedRegex(@"^(?:[•●▪◦○·‣∙\-–—*]\s+|\(?(?:[a-z]|[ivx]{1,4})[.)]\s+)")] private static partial Regex Bullet();
    // Two and three levels of decimal: 3.1 / 3.1.2. The clause levels only.
    [GeneratedRegex(@"^\(?\d{1,3}(?:\.\d{1,3})+[.)]?\s+\S")] private static partial Regex SubNumber();
    // One level of decimal: heading-shaped only when the remainder is.
    [GeneratedRegex(@"^\(?\d{1,3}[.)]\s+\S")] private static partial Regex HeadNumber();
    /// <summary>
    /// A bare number needs a capital after it, so "10 staff members" opening a sentence is not a
    /// heading.
    /// </summary>
    [GeneratedRegex(@"^\d{1,3}\s+\p{Lu}")] private static partial Regex BareNumber();
}
