/*
 * Reads text from documents. The interface defaults to no page rows and to PolicyFileText for
 * pages, and PdfTextLayerReader supplies only the whole-text read.
 */
using Raldalio.Client.Governance;
using Raldalio.Client.Import;
using Raldalio.Client.Profile;

namespace EvtaRel.UI.Services;

public interface IDocumentTextReader
{
    Task<string?> ReadAsync(string fileName, byte[] bytes);

    Task<List<PdfRow>?> ReadPageRowsAsync(string fileName, byte[] bytes)
        => Task.FromResult<List<PdfRow>?>(null);

    Task<PolicyFileRead?> ReadPagesAsync(string fileName, byte[] bytes)
        => Task.FromResult<PolicyFileRead?>(PolicyFileText.Read(fileName, bytes));
}

public sealed class PdfTextLayerReader : IDocumentTextReader
{
    public Task<string?> ReadAsync(string fileName, byte[] bytes)
    {
        // Non-PDF names and PDFs whose text fails HasText both yield null, so callers see a single
        // no-text result.
        if (!fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            return Task.FromResult<string?>(null);

        string text = PdfDocumentText.Read(bytes);
        return Task.FromResult<string?>(PdfDocumentText.HasText(text) ? text : null);
    }
}
