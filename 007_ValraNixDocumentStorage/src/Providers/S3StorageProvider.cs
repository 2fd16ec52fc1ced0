/*
 * Stores documents as objects in one S3 bucket through an injected client. The key is the relative
 * path generated by DocumentPathGenerator, and UploadAsync returns it. A 404 from S3 becomes
 * FileNotFoundException on download and false from ExistsAsync. Downloads are copied into memory
 * before the response is released.
 */
using System.Net;
using Amazon.S3;
using Amazon.S3.Model;
using ValraNix.DocumentStorage.Abstractions;
using ValraNix.DocumentStorage.Services;

namespace ValraNix.DocumentStorage.Providers;

/// <summary>
/// Amazon S3 document storage. The client is injected so the host application owns
/// credentials, region selection and retry policy; the library owns the path scheme.
/// </summary>
public sealed class S3StorageProvider : IDocumentStorageProvider
{
    private readonly IAmazonS3 _s3;
    private readonly string _bucket;
    private readonly DocumentPathGenerator _paths = new();

    /// <summary>
    /// The bucket is checked before the client, so an empty bucket is reported even when s3 is also
    /// null.
    /// </summary>
    public S3StorageProvider(IAmazonS3 s3, string bucket)
    {
        if (string.IsNullOrWhiteSpace(bucket))
        {
            throw new ArgumentException("Bucket name cannot be empty", nameof(bucket));
        }

        _s3 = s3 ?? throw new ArgumentNullException(nameof(s3));
        _bucket = bucket;
    }

    public async Task<string> UploadAsync(DocumentLocation location, string fileName, Stream content)
    {
        var key = _paths.GeneratePath(location, fileName);
        var request = new PutObjectRequest
        {
            BucketName = _bucket,
            Key = key,
            InputStream = content,
            AutoCloseStream = false,
            ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256
        };

        await _s3.PutObjectAsync(request);
        return key;
    }

    public async Task<Stream> DownloadAsync(string storagePath)
    {
        try
        {
            using var response = await _s3.GetObjectAsync(_bucket, storagePath);
            // The response stream dies with the response — copy out before disposal.
            var buffer = new MemoryStream();
            await response.ResponseStream.CopyToAsync(buffer);
            // The buffer is rewound so the caller reads from the first byte.
            buffer.Position = 0;
            return buffer;
        }
        catch (AmazonS3Exception e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            // Only 404 is translated; any other S3 error passes through unchanged.
            throw new FileNotFoundException($"Document not found: {storagePath}", e);
        }
    }

    /// <summary>
    /// S3 does not fail a delete for a key that does not exist.
    /// </summary>
    public Task DeleteAsync(string storagePath) => _s3.DeleteObjectAsync(_bucket, storagePath);

    public async Task<bool> ExistsAsync(string storagePath)
    {
        try
        {
            // A metadata (HEAD) request checks the object without transferring its content.
            await _s3.GetObjectMetadataAsync(_bucket, storagePath);
            return true;
        }
        catch (AmazonS3Exception e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            return false;
        }
    }

    public async Task<long> GetSizeAsync(string storagePath)
    {
        var meta = await _s3.GetObjectMetadataAsync(_bucket, storagePath);
        // ContentLength is the object size in bytes, taken from the metadata response.
        return meta.ContentLength;
    }
}
