using ValraNix.DocumentStorage;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Import;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Platform;

/// <summary>Takes a report the provider has already filed, reads its stored file again, and judges
/// the new read against the report's answers.</summary>
public static class ClaimReadAgain
{
    public static string Version => ClaimInvoiceParser.VersionName;

    /// <summary>Reads again and judges again. The second value is what to show, the third whether
    /// the file now reads correctly.</summary>
    public static async Task<(ClaimReadReportDto Report, string Shown, bool Reads)> RunAsync(
        IRaldalioApiClient api, ClaimReadReportDto report,
        IDocumentTextReader? ocr = null, IReadOnlyCollection<string>? ourNames = null)
    {
        // A report with no stored document cannot be read again, so this throws before any
        // download or check is sent.
        if (report.DocumentId is not { } version)
            throw new InvalidOperationException("There is no stored file to read again.");

        var (bytes, _, _) = await api.DownloadDocumentAsync(version);
        // A null name list becomes empty, so the reader always gets a collection.
        var read = await ClaimFileReading.ReadAsync(ocr, ourNames ?? [], report.FileName, bytes);
        // Only a read taken as an invoice yields values; anything else judges against null.
        var values = read is { IsInvoice: true } a ? ClaimReadReportRules.FromRead(a) : null;
        // Page text already saved on the report wins; the new read's text is used only when the
        // report has none.
        var page = report.PageText is { Length: > 0 } t ? t : read is { HasText: true } r ? ClaimReadReportRules.PageText(r) : null;
        var reads = ClaimReadReportRules.ReadsCorrectly(values, report.Answers, page);

        // The check records the new outcome under this parser's version, so the refreshed report
        // says which version judged it.
        var refreshed = await api.CheckClaimReadReportAsync(report.Id, new()
        {
            AppVersion = Version,
            Outcome = ClaimReadReportRules.OutcomeOf(read),
            Read = values,
            ReadsCorrectly = reads,
            Answers = report.Answers,
        });

        // The shown line compares the report as it was with the refreshed one, so it must get
        // both.
        return (refreshed, ClaimReadReportRules.ReadAgainLine(report, refreshed, Version), reads);
    }
}
