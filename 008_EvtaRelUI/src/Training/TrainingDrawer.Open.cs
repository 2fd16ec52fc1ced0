using Raldalio.Client;

namespace EvtaRel.UI.Training;

public partial class TrainingDrawer
{
    /// <summary>Opens the certificate on file in the computer's own viewer; a failure shows in the drawer.</summary>
    private async Task OpenDocumentAsync(Guid documentId)
    {
        try
        {
            var (bytes, name, mime) = await Api.DownloadDocumentAsync(documentId);
            await Files.OpenAsync(name, mime, bytes);
        }
        catch (Exception ex)
        {
            _failure = "The certificate did not open: " + ex.ToUserMessage();
        }
    }
}
