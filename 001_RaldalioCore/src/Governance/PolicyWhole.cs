namespace Raldalio.Core.Governance;

/// <summary>
/// A whole policy drafted by the assistant: the areas a brief may ask it to cover, the limits a
/// brief keeps to before it is sent, and the words that describe a draft.
/// </summary>
public static class PolicyWhole
{
    /// <summary>The areas a brief may ask the draft to cover, in the order they are offered.</summary>
    public static IReadOnlyList<string> Covers { get; } =
    [
        "Purpose and scope", "Definitions", "Roles and responsibilities", "Procedure",
        "Risks and safety", "Recording and reporting", "Training and review", "Related policies",
    ];

    /// <summary>The most characters the laws and standards line may hold.</summary>
    public const int MaxLaws = 500;

    /// <summary>The most characters the notes or old version may hold.</summary>
    public const int MaxNotes = 60000;

    /// <summary>Why a brief cannot be sent, or null when it can: it needs a purpose, and each of
    /// its texts keeps to the length its box takes.</summary>
    public static string? BriefProblem(PolicyBrief brief)
    {
        if (brief.Purpose.Trim().Length == 0) return "Say what the policy is for.";
        if (RaldalioAskRules.TooLong(brief.Purpose)) return $"What it is for is longer than {RaldalioAskRules.Max:N0} characters. Shorten it.";
        if (RaldalioAskRules.TooLong(brief.Changes)) return $"What to change is longer than {RaldalioAskRules.Max:N0} characters. Shorten it.";
        if (brief.Laws.Trim().Length > MaxLaws) return $"The laws and standards are longer than {MaxLaws:N0} characters. Shorten them.";
        if (brief.Notes.Trim().Length > MaxNotes) return $"The notes are longer than {MaxNotes:N0} characters. Shorten them.";
        return null;
    }

    /// <summary>What a policy's blocks come to, such as "3 headings, 12 clauses and 2 bullets";
    /// a kind with none is left out.</summary>
    public static string Counts(IReadOnlyList<PolicyBlock> blocks)
    {
        var parts = new (PolicyBlockKind Kind, string One)[]
            {
                (PolicyBlockKind.Heading, "heading"), (PolicyBlockKind.Clause, "clause"),
                (PolicyBlockKind.Paragraph, "paragraph"), (PolicyBlockKind.Bullet, "bullet"),
            }
            .Select(k => (n: blocks.Count(b => b.Kind == k.Kind), k.One))
            .Where(k => k.n > 0)
            .Select(k => $"{k.n} {k.One}{(k.n == 1 ? "" : "s")}")
            .ToList();
        return parts.Count switch
        {
            0 => "Nothing written",
            1 => parts[0],
            _ => string.Join(", ", parts[..^1]) + " and " + parts[^1],
        };
    }

    /// <summary>How a draft length reads.</summary>
    public static string LengthWord(PolicyDraftLength length) => length switch
    {
        PolicyDraftLength.Short => "Short, about a page",
        PolicyDraftLength.Detailed => "Detailed, with every step",
        _ => "Standard length",
    };
}
