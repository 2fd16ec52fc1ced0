namespace ValraNix.DocumentStorage.Abstractions;

/// <summary>
/// Binary storage for document content, keyed by a provider-relative path.
/// </summary>
public interface IDocumentStorageProvider
{
    /// <summary>Uploads the document content and returns its relative storage path.</summary>
    Task<string> UploadAsync(DocumentLocation location, string fileName, Stream content);

    /// <summary>Downloads the document content for a storage path returned by UploadAsync.</summary>
    Task<Stream> DownloadAsync(string storagePath);

    /// <summary>Deletes the document content for a storage path.</summary>
    Task DeleteAsync(string storagePath);

    /// <summary>Returns true when content exists at the storage path.</summary>
    Task<bool> ExistsAsync(string storagePath);

    /// <summary>Returns the size in bytes of the stored content.</summary>
    Task<long> GetSizeAsync(string storagePath);
}
