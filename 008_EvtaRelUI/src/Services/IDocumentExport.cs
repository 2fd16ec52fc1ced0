/*
 * Offers PDF saving, gated by CanSavePdf, with optional replacing, plus opening a path or showing
 * it in its folder.
 */
using System.Threading.Tasks;

namespace EvtaRel.UI.Services;

public interface IDocumentExport
{
    bool CanSavePdf { get; }
    Task<string> SavePdfAsync(string fileName, bool replace = false);
    void Open(string path);
    void ShowInFolder(string path);
}
