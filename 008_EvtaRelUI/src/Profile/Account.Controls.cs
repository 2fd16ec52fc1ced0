using System;
using System.Collections.Generic;

namespace EvtaRel.UI.Profile;

/// <summary>A single labelled figure for export.</summary>
public sealed record ExportFigure(string Label, string Value);

/// <summary>
/// A result facts panel for export: a titled label/value list.
/// </summary>
public sealed record ExportFacts(string? Title, IReadOnlyList<(string Label, string Value)> Rows);

/// <summary>
/// One column heading for export, marking whether the column holds numbers or dates.
/// </summary>
public sealed record ExportColumn(string Label, bool Number = false, bool Date = false);

/// <summary>
/// One export cell: its text and an optional secondary qualifier such as a unit.
/// </summary>
public sealed record ExportCell(string? Text, string? Sub = null)
{
    /// <summary>
    /// Lets a plain string stand wherever a cell is expected, so rows can be built from strings
    /// alone; the result has no Sub. A null string gives a cell whose Text is null, not a null
    /// cell.
    /// </summary>
    public static implicit operator ExportCell(string? text) => new(text);
}

/// <summary>
/// One export row. <see cref="Strong"/> marks an emphasized row such as a headline or a total.
/// </summary>
public sealed record ExportRow(IReadOnlyList<ExportCell> Cells)
{
    /// <summary>
    /// Init-only and outside the constructor, so a row is plain unless set in an initializer;
    /// records compare it in equality, so two rows with the same cells but different emphasis are
    /// not equal.
    /// </summary>
    public bool Strong { get; init; }
}

/// <summary>
/// What an export writes: the columns, every data row, and how to label them.
/// </summary>
public sealed record ExportTable(IReadOnlyList<ExportColumn> Columns, IReadOnlyList<ExportRow> Rows)
{
    /// <summary>The table's title.</summary>
    public string? Title { get; init; }

    /// <summary>The table's closing rows; empty by default.</summary>
    public IReadOnlyList<ExportRow> Foot { get; init; } = Array.Empty<ExportRow>();

    /// <summary>The subject's name for the closing line (singular, plural).</summary>
    public (string Singular, string Plural) Noun { get; init; } = ("row", "rows");

    /// <summary>The subject's count.</summary>
    public int Count { get; init; }

    /// <summary>The closing line for a result with nothing to export.</summary>
    public string EmptyLine { get; init; } = "Nothing to export.";
}
