using System.Buffers;
using System.Security.Cryptography;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// A 256-bit symmetric content key for the copy and the kit (0088). An envelope
/// names the key by its id rather than carrying it. This type holds and exposes
/// the bytes, and nothing more.
/// </summary>
public sealed class ContentKey : IContentKeySource, IDisposable
{
    /// <summary>The key's length in bytes — AES-256.</summary>
    public const int Size = 32;

    // The label the key id is derived under: fixed bytes of the sealing layer,
    // never something an envelope carries about itself.
    private static ReadOnlySpan<byte> IdLabel => "Raldalio sealed key id 1"u8;

    /// <summary>
    /// Every read or copy of these bytes holds _gate and checks _disposed first. This means no use
    /// can race with Dispose zeroing them.
    /// </summary>
    private readonly byte[] _key;
    private readonly object _gate = new();
    private bool _disposed;

    private ContentKey(byte[] key, SealKeyId id)
    {
        _key = key;
        Id = id;
    }

    /// <inheritdoc />
    public SealKeyId Id { get; }

    /// <summary>A fresh key of secure random bytes (the CSPRNG, OS-backed).</summary>
    public static ContentKey Generate()
    {
        // Both the key and its id come from the same array. The constructor takes ownership of it
        // and makes no copy.
        var key = RandomNumberGenerator.GetBytes(Size);
        return new ContentKey(key, DeriveId(key));
    }

    /// <summary>
    /// A key carrying a copy of <paramref name="key"/>'s bytes. Any length but
    /// <see cref="Size"/> is refused, so no caller can ever hold a weaker key.
    /// </summary>
    public static ContentKey FromBytes(ReadOnlySpan<byte> key)
    {
        if (key.Length != Size)
            throw new ArgumentException($"A content key is {Size} bytes.", nameof(key));
        // The copy keeps the caller's buffer apart from this key, so zeroing on Dispose never
        // touches the caller's memory.
        var copy = key.ToArray();
        return new ContentKey(copy, DeriveId(copy));
    }

    /// <summary>
    /// A copy of the key's own bytes, for storage or escrow.
    /// </summary>
    public byte[] ExportBytes()
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return _key.ToArray();
        }
    }

    /// <inheritdoc />
    public bool TryGetKey(SealKeyId id, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out ContentKey? key)
    {
        lock (_gate)
        {
            // The lock only checks disposal. Returning this lets a later Dispose make the
            // handed-out key throw on use.
            ObjectDisposedException.ThrowIf(_disposed, this);
        }

        // A key source of one key answers only for its own id and refuses any other id.
        key = id == Id ? this : null;
        return key is not null;
    }

    internal AesGcm CreateAesGcm(int tagSizeInBytes)
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // AES-GCM copies the bytes into native memory at construction, so
            // the wrap built here is independent of this object's lifetime:
            // disposing the key afterwards does not disturb it.
            return new AesGcm(_key, tagSizeInBytes);
        }
    }

    internal void CopyTo(Span<byte> destination)
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            _key.CopyTo(destination);
        }
    }

    /// <summary>
    /// A fresh key object over a copy of the same bytes, which can be disposed
    /// on its own. Disposing the caller's object afterwards does not zero the
    /// bytes this copy holds.
    /// </summary>
    internal ContentKey Copy()
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // The copy takes the id as it is rather than deriving it again. That is sound because
            // the bytes are identical.
            return new ContentKey(_key.ToArray(), Id);
        }
    }

    /// <summary>Zeroes the bytes. Every later use throws <see cref="ObjectDisposedException"/>.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            // Disposing twice is a no-op, and the bytes are zeroed only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            CryptographicOperations.ZeroMemory(_key);
        }
    }

    internal static SealKeyId DeriveId(ReadOnlySpan<byte> key)
    {
        Span<byte> mac = stackalloc byte[Size];
        // The key is the HMAC key and the fixed label is the message. The id therefore depends
        // only on the key bytes, and does not reveal them. It is the first 16 of the 32 MAC bytes.
        HMACSHA256.HashData(key, IdLabel, mac);
        return SealKeyId.FromBytes(mac[..16]);
    }
}
