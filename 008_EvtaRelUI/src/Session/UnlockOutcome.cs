namespace EvtaRel.UI.Session;

/// <summary>
/// What an unlock answer means for the cover.
/// </summary>
public sealed record UnlockOutcome(
    UnlockAnswer Answer,
    string? Problem,
    string? ProblemSay,
    bool ClearPassword,
    bool SpendsATry
);
