namespace Raldalio.Client.Import;

using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.AcroForms.Fields;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Util;
using Raldalio.Core.Validation;

/// <summary>
/// Reads a Service Authorisation Request PDF into rows of cells, including the values of its
/// filled form fields.
/// </summary>
public static class ServiceAuthorisationPdfReader
{
    private const double RowTolerance = 4;

    private const double ColumnGap = 8;

    private const double OverstrikeTolerance = 0.5;

    /// <summary>
    /// A filled form field: its page (when known), its bounds and its value on a single line.
    /// </summary>
    private readonly record struct FilledField(int? Page, PdfRectangle Box, string Text);

    /// <summary>
    /// Collects every filled text, combo box and list box field of the document's form, walking
    /// into non-terminal fields.
    /// </summary>
    private static List<FilledField> FilledFields(PdfDocument document)
    {
        var filled = new List<FilledField>();

        void take(AcroFieldBase field)
        {
            // Non-terminal fields carry no value of their own; only their leaves are read.
            if (field is AcroNonTerminalField parent)
            {
                foreach (var child in parent.Children)
                {
                    take(child);
                }

                return;
            }

            string? text = field switch
            {
                AcroTextField textField => textField.Value,
                AcroComboBoxField box => string.Join(", ", box.SelectedOptions ?? []),
                AcroListBoxField list => string.Join(", ", list.SelectedOptions ?? []),
                _ => null
            };

            // Fields without bounds are skipped because they can't be placed on a page.
            if (string.IsNullOrWhiteSpace(text) || field.Bounds is not { } bounds)
            {
                return;
            }

            // Line breaks and tabs collapse to single spaces so a multi-line field value fits one
            // cell.
            filled.Add(new(field.PageNumber, bounds, PlainText.Dashes(string.Join(' ',
                    text.Split(['\r', '\n', '\t'], StringSplitOptions.RemoveEmptyEntries)).Trim())));
        }

        try
        {
            if (!document.TryGetForm(out var form))
            {
                return filled;
            }

            foreach (var field in form.Fields)
            {
                take(field);
            }
        }
        catch (Exception)
        {
            // A form too malformed to walk yields the fields read so far.
        }

        return filled;
    }

    /// <summary>
    /// Synthetic words for filled-form text on this page whose box holds no page word yet, placed
    /// just inside the left of the box on the lowest baseline found in its band (or a third of the
    /// way up the box when there is none).
    /// </summary>
    private static IEnumerable<Placed> FieldWords(
        Page page, List<FilledField> filled, List<Placed> pageWords)
    {
        if (filled.Count == 0)
        {
            yield break;
        }

        // Widgets are read lazily and at most once per page, only when some field lacks a page
        // number.
        List<PdfRectangle>? widgetBoxes = null;

        bool claimed(FilledField field)
        {
            if (field.Page.HasValue)
            {
                return field.Page.Value == page.Number;
            }

            // Without a page of its own, a field belongs to the page holding a widget at its position.
            widgetBoxes ??= Widgets(page);

            // Widget and field boxes must agree within 1 unit at their left and bottom edges.
            return widgetBoxes.Count == 0
                ? page.Number == 1 // no widgets to match: only the first page claims the field
                : widgetBoxes.Any(widget => Math.Abs(widget.Left - field.Box.Left) < 1
                                            && Math.Abs(widget.Bottom - field.Box.Bottom) < 1);
        }

        foreach (var field in filled)
        {
            if (!claimed(field))
            {
                continue;
            }

            var cues = field.Box;
            // A field whose box already holds page text is assumed to be printed into the page,
            // and adding it again would duplicate it.
            if (pageWords.Any(word => word.Left >= cues.Left - 1
                                      && word.Left <= cues.Right
                                      && word.Bottom >= cues.Bottom - 1
                                      && word.Bottom <= cues.Top))
            {
                continue;
            }

            // Seat the text on the lowest baseline of the words in the box's band.
            var lines = pageWords.Where(word => word.Bottom >= cues.Bottom - 2 && word.Bottom <= cues.Top)
                .Select(static word => word.Bottom).ToList();
            // With no word in the band, the text sits a third of the way up the box, e.g. bottom
            // 100 and height 18 gives baseline 106.
            double baseline = lines.Count > 0 ? lines.Min() : cues.Bottom + (cues.Height / 3);
            double left = cues.Left + 2;
            // The right edge assumes 5 units per character, so column splitting against
            // neighbouring words is only approximate.
            yield return new(left, left + (field.Text.Length * 5), baseline, field.Text);
        }
    }

    /// <summary>
    /// The boxes of the page's widget annotations; annotations that can't be read yield none.
    /// </summary>
    private static List<PdfRectangle> Widgets(Page page)
    {
        try
        {
            return page.ExperimentalAccess.GetAnnotations()
                .Where(static annotation => annotation.Type == AnnotationType.Widget)
                .Select(static annotation => annotation.Rectangle)
                .ToList();
        }
        catch (Exception)
        {
            return [];
        }
    }

    public static List<PdfRow> Read(Stream pdf)
    {
        using var document = PdfDocument.Open(pdf);
        var rows = new List<PdfRow>();
        var filled = FilledFields(document);

        foreach (var page in document.GetPages())
        {
            // Overstrikes are removed before word extraction so doubled letters don't split or
            // repeat words.
            var words = DefaultWordExtractor.Instance
                .GetWords(WithoutOverstrikes(page.Letters))
                .Where(static word => !string.IsNullOrWhiteSpace(word.Text))
                .Select(static word => new Placed(word.BoundingBox.Left, word.BoundingBox.Right,
                    word.BoundingBox.Bottom, Plain(word)))
                .ToList();

            // Runs after the page words are listed, since field words are placed only where the
            // page shows no word inside the field's box.
            words.AddRange(FieldWords(page, filled, words));

            // Rows are buckets of rounded bottom / 4, so bottoms 98 and 101 share bucket 25 while
            // 101 and 103 split into 25 and 26; nearby baselines can still land in different rows.
            foreach (var row in words.GroupBy(static word => Math.Round(word.Bottom / RowTolerance))
                .OrderByDescending(static group => group.Key))
            {
                var line = row.OrderBy(static word => word.Left).ToList();
                var cells = new List<PdfCell>();
                // A group is never empty, so the first word always exists to seed the first cell.
                var current = new StringBuilder(line[0].Text);
                double currentLeft = line[0].Left;
                double lastRight = line[0].Right;

                for (var index = 1; index < line.Count; index++)
                {
                    var word = line[index];

                    // A gap wider than 8 units between one word's right edge and the next word's
                    // left starts a new cell; narrower gaps join words with a space.
                    if (word.Left - lastRight > ColumnGap)
                    {
                        cells.Add(new(currentLeft, current.ToString().Trim()));
                        current = new(word.Text);
                        currentLeft = word.Left;
                    }
                    else
                    {
                        current.Append(' ').Append(word.Text);
                    }

                    lastRight = word.Right;
                }

                cells.Add(new(currentLeft, current.ToString().Trim()));

                // Each row keeps both the merged cells and every word as its own cell, so callers
                // can re-split columns themselves.
                rows.Add(new(page.Number, line[0].Bottom, cells,
                    line.Select(static word => new PdfCell(word.Left, word.Text)).ToList()));
            }
        }

        return rows;
    }

    private readonly record struct Placed(double Left, double Right, double Bottom, string Text);

    /// <summary>
    /// The word's text with its dashes normalised.
    /// </summary>
    private static string Plain(Word word)
    {
        return PlainText.Dashes(word.Text);
    }

    /// <summary>
    /// Drops every letter that repeats an already kept letter of the same value at (nearly) the
    /// same position, as overstruck bold text does.
    /// </summary>
    private static IReadOnlyList<Letter> WithoutOverstrikes(IReadOnlyList<Letter> letters)
    {
        var kept = new Dictionary<(string, long), List<Letter>>();
        var result = new List<Letter>(letters.Count);

        foreach (var letter in letters)
        {
            // Letters are bucketed by value and a 0.5-unit band of their bottom; checking the band
            // either side catches partners that straddle a band edge, e.g. bottoms 99.9 and 100.1
            // fall in bands 199 and 200.
            long band = (long)Math.Floor(letter.BoundingBox.Bottom / OverstrikeTolerance);

            bool overstruck = false;
            // Stops at the first match, so each letter is compared only against kept letters,
            // never against dropped duplicates.
            for (int band2 = -1; band2 <= 1 && !overstruck; band2++)
            {
                if (!kept.TryGetValue((letter.Value, band + band2), out var partners))
                {
                    continue;
                }

                foreach (var partner in partners)
                {
                    if (Math.Abs(partner.BoundingBox.Left - letter.BoundingBox.Left) <= OverstrikeTolerance
                        && Math.Abs(partner.BoundingBox.Bottom - letter.BoundingBox.Bottom) <= OverstrikeTolerance)
                    {
                        overstruck = true;
                        break;
                    }
                }
            }

            if (overstruck)
            {
                continue;
            }

            result.Add(letter);

            // Only kept letters enter the lookup, so three overprints of one letter still leave
            // exactly one.
            if (!kept.TryGetValue((letter.Value, band), out var slot))
            {
                kept[(letter.Value, band)] = slot = [];
            }

            slot.Add(letter);
        }

        return result;
    }
}
