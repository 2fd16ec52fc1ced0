namespace EvtaRel.UI.Components;

/// <summary>
/// One cell for the Workbook-XML exporter. <see cref="Value"/> is the cell's content, <see cref="Style"/> picks a
/// named style, and a non-null <see cref="Formula"/> turns the cell into an Excel formula.
/// </summary>
public sealed record GridXlsxCell(object? Value, GridXlsxStyle Style = GridXlsxStyle.Plain, string? Formula = null);
