namespace EvtaRel.UI.Components;

/// <summary>One line of a grid: a row, a folded summary, or a group with its members.</summary>
public sealed record GridLine<TRow>(GridLineKind Kind, TRow Row = default!, string? Fold = null, IReadOnlyList<TRow>? Members = null, int Count = 0, string? Label = null);
