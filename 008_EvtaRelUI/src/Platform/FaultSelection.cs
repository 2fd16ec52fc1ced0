namespace EvtaRel.UI.Platform;

/// <summary>
/// One thing some tab can be narrowed to: a key, its label, an optional note,
/// and the sources it applies to.
/// </summary>
public sealed record FaultSelection(
    string Key,
    string Label,
    string? Note,
    IReadOnlyList<string> Sources);
