using System.Globalization;
using System.Text.RegularExpressions;

namespace Raldalio.Core.Governance;

/// <summary>
/// The words of a policy's blocks: emphasis (<c>**bold**</c>, <c>*italic*</c>) read off a block's text,
/// the bare words the checkers compare, each block's number, and the tidy list the editor keeps.
/// </summary>
public static partial class PolicyText
{
    /// <summary>A new block identity, unique within any version.</summary>
    public static string NewId() => Guid.NewGuid().ToString("N")[..12];

    /// <summary>The words of the text in lower case, punctuation and marks left out.</summary>
    public static List<string> Words(string? text) =>
        Word().Matches(text ?? "").Select(m => m.Value.ToLowerInvariant()).ToList();

    /// <summary>The text with its emphasis marks taken off.</summary>
    public static string Unmarked(string? text) => string.Concat(Spans(text).Select(s => s.Text));

    /// <summary>The text as runs, each bold, italic or plain; the marks themselves are not in them.</summary>
    public static IEnumerable<PolicySpan> Spans(string? text)
    {
        var s = text ?? "";
        var at = 0;
        foreach (Match m in Emphasis().Matches(s))
        {
            if (m.Index > at) yield return new PolicySpan(s[at..m.Index], false, false);
            yield return m.Groups["b"].Success
                ? new PolicySpan(m.Groups["b"].Value, true, false)
                : new PolicySpan(m.Groups["i"].Value, false, true);
            at = m.Index + m.Length;
        }
        if (at < s.Length) yield return new PolicySpan(s[at..], false, false);
    }

    /// <summary>
    /// Each block's number, one per block: headings 1, 2, 3; a clause under heading 2 is 2.1, 2.2; a
    /// clause before any heading 1, 2. Paragraphs and bullets carry none, and nothing is numbered when
    /// <paramref name="numbered"/> is off.
    /// </summary>
    public static List<string> Numbers(IReadOnlyList<PolicyBlock> blocks, bool numbered)
    {
        var numbers = new List<string>(blocks.Count);
        int heading = 0, clause = 0;
        foreach (var b in blocks)
        {
            if (!numbered) { numbers.Add(""); continue; }
            switch (b.Kind)
            {
                case PolicyBlockKind.Heading:
                    heading++;
                    clause = 0;
                    numbers.Add(heading.ToString(CultureInfo.InvariantCulture));
                    break;
                case PolicyBlockKind.Clause:
                    clause++;
                    numbers.Add(heading > 0
                        ? heading.ToString(CultureInfo.InvariantCulture) + "." + clause.ToString(CultureInfo.InvariantCulture)
                        : clause.ToString(CultureInfo.InvariantCulture));
                    break;
                default:
                    numbers.Add("");
                    break;
            }
        }
        return numbers;
    }

    /// <summary>
    /// The blocks as they are kept: text trimmed, empty blocks dropped, a kind not known read as a
    /// paragraph, and a block without an identity of its own (none, or one already used) given a new one.
    /// </summary>
    public static List<PolicyBlock> Tidy(IEnumerable<PolicyBlock>? blocks)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var kept = new List<PolicyBlock>();
        foreach (var b in blocks ?? [])
        {
            var text = (b?.Text ?? "").Trim();
            if (b is null || text.Length == 0) continue;
            var id = string.IsNullOrWhiteSpace(b.Id) || !seen.Add(b.Id) ? NewId() : b.Id;
            seen.Add(id);
            kept.Add(new PolicyBlock(id, Enum.IsDefined(b.Kind) ? b.Kind : PolicyBlockKind.Paragraph, text));
        }
        return kept;
    }

    [GeneratedRegex(@"[\p{L}\p{N}]+(?:['’][\p{L}\p{N}]+)*")]
    private static partial Regex Word();

    [GeneratedRegex(@"\*\*(?=[^\s*])(?<b>.+?)(?<=[^\s*])\*\*|(?<![*\w])\*(?=[^\s*])(?<i>.+?)(?<=[^\s*])\*(?![*\w])")]
    private static partial Regex Emphasis();
}
