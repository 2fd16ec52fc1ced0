namespace EvtaRel.UI.Components;

/// <summary>Options of a grid's worksheet export.</summary>
public sealed record GridExportOptions(
    string? FileName = null,
    string? SheetName = null,
    IReadOnlyList<GridTileExport>? Tiles = null);
