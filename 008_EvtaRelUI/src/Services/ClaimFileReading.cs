using Raldalio.Client.Import;

namespace EvtaRel.UI.Services;

/// <summary>
/// Reading the file. One order, used everywhere a claim is taken in.
///
/// A PDF's own text layer first - where there is one that is the invoice
/// itself, not a picture of it. If that reading recognises nothing of an
/// invoice, the file is read again as rows of words by position.
///
/// Of the two readings, the one that recognises more of the invoice is used.
/// </summary>
public static partial class ClaimFileReading
{
    /// <summary>What the import box accepts: the invoice as it was sent.</summary>
    public const string Accept = ".pdf,image/*";

    // The picture types, by extension.
    private static readonly Dictionary<string, string> ImageTypes =
        new(StringComparer.OrdinalIgnoreCase)
        {
            [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png",
            [".bmp"] = "image/bmp", [".gif"]  = "image/gif",  [".tif"] = "image/tiff",
            [".tiff"] = "image/tiff", [".webp"] = "image/webp"
        };

    /// <summary>Whether the file is a picture of it rather than the invoice as a file.</summary>
    public static bool IsImage(string fileName) => ImageTypes.ContainsKey(Path.GetExtension(fileName));

    /// <summary>The content type of the file: its picture type, otherwise a PDF.</summary>
    public static string ContentType(string fileName)
        => ImageTypes.TryGetValue(Path.GetExtension(fileName), out var type) ? type : "application/pdf";

    /// <summary>What this workspace calls itself on an invoice it bills.</summary>
    public static IReadOnlyCollection<string> OurNames(string? tenantName)
        => string.IsNullOrWhiteSpace(tenantName) ? [] : [tenantName.Trim()];

    /// <summary>
    /// Read a claim invoice, in the one order. <c>null</c> when it could not be read at all.
    /// Nothing is kept: everything comes back on the result and the caller shows it.
    /// </summary>
    public static async Task<ClaimInvoicePdf?> ReadAsync(
        IDocumentTextReader? ocr, IReadOnlyCollection<string> ourNames,
        string fileName, byte[] bytes)
    {
        ClaimInvoicePdf? fromText = null;

        // The invoice's own text first. If it knows it for an invoice, that is the invoice.
        if (!IsImage(fileName))
        {
            try
            {
                // The stream stays open until the parse finishes, because the await sits inside
                // the using scope. Task.Run keeps the parse off the calling thread.
                using var pdf = new MemoryStream(bytes);
                fromText = await Task.Run(() => ClaimInvoiceParser.Read(pdf, ourNames));
            }
            catch
            {
                // Not a PDF this can open. Nothing known by text; the rows may still know it.
                fromText = null;
            }

            // A text layer that recognises nothing, as with a scanned PDF, falls through to the
            // rows.
            if (fromText is not null && fromText.HasText && DetailsFound(fromText) > 0)
                return fromText;
        }

        // The words as they run, read by position - used only where they recognise
        // more of the invoice than its own text did.
        if (ocr is null) return fromText;

        List<PdfRow>? rows;
        try { rows = await ocr.ReadPageRowsAsync(fileName, bytes); }
        catch { rows = null; }
        // With no rows, the text reading is returned as it is, which may be null or a reading that
        // recognises nothing.
        if (rows is not { Count: > 0 }) return fromText;

        var fromRows = await Task.Run(() => ClaimInvoiceParser.Parse(rows, ourNames));
        fromRows.FromScan = true;
        // Ties go to the text. The rows win only when they recognise strictly more details, or
        // when the text reading has no text. With text at 0 and rows at 0 the text is kept; rows
        // at 2 replace it.
        return fromText is not null && fromText.HasText && DetailsFound(fromRows) <= DetailsFound(fromText)
             ? fromText : fromRows;
    }

    /// <summary>How many of the invoice's details a reading recognised: the ones a claim is filled from.</summary>
    private static int DetailsFound(ClaimInvoicePdf reading)
        => new object?[]
        {
            reading.Reference, reading.Total, reading.PeriodStart, reading.PeriodEnd, reading.PayeeName,
            reading.GstNumber, reading.ClientName, reading.NhiNumber, reading.BankAccount
        }.Count(v => v is not null && (v is not string s || !string.IsNullOrWhiteSpace(s)));
}
