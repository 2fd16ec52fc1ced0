using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// Keeps the revocation list in one file under the data folder.
/// </summary>
internal sealed class FileRevocationListStore : IRevocationListStore
{
    /// <summary>The kept list, set directly under the data folder and not under any one account's folder.</summary>
    public const string FileName = "revocation.bin";

    private readonly string _root;

    private readonly ILogger<FileRevocationListStore>? _logger;

    /// <param name="root">
    /// Where the file lives; the constructor below uses the real data folder.
    /// </param>
    public FileRevocationListStore(string root, ILogger<FileRevocationListStore>? logger = null)
    {
        _root = root;
        _logger = logger;
    }

    public FileRevocationListStore(ILogger<FileRevocationListStore>? logger = null)
        : this(LocalDataFolder.Root, logger)
    {
    }

    private string FilePath => Path.Combine(_root, FileName);

    /// <inheritdoc />
    public Task<byte[]?> ReadAsync(CancellationToken cancellationToken = default) => Task.Run(() =>
    {
        try
        {
            FileInfo info = new(FilePath);
            // A file over 1 MiB (1048576 bytes) is treated as absent and never read into memory.
            if (!info.Exists || info.Length > 1048576)
            {
                return null;
            }

            return File.ReadAllBytes(FilePath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogWarning("The kept revocation list could not be read ({Exception})", ex.GetType().Name);
            return null;
        }
    }, cancellationToken);

    /// <inheritdoc />
    public Task<bool> WriteAsync(byte[] file, CancellationToken cancellationToken = default)
    {
        // A null list throws at the call, before any work is queued.
        ArgumentNullException.ThrowIfNull(file);
        return Task.Run(() =>
        {
            try
            {
                Directory.CreateDirectory(_root);
                // The list is written whole through DurableFile, so the file is replaced in a
                // single write.
                DurableFile.WriteAllBytes(FilePath, file);
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                _logger?.LogWarning("The revocation list could not be kept ({Exception})", ex.GetType().Name);
                return false;
            }
        }, cancellationToken);
    }
}
