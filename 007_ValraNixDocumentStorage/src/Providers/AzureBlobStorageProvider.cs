/*
 * Stores document bytes as blobs in one Azure container. Each blob is named by the relative path
 * that DocumentPathGenerator builds. UploadAsync returns that path, and callers pass it back to
 * download, delete, check existence or read the size. DownloadAsync and GetSizeAsync check
 * existence first and throw FileNotFoundException for a missing blob. DeleteAsync treats a missing
 * blob as nothing to do.
 */
using Azure.Storage.Blobs;
using ValraNix.DocumentStorage.Abstractions;
using ValraNix.DocumentStorage.Services;
using ValraNix.Foundation.Common;

namespace ValraNix.DocumentStorage.Providers;

/// <summary>
/// Azure Blob Storage provider. Each document is one blob; the container holds tenant / entity /
/// category / year / month "directories" within Azure's flat blob namespace.
/// </summary>
public class AzureBlobStorageProvider : IDocumentStorageProvider
{
    private readonly BlobContainerClient _containerClient;
    private readonly DocumentPathGenerator _pathGenerator;

    /// <summary>
    /// The constructor makes a synchronous network call, so construction fails if the account
    /// cannot be reached.
    /// </summary>
    public AzureBlobStorageProvider(string connectionString, string containerName)
    {
        Guard.AgainstNullOrWhiteSpace(connectionString, nameof(connectionString));
        Guard.AgainstNullOrWhiteSpace(containerName, nameof(containerName));

        var blobServiceClient = new BlobServiceClient(connectionString);
        _containerClient = blobServiceClient.GetBlobContainerClient(containerName);
        _pathGenerator = new DocumentPathGenerator();

        _containerClient.CreateIfNotExists();
    }

    public async Task<string> UploadAsync(DocumentLocation location, string fileName, Stream content)
    {
        Guard.AgainstNull(location, nameof(location));
        Guard.AgainstNullOrWhiteSpace(fileName, nameof(fileName));
        Guard.AgainstNull(content, nameof(content));

        var relativePath = _pathGenerator.GeneratePath(location, fileName);
        var blobClient = _containerClient.GetBlobClient(relativePath);

        // With overwrite false, the upload fails if a blob already exists under this name, which
        // the fresh GUID in each generated path avoids.
        await blobClient.UploadAsync(content, overwrite: false);

        return relativePath;
    }

    public async Task<Stream> DownloadAsync(string storagePath)
    {
        Guard.AgainstNullOrWhiteSpace(storagePath, nameof(storagePath));

        var blobClient = _containerClient.GetBlobClient(storagePath);

        // The existence check and the download are two separate requests.
        if (!await blobClient.ExistsAsync())
        {
            throw new FileNotFoundException($"Document not found: {storagePath}");
        }

        var response = await blobClient.DownloadAsync();
        // The returned stream reads from the response body, and the caller is responsible for
        // disposing it.
        return response.Value.Content;
    }

    public async Task DeleteAsync(string storagePath)
    {
        Guard.AgainstNullOrWhiteSpace(storagePath, nameof(storagePath));

        var blobClient = _containerClient.GetBlobClient(storagePath);
        // A missing blob is not an error, so calling delete twice is harmless.
        await blobClient.DeleteIfExistsAsync();
    }

    public async Task<bool> ExistsAsync(string storagePath)
    {
        Guard.AgainstNullOrWhiteSpace(storagePath, nameof(storagePath));

        var blobClient = _containerClient.GetBlobClient(storagePath);
        return await blobClient.ExistsAsync();
    }

    public async Task<long> GetSizeAsync(string storagePath)
    {
        Guard.AgainstNullOrWhiteSpace(storagePath, nameof(storagePath));

        var blobClient = _containerClient.GetBlobClient(storagePath);

        if (!await blobClient.ExistsAsync())
        {
            throw new FileNotFoundException($"Document not found: {storagePath}");
        }

        var properties = await blobClient.GetPropertiesAsync();
        // ContentLength is the blob size in bytes, read from a properties request without
        // downloading the content.
        return properties.Value.ContentLength;
    }
}
