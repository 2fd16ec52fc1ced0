namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// One page of the offline copy: a canonical relative path `offline/copy/…`
/// paired with its sealed envelope (0088).
/// </summary>
public sealed class CopyPage
{
    /// <summary>The folder a copy's pages live in.</summary>
    public const string Folder = "offline/copy/";
    /// <summary>
    /// This class keeps the only reference to the array. Sealed exposes it read-only.
    /// </summary>
    private readonly byte[] _sealed;

    private CopyPage(string relativePath, SealKeyId keyId, byte[] sealedBytes)
    {
        RelativePath = relativePath;
        KeyId = keyId;
        _sealed = sealedBytes;
    }

    /// <summary>The page's canonical relative path, beginning <see cref="Folder"/>.</summary>
    public string RelativePath { get; }
    /// <summary>The id of the key the envelope is sealed under.</summary>
    public SealKeyId KeyId { get; }
    /// <summary>The bytes to store under <see cref="RelativePath"/>.</summary>
    public ReadOnlyMemory<byte> Sealed => _sealed;

    /// <summary>
    /// Seal one document's bytes into the copy's page at
    /// <paramref name="context"/>'s path, under the copy's content key. The path
    /// must lie in <see cref="Folder"/>.
    /// </summary>
    public static CopyPage Seal(SealedDocument document, ContentKey copyKey, SealingContext context)
    {
        ArgumentNullException.ThrowIfNull(copyKey);
        ArgumentNullException.ThrowIfNull(context);
        // This check is ordinal on the path as the context gives it. A path that is not canonical,
        // or that uses a different case, is refused here.
        if (!IsInFolder(context.RelativePath))
            throw new ArgumentException($"A copy page lies in {Folder}.", nameof(context));
        return new CopyPage(context.RelativePath, copyKey.Id,
            SealedEnvelope.Seal(document, copyKey, context));
    }

    /// <summary>
    /// Take one page of the copy back by name. The path must be canonical and
    /// lie in <see cref="Folder"/>. The envelope's header is read for its key id
    /// before any key is sought.
    /// </summary>
    public static SealResult<CopyPage> FromSealed(string relativePath, ReadOnlySpan<byte> sealedBytes)
    {
        // The path is made canonical before the folder test. Without that, a path with dot
        // segments could pass the prefix check yet resolve outside offline/copy/.
        if (!SealedPath.TryCanonical(relativePath, out var canonical))
            return SealResult<CopyPage>.Fail(SealFailure.Malformed,
                "the page's path is not a sealed file path");
        if (!IsInFolder(canonical))
            return SealResult<CopyPage>.Fail(SealFailure.Malformed,
                "the page's path is outside the copy's folder");
        // Only the header is parsed. No key is needed and nothing is decrypted until Open.
        var header = SealedEnvelope.ReadHeader(sealedBytes);
        if (!header.Succeeded)
            return header.FailAs<CopyPage>();
        // The bytes are copied out of the span so the page outlives the caller's buffer.
        return SealResult<CopyPage>.Ok(new CopyPage(canonical, header.Value.KeyId, sealedBytes.ToArray()));
    }

    /// <summary>
    /// Open this page for reading, within the given scope at the page's own path.
    /// </summary>
    public SealResult<SealedDocument> Open(SealScope scope, IContentKeySource keys)
        => SealedEnvelope.Open(_sealed, keys, scope.At(RelativePath));

    /// <summary>
    /// The comparison is ordinal, so a different case or a missing trailing slash falls outside the
    /// folder.
    /// </summary>
    private static bool IsInFolder(string canonicalPath)
        => canonicalPath.StartsWith(Folder, StringComparison.Ordinal);
}
