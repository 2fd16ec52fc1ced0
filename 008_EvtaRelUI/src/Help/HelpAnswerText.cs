using System.Text.RegularExpressions;

namespace EvtaRel.UI.Help;

/// <summary>
/// The form of a saved reply, worked out as it is shown, so the long reply from
/// the helper reads as a set of short steps instead of a wall of running text.
/// What is put beneath the line is the same words the helper gave: a run of lines
/// marked with a number becomes a numbered list, a run of lines with a dash before
/// them a bulleted list, and every other line a paragraph of its own.
/// </summary>
public static partial class HelpAnswerText
{
    /// <summary>Splits a reply into the blocks it is shown as.</summary>
    public static IReadOnlyList<Block> Blocks(string text)
    {
        // An empty or blank reply gives no blocks at all, never a single empty paragraph.
        var blocks = new List<Block>();
        if (string.IsNullOrWhiteSpace(text))
        {
            return blocks;
        }

        var kind = '\0';
        var lines = new List<string>();

        // Closes the run being gathered; an empty run adds nothing, so two blank lines in a row
        // make no empty block.
        void Flush()
        {
            if (lines.Count > 0)
            {
                blocks.Add(new Block(kind, lines.ToList()));
            }
            lines.Clear();
            kind = '\0';
        }

        // Line endings are made one kind first, so a reply with carriage returns splits into the
        // same lines as one without.
        foreach (var raw in text.ReplaceLineEndings("\n").Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0)
            {
                Flush();
                continue;
            }

            char lineKind;
            string content;
            var step = Step().Match(line);
            if (step.Success)
            {
                lineKind = Block.Numbered;
                // The number and the space after it are dropped, so "12) Save" keeps only "Save";
                // a three-digit number does not match and the line stays a paragraph.
                content = line.Substring(step.Length);
            }
            else if (line.StartsWith("- ", StringComparison.Ordinal))
            {
                lineKind = Block.Bulleted;
                content = line.Substring(2);
            }
            else
            {
                lineKind = Block.Paragraph;
                content = line;
            }

            // Each paragraph line is a block of its own, while lines of one list kind in a row
            // share a block; a change of kind starts a new one.
            if (lineKind != kind || lineKind == Block.Paragraph)
            {
                Flush();
            }
            kind = lineKind;
            lines.Add(content.Trim());
        }

        // The last run has no blank line after it, so it is closed here.
        Flush();
        return blocks;
    }

    /// <summary>The number that marks a numbered line, at the start of it.</summary>
    [GeneratedRegex(@"^\d{1,2}[.)]\s+")]
    private static partial Regex Step();

    /// <summary>The blocks a reply is made of, in the order they are read in.</summary>
    public sealed record Block(char Kind, IReadOnlyList<string> Lines)
    {
        public const char Paragraph = 'p';
        public const char Numbered = 'o';
        public const char Bulleted = 'u';
    }
}
