/*
 * Stores documents as files under a base directory. Each relative storage path from
 * DocumentPathGenerator is turned into a local path by swapping '/' for the platform separator.
 * Uploads create any missing month directories before writing. Downloads read the whole file into
 * memory. Missing files cause FileNotFoundException on download and size reads, false from
 * ExistsAsync, and nothing on delete.
 */
using ValraNix.DocumentStorage.Abstractions;
using ValraNix.DocumentStorage.Services;

namespace ValraNix.DocumentStorage.Providers;

/// <summary>
/// File-system document storage, for tests and local development. It has no external
/// dependency.
/// </summary>
public class LocalFileStorageProvider : IDocumentStorageProvider
{
    private readonly string _basePath;
    private readonly DocumentPathGenerator _pathGenerator;

    public LocalFileStorageProvider(string basePath)
    {
        if (string.IsNullOrWhiteSpace(basePath))
        {
            throw new ArgumentException("Base path cannot be empty", nameof(basePath));
        }

        _basePath = basePath;
        _pathGenerator = new DocumentPathGenerator();

        // CreateDirectory also creates any missing parent folders of the base path.
        if (!Directory.Exists(_basePath))
        {
            Directory.CreateDirectory(_basePath);
        }
    }

    public async Task<string> UploadAsync(DocumentLocation location, string fileName, Stream content)
    {
        // GeneratePath does the argument checks for this method and throws ArgumentException for a
        // bad location segment or an empty file name.
        var relativePath = _pathGenerator.GeneratePath(location, fileName);
        var fullPath = ConvertToLocalPath(relativePath);

        var directory = Path.GetDirectoryName(fullPath);
        // This creates the whole chain at once, for example tenants/t1/Order/42/Receipt/2026/06,
        // on the first upload of each month.
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // 'await using' closes the file before the path is returned, so a later read sees the full
        // contents.
        await using var fileStream = File.Create(fullPath);
        // Copying starts at the stream's current position, and the caller's stream is left open.
        await content.CopyToAsync(fileStream);

        return relativePath;
    }

    public async Task<Stream> DownloadAsync(string storagePath)
    {
        var fullPath = ConvertToLocalPath(storagePath);

        if (!File.Exists(fullPath))
        {
            throw new FileNotFoundException($"Document not found: {storagePath}");
        }

        // The file is buffered in full, so the caller gets a stream at position 0 that holds no
        // file handle.
        return new MemoryStream(await File.ReadAllBytesAsync(fullPath));
    }

    public Task DeleteAsync(string storagePath)
    {
        var fullPath = ConvertToLocalPath(storagePath);

        if (File.Exists(fullPath))
        {
            File.Delete(fullPath);
        }

        return Task.CompletedTask;
    }

    public Task<bool> ExistsAsync(string storagePath)
    {
        var fullPath = ConvertToLocalPath(storagePath);
        return Task.FromResult(File.Exists(fullPath));
    }

    public Task<long> GetSizeAsync(string storagePath)
    {
        var fullPath = ConvertToLocalPath(storagePath);

        if (!File.Exists(fullPath))
        {
            throw new FileNotFoundException($"Document not found: {storagePath}");
        }

        var fileInfo = new FileInfo(fullPath);
        return Task.FromResult(fileInfo.Length);
    }

    /// <summary>
    /// For example, on Windows "tenants/a/x.pdf" becomes basePath\tenants\a\x.pdf.
    /// </summary>
    private string ConvertToLocalPath(string storagePath) =>
        Path.Combine(_basePath, storagePath.Replace('/', Path.DirectorySeparatorChar));
}
