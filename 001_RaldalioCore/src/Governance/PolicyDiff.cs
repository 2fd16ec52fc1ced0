namespace Raldalio.Core.Governance;

// One stretch of a sentence; `Change` tells how it differs.
public sealed record PolicyWordRun(string Text, PolicyChange Change);

// One differenced block, as the screen shows it.
public sealed record PolicyDiffBlock(PolicyChange Change, PolicyBlockKind Kind, string Number,
    string? OldNumber, IReadOnlyList<PolicyWordRun> Runs);
