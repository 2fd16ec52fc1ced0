namespace Raldalio.Client.Import;

/// <summary>
/// A single word/phrase positioned on a PDF page using its start X coordinate.
/// </summary>
public readonly record struct PdfCell(double X, string Text);

/// <summary>
/// A visual row on a PDF page at a given Y position, holding its cells and words.
/// </summary>
public readonly record struct PdfRow(
    int Page,
    double Y,
    IReadOnlyList<PdfCell> Cells,
    IReadOnlyList<PdfCell> Words)
{
    /// <summary>Returns the cell text nearest to the given X, within <paramref name="tolerance"/> pts.</summary>
    public string? CellNear(double x, double tolerance = 12.0)
    {
        // The first cell in list order whose X lies within tolerance wins, bounds inclusive; for x
        // = 100 and the default 12, any X from 88 to 112 matches.
        foreach (var cell in Cells)
            if (Math.Abs(cell.X - x) <= tolerance)
                return cell.Text;
        // Null means no cell fell within tolerance, including when Cells is empty.
        return null;
    }

    /// <summary>True if the first cell text starts with <paramref name="label"/> (case-insensitive).</summary>
    public bool StartsWith(string label)
        => Cells.Count > 0 && Cells[0].Text.StartsWith(label, StringComparison.OrdinalIgnoreCase);
}
