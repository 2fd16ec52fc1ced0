using Raldalio.Client.Import;

namespace EvtaRel.UI.Services;

/// <summary>
/// Turns OCR words measured in image pixels into rows of cells in page points, with rows ordered
/// top to bottom and cells left to right.
/// </summary>
public static class OcrPageRows
{
    public const double PageWidthPoints = 612;

    public static List<PdfRow> Build(IEnumerable<PageWord> words, double pixelWidth, double pixelHeight, int page)
    {
        // Pixels to points on a 612-point-wide page: a 2550-pixel scan gives 0.24 points per
        // pixel. A zero pixelWidth gives an infinite scale.
        var points = PageWidthPoints / pixelWidth;
        var ordered = words.Select(w => (Text: w.Text, Left: w.X * points, Right: (w.X + w.Width) * points,
                Top: (w.Y + w.Height / 2) * points, Height: w.Height * points))
            .OrderBy(w => w.Top).ToList();

        var lines = new List<List<(string Text, double Left, double Right, double Top, double Height)>>();
        foreach (var word in ordered)
        {
            var last = lines.LastOrDefault();
            // A word joins the line above when its centre lies within 45% of its height of that
            // line's average centre, and never closer than 3 points; otherwise it starts a new
            // line.
            if (last != null && Math.Abs(last.Average(w => w.Top) - word.Top) <= Math.Max(3, word.Height * 0.45))
                last.Add(word);
            else
                lines.Add([word]);
        }

        // y is measured up from the bottom of the page, as the text layout expects
        var pageHeight = pixelHeight * points;
        var rows = new List<PdfRow>();
        foreach (var line in lines)
        {
            var sorted = line.OrderBy(w => w.Left).ToList();
            // A horizontal gap wider than 1.2 line heights, or 8 points at least, starts a new
            // cell: 10-point text splits cells at gaps over 12 points.
            var gap = Math.Max(8, line.Average(w => w.Height) * 1.2);
            var cells = new List<PdfCell>();
            var cell = new System.Text.StringBuilder();
            var cellAt = sorted[0].Left;
            var previousRight = sorted[0].Left;
            var previous = sorted[0];
            foreach (var word in sorted)
            {
                if (cell.Length > 0 && word.Left - previousRight > gap)
                {
                    cells.Add(new PdfCell(cellAt, cell.ToString()));
                    cell.Clear();
                    cellAt = word.Left;
                }
                // a number split across two readings ("73" + "97") is one number, not two
                if (cell.Length > 0 && !OneNumber(previous, word)) cell.Append(' ');
                cell.Append(word.Text);
                previousRight = word.Right;
                previous = word;
            }
            cells.Add(new PdfCell(cellAt, cell.ToString()));

            // The last list keeps every word with its own left edge, so that the cell grouping can
            // be redone.
            rows.Add(new PdfRow(page, pageHeight - line.Average(w => w.Top), cells,
                sorted.Select(w => new PdfCell(w.Left, w.Text)).ToList()));
        }
        return rows;
    }

    // A reading of digits followed closely by another reading that starts with a digit is one
    // number that the OCR split: the gap between them is less than a third of the text height.
    private static bool OneNumber(
        (string Text, double Left, double Right, double Top, double Height) before,
        (string Text, double Left, double Right, double Top, double Height) word)
        => before.Text.Length > 0 && before.Text.All(char.IsDigit)
           && word.Text.Length > 0 && char.IsDigit(word.Text[0])
           && word.Left - before.Right < Math.Min(before.Height, word.Height) / 3;
}
