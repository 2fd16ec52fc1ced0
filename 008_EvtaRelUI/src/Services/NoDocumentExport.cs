/*
 * Export that cannot save PDFs: CanSavePdf is false, saving throws NotSupportedException, and Open
 * and ShowInFolder do nothing.
 */
namespace EvtaRel.UI.Services;

public sealed class NoDocumentExport : IDocumentExport
{
    public bool CanSavePdf => false;

    public Task<string> SavePdfAsync(string fileName, bool replace = false)
        => throw new NotSupportedException("Saving a PDF needs the desktop app.");

    public void Open(string path) { }

    public void ShowInFolder(string path) { }
}
