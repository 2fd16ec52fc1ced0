using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Services;
using Raldalio.Client.Governance;
using Raldalio.Client.Import;
using Raldalio.Client.Profile;
using Microsoft.Extensions.Logging;
using Windows.Data.Pdf;
using Windows.Globalization;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;

namespace EvtaRel.Hybrid;

/// <summary>
/// The Windows build's document reader: the text layer reads born-digital PDFs, the
/// Windows OCR engine reads scanned ones and images — both on-device.
/// </summary>
public sealed class WindowsDocumentTextReader(ILogger<WindowsDocumentTextReader> logger) : IDocumentTextReader
{
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff", ".webp"];

    // The engine caps an image's longer side; a scan is scaled between MinLongSide and that cap.
    private const int MaxPdfPages = 3;
    private const uint MinLongSide = 1800;
    private const uint MaxProfileReadPages = 200;
    internal const int GoodEnough = 12;

    /// <inheritdoc />
    public async Task<string?> ReadAsync(string fileName, byte[] bytes)
    {
        // Lowercased so ".PDF" and ".JPG" match the lists.
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        try
        {
            if (extension == ".pdf")
            {
                var read = PdfDocumentText.Read(bytes);
                // The text layer wins whenever it holds text. OCR runs only for PDFs without one.
                return PdfDocumentText.HasText(read) ? read : await OcrPdfAsync(bytes);
            }

            // Extensions outside the PDF and image lists return null without reading.
            return ImageExtensions.Contains(extension) ? await OcrImageAsync(bytes) : null;
        }
        catch (Exception ex)
        {
            // Any failure, including a corrupt file, is logged and reported as null rather than
            // thrown.
            logger.LogWarning(ex, "Could not read text from {FileName}", fileName);
            return null;
        }
    }

    /// <inheritdoc />
    public async Task<List<PdfRow>?> ReadPageRowsAsync(string fileName, byte[] bytes)
    {
        // No text layer or OCR text: recognise the page and keep its layout.
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        try
        {
            var engine = Engine();
            if (engine is null) return null;

            var rows = new List<PdfRow>();
            if (ImageExtensions.Contains(extension))
            {
                using var image = new MemoryStream(bytes).AsRandomAccessStream();
                // An image is recognised as page 1.
                rows.AddRange(await RecogniseRowsAsync(engine, image, 1));
            }
            else
            {
                using var stream = new MemoryStream(bytes).AsRandomAccessStream();
                var document = await PdfDocument.LoadFromStreamAsync(stream);
                // Only the first MaxPdfPages pages are recognised.
                for (uint i = 0; i < Math.Min(document.PageCount, (uint)MaxPdfPages); i++)
                {
                    using var page = document.GetPage(i);
                    using var rendered = new InMemoryRandomAccessStream();
                    await page.RenderToStreamAsync(rendered, new PdfPageRenderOptions { DestinationWidth = 2400 });
                    // The render leaves the stream at its end. The decoder reads from the current
                    // position, so it must be rewound.
                    rendered.Seek(0);
                    rows.AddRange(await RecogniseRowsAsync(engine, rendered, (int)i + 1));
                }
            }

            // An empty result is reported as null, the same as a failure.
            return rows.Count == 0 ? null : rows;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not OCR {FileName} into rows", fileName);
            return null;
        }
    }

    /// <inheritdoc />
    public async Task<PolicyFileRead?> ReadPagesAsync(string fileName, byte[] bytes)
    {
        // A PDF with no text layer sent up by its empty text is no use when OCR can read the
        // page itself; a PDF WITH a text layer keeps the one read.
        var text = PolicyFileText.Read(fileName, bytes);
        // A read that found text, or any non-PDF file, is returned without OCR.
        if (text.Read || !Path.GetExtension(fileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
        {
            return text;
        }

        // Page by page, every page of the document.
        try
        {
            var engine = Engine();
            if (engine is null) return text;
            using var stream = new MemoryStream(bytes).AsRandomAccessStream();
            var document = await PdfDocument.LoadFromStreamAsync(stream);
            // Over MaxProfileReadPages pages, OCR is skipped and the text-layer read is returned
            // as is.
            if (document.PageCount > MaxProfileReadPages) return text;
            var pages = new List<string>();
            for (uint i = 0; i < document.PageCount; i++)
            {
                using var page = document.GetPage(i);
                using var rendered = new InMemoryRandomAccessStream();
                await page.RenderToStreamAsync(rendered, new PdfPageRenderOptions { DestinationWidth = 2400 });
                rendered.Seek(0);
                var rows = await RecogniseRowsAsync(engine, rendered, (int)i + 1);
                // A page becomes its rows joined by newlines, each row its cells joined by spaces.
                // An empty page still adds an entry, so indexes match page numbers.
                pages.Add(string.Join("\n", rows.Select(r => string.Join(" ", r.Cells.Select(c => c.Text)))));
            }
            // When OCR finds nothing readable either, the original read is returned rather than
            // empty pages.
            return PolicyFileText.HasText(pages) ? new PolicyFileRead(pages, Problem: null, Scanned: true) : text;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not OCR the pages of {FileName}", fileName);
            // On failure the text-layer read is still returned, so the caller always gets a
            // result.
            return text;
        }
    }

    /// <summary>
    /// User profile languages are tried first, then English. Null means neither engine is
    /// available, and callers treat it as unreadable.
    /// </summary>
    private static OcrEngine? Engine() =>
        OcrEngine.TryCreateFromUserProfileLanguages() ?? OcrEngine.TryCreateFromLanguage(new Language("en"));

    private static async Task<string?> OcrImageAsync(byte[] bytes)
    {
        var engine = Engine();
        if (engine is null) return null;
        using var stream = new MemoryStream(bytes).AsRandomAccessStream();
        return await RecogniseAsync(engine, stream, mayBeTurned: true);
    }

    private static async Task<string?> OcrPdfAsync(byte[] bytes)
    {
        var engine = Engine();
        if (engine is null) return null;
        using var stream = new MemoryStream(bytes).AsRandomAccessStream();
        var document = await PdfDocument.LoadFromStreamAsync(stream);
        var pages = new List<string>();
        for (uint i = 0; i < Math.Min(document.PageCount, (uint)MaxPdfPages); i++)
        {
            using var page = document.GetPage(i);
            using var rendered = new InMemoryRandomAccessStream();
            await page.RenderToStreamAsync(rendered, new PdfPageRenderOptions { DestinationWidth = 2000 });
            rendered.Seek(0);
            var text = await RecogniseAsync(engine, rendered);
            // Blank pages are dropped, so the joined text has no empty stretches. Null comes back
            // when every page was blank.
            if (text is not null && text.Length > 0) pages.Add(text);
        }

        return pages.Count == 0 ? null : string.Join("\n", pages);
    }

    private static async Task<string?> RecogniseAsync(OcrEngine engine, IRandomAccessStream stream, bool mayBeTurned = false)
    {
        // Phone photos carry an orientation flag rather than sideways pixels; honouring it
        // reads the document upright without a second pass.
        var decoder = await BitmapDecoder.CreateAsync(stream);
        var text = await RecogniseTurnedAsync(engine, decoder, BitmapRotation.None);
        // OCR reads an upside-down page as confident nonsense, so a sideways scan reads in
        // full: turn it four ways and keep the reading that reads like words.
        if (!mayBeTurned || ReadableScore(text) >= GoodEnough) return text;
        var best = text;
        var bestScore = ReadableScore(text);
        // The turns are tried in this order. A candidate replaces the best only on a strictly
        // higher score, so ties keep the earlier reading, and the loop stops at the first one
        // reaching GoodEnough.
        foreach (var turn in new[] { BitmapRotation.Clockwise90Degrees, BitmapRotation.Clockwise270Degrees, BitmapRotation.Clockwise180Degrees })
        {
            var candidate = await RecogniseTurnedAsync(engine, decoder, turn);
            var score = ReadableScore(candidate);
            if (score <= bestScore) continue;
            best = candidate;
            bestScore = score;
            if (score >= GoodEnough) break;
        }

        return best;
    }

    /// <summary>
    /// Words that read as words: number-shaped tokens (a date, a figure, a license number)
    /// and name-shaped tokens. An upside-down page reads as none.
    /// </summary>
    public static int ReadableScore(string? text)
    {
        // Null, empty or blank text scores 0, the lowest any reading can get.
        if (string.IsNullOrWhiteSpace(text)) return 0;
        var score = 0;
        foreach (var raw in text.Split([' ', '\n', '\r', '\t'], StringSplitOptions.RemoveEmptyEntries))
        {
            // Surrounding punctuation is stripped first so "12/05/2024," and "(Name)" still match.
            var token = raw.Trim('.', ',', ':', ';', '(', ')');
            // A date like 3/7/2024 or a run of four or more digits counts double, since numbers
            // rarely survive a wrong rotation.
            if (System.Text.RegularExpressions.Regex.IsMatch(token, @"^\d{1,2}[./-]\d{1,2}[./-]\d{4}$|^\d{4,}$"))
            {
                score += 2;
                continue;
            }

            // Letter-only tokens of three or more count when all caps or with a lowercase tail.
            // "POLICY" and "Policy" score 1, "pOLICY" and "ab" score 0.
            if (token.Length >= 3 && token.All(char.IsLetter)
                && (token.All(char.IsUpper) || token.Skip(1).All(char.IsLower)))
            {
                score++;
            }
        }

        return score;
    }

    private static async Task<string?> RecogniseTurnedAsync(OcrEngine engine, BitmapDecoder decoder,
        BitmapRotation turn)
    {
        // The longer side is scaled into the engine's range: a small photo is scaled up, and
        // anything beyond the engine's ceiling is scaled down.
        var longSide = Math.Max(decoder.OrientedPixelWidth, decoder.OrientedPixelHeight);
        // Scale so the longer side lands between MinLongSide and the engine's maximum. A 1000 px
        // photo gets 1800/1000 = 1.8, and one already in range gets 1.0. The same ratio applies to
        // both axes, so using unoriented PixelWidth/PixelHeight below keeps the aspect.
        var ratio = Math.Clamp(longSide, MinLongSide, OcrEngine.MaxImageDimension) / (double)longSide;
        using var bitmap = await decoder.GetSoftwareBitmapAsync(
            Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
            Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied,
            new BitmapTransform
            {
                ScaledWidth = (uint)Math.Round(decoder.PixelWidth * ratio),
                ScaledHeight = (uint)Math.Round(decoder.PixelHeight * ratio),
                InterpolationMode = BitmapInterpolationMode.Fant,
                Rotation = turn,
            },
            ExifOrientationMode.RespectExifOrientation,
            ColorManagementMode.DoNotColorManage);
        var result = await engine.RecognizeAsync(bitmap);
        return string.Join("\n", result.Lines.Select(l => l.Text));
    }

    private static async Task<List<PdfRow>> RecogniseRowsAsync(OcrEngine engine, IRandomAccessStream stream, int page)
    {
        var decoder = await BitmapDecoder.CreateAsync(stream);
        var orientedWidth = decoder.OrientedPixelWidth;
        var orientedHeight = decoder.OrientedPixelHeight;
        // Rows need the geometry, so the page is scaled whole and its words keep their boxes.
        var ratio = Math.Clamp(Math.Max(orientedWidth, orientedHeight), MinLongSide, OcrEngine.MaxImageDimension)
            / (double)Math.Max(orientedWidth, orientedHeight);
        using var bitmap = await decoder.GetSoftwareBitmapAsync(
            Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
            Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied,
            new BitmapTransform
            {
                ScaledWidth = (uint)Math.Round(decoder.PixelWidth * ratio),
                ScaledHeight = (uint)Math.Round(decoder.PixelHeight * ratio),
                InterpolationMode = BitmapInterpolationMode.Fant,
            },
            ExifOrientationMode.RespectExifOrientation,
            ColorManagementMode.DoNotColorManage);
        var result = await engine.RecognizeAsync(bitmap);
        var words = result.Lines.SelectMany(l => l.Words)
            .Select(w => new PageWord(w.Text, w.BoundingRect.X, w.BoundingRect.Y, w.BoundingRect.Width, w.BoundingRect.Height));
        // Passing the scaled bitmap's size keeps the word boxes and page size in the same pixel
        // space.
        return OcrPageRows.Build(words, bitmap.PixelWidth, bitmap.PixelHeight, page);
    }
}
