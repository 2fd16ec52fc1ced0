/*
 * Saves downloads by handing each file in turn to the opener with a content type taken from its
 * extension, then returns an empty path.
 */
namespace EvtaRel.UI.Services;

public sealed class OpenerDownloadSaver(IFileOpener opener) : IDownloadSaver
{
    public const string Unknown = "application/octet-stream";

    public async Task<string> SaveAsync(
        IReadOnlyList<(string FileName, byte[] Bytes)> files)
    {
        foreach ((string fileName, byte[] bytes) in files)
            await opener.OpenAsync(fileName, TypeOf(fileName), bytes);

        return string.Empty;
    }

    /// <summary>
    /// Matches extensions case-insensitively. A null name or an unlisted extension, such as
    /// report.docx, gets Unknown.
    /// </summary>
    public static string TypeOf(string? fileName)
        => System.IO.Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant() switch
        {
            ".pdf" => "application/pdf",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".csv" => "text/csv",
            _ => Unknown
        };
}
