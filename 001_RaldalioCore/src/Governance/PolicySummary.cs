namespace Raldalio.Core.Governance;

/// <summary>
/// The Purpose of a Policy: what it is for, the paragraph the staff member decides whether to
/// open the document on.
/// </summary>
public static class PolicySummary
{
    /// <summary>The longest a whole summary may be.</summary>
    public const int Max = 1200;

    /// <summary>The most lines a summary keeps.</summary>
    public const int MaxLines = 6;

    /// <summary>The longest one line may be left; a longer one is cut and ends with an ellipsis.</summary>
    public const int MaxLine = 300;

    /// <summary>
    /// The non-empty trimmed lines of a Purpose with any list marker taken off, at most
    /// <see cref="MaxLines"/>, each left whole or cut to <see cref="MaxLine"/> ending with an ellipsis.
    /// </summary>
    public static IReadOnlyList<string> Lines(string? text)
        => (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')
            .Select(l => l.Trim().TrimStart('-', '*', '•', '·').Trim())
            .Where(l => l.Length > 0)
            .Select(l => l.Length <= MaxLine ? l : l[..(MaxLine - 1)] + "…")
            .Take(MaxLines).ToList();

    /// <summary>
    /// What a version entry owes its readers: the change the Recorder wrote, and nothing for a first
    /// version or where the entry only records an import, a file replacement or an approval.
    /// </summary>
    public static string? ChangeForReaders(int number, string? whatChanged)
    {
        // Version numbers at or below 1 are first versions and never carry a reader-facing change.
        var text = (whatChanged ?? "").Trim();
        if (number <= 1 || text.Length == 0) return null;
        return text.StartsWith("Imported from", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("The file was replaced", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("First version", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Approved by", StringComparison.OrdinalIgnoreCase) ? null : text;
    }

    /// <summary>The limits applied to a summary to write: every line of it, and the length cap.</summary>
    public static string? Tidy(string? text)
    {
        // Line limits apply before the overall cap, so the cap can still cut the last line
        // mid-word without an ellipsis.
        var kept = string.Join('\n', Lines(text));
        return kept.Length == 0 ? null : kept.Length <= Max ? kept : kept[..Max];
    }
}
