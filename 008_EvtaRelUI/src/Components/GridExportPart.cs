namespace EvtaRel.UI.Components;

/// <summary>One spreadsheet column a grid column exports as.</summary>
public sealed record GridExportPart<TRow>(
    string Label,
    Func<TRow, object> Value,
    bool TwoPlaces = false,
    bool Sum = true,
    Func<TRow, decimal>? Total = null);
