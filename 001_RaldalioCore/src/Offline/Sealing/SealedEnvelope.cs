using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// Seals a <see cref="SealedDocument"/> into the file's bytes and opens them again.
/// </summary>
/// <remarks>
/// <para>The layout, which is what the format is:</para>
/// <code>
/// magic           4 bytes   "INXS"
/// format version  2 bytes   1, the only one this build reads
/// key             16 bytes  which key the file is sealed under ("which", not "what", so
///                           that a build that is handed several can try each)
/// nonce           12 bytes  fresh for every seal
/// length          4 bytes   the ciphertext's
/// ciphertext      the brotli-compressed wrapper in AES-256-GCM, with its sixteen-byte tag
/// </code>
/// <para>
/// Everything before the ciphertext is authenticated rather than encrypted: the magic is
/// public and the key is the one a reader should hand us, so neither is a secret, but either
/// being wrong or changed must be indistinguishable from the file being wrong wholesale.
/// </para>
/// <para>
/// Authentication covers where the file is, not just its bytes: someone who cannot read a
/// body may not swap two bodies' files, since each is bound to its place through what is
/// authenticated. An attacker can still copy a file into a place its own author could have
/// put it, and rolling one place back to an older seal of itself is not prevented, because
/// this library keeps no count to prevent it with.
/// </para>
/// <para>
/// The operations that read one: <see cref="Open(ReadOnlySpan{byte}, IContentKeySource, SealingContext)"/>
/// and, over a file already read, <see cref="ReadHeader"/>.
/// </para>
/// <para>
/// The deepest body this library will seal is <see cref="SealedDocument.MaxBodyDepth"/>: one
/// short of what a wrapper may nest, because sealing a deeper body would write a wrapper the
/// reader will not open, and building such a document is refused so that the failure comes at
/// once rather than as a file that cannot be read back.
/// </para>
/// </remarks>
public static class SealedEnvelope
{
    /// <summary>Which layout this build writes, and the only one it reads.</summary>
    public const int FormatVersion = 1;

    /// <summary>
    /// The most a file's contents may uncompress to, which is what keeps a few hostile bytes
    /// from being a decompression bomb.
    /// </summary>
    public const int MaxContentBytes = 64 * 1024 * 1024;

    // The magic every sealed file starts with, so that a file that is not this format is
    // recognised without trying a key on it.
    internal const int MagicSize = 4;
    /// <summary>
    /// AES-GCM's standard 96-bit nonce.
    /// </summary>
    internal const int NonceSize = 12;
    internal const int TagSize = 16;
    // Everything before the ciphertext: magic, format version, a 16-byte key identifier,
    // nonce and length.
    internal const int HeaderSize = MagicSize + 2 + 16 + NonceSize + 4;

    // Fast rather than small: this runs on every save. The window is Brotli's default.
    private const int BrotliQuality = 5;
    private const int BrotliWindow = 22;

    internal static ReadOnlySpan<byte> Magic => "INXS"u8;

    /// <summary>
    /// Seals a document under a key and a place.
    /// </summary>
    /// <returns>The file's contents, to be written as they are.</returns>
    /// <exception cref="ArgumentException">The document is larger than a sealed file may be.</exception>
    public static byte[] Seal(SealedDocument document, ContentKey key, SealingContext context)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(context);

        // The document never becomes an intermediate string, and the buffer it is serialised
        // into is wiped once it has been encrypted: it is the plaintext.
        var serialised = new ArrayBufferWriter<byte>(document.Body.Length + 8 * 1024);
        byte[]? compressed = null;
        try
        {
            document.WriteWrapper(serialised);
            // Checked against the uncompressed wrapper, the same limit TryDecompress enforces on
            // reading, so anything sealed here decompresses within it.
            if (serialised.WrittenCount > MaxContentBytes)
            {
                throw new ArgumentException(
                    $"The document is larger than the {MaxContentBytes} bytes a sealed file may hold.",
                    nameof(document));
            }

            compressed = new byte[BrotliEncoder.GetMaxCompressedLength(serialised.WrittenCount)];
            if (!BrotliEncoder.TryCompress(serialised.WrittenSpan, compressed, out var compressedLength,
                    quality: BrotliQuality, window: BrotliWindow))
            {
                // GetMaxCompressedLength is the documented guarantee of TryCompress, so this is
                // a defect of the framework rather than of the file.
                throw new InvalidOperationException("The document could not be compressed.");
            }

            // Ciphertext is the same length as the compressed plaintext under GCM, so the file is
            // exactly 38 + compressed + 16 bytes, which ReadHeader requires exactly.
            var file = new byte[HeaderSize + compressedLength + TagSize];
            var header = file.AsSpan(0, HeaderSize);
            Magic.CopyTo(header);
            BinaryPrimitives.WriteUInt16BigEndian(header[MagicSize..], (ushort)FormatVersion);
            key.Id.WriteTo(header[(MagicSize + 2)..]);

            // The nonce sits just before the 4-byte length field at the end of the header.
            var nonce = header[(HeaderSize - 4 - NonceSize)..(HeaderSize - 4)];
            // A random nonce per seal is what keeps two seals under one key from reusing one; it
            // is written into the header before encryption so the same bytes are used and stored.
            RandomNumberGenerator.Fill(nonce);

            // Declared ahead of the tag so that the tag covers it: a file whose length field
            // lies about where its ciphertext ends must not authenticate.
            BinaryPrimitives.WriteUInt32BigEndian(header[(HeaderSize - 4)..], (uint)compressedLength);

            using var aead = key.CreateAesGcm(TagSize);
            aead.Encrypt(
                nonce,
                compressed.AsSpan(0, compressedLength),
                file.AsSpan(HeaderSize, compressedLength),
                file.AsSpan(HeaderSize + compressedLength, TagSize),
                AssociatedData(FormatVersion, key.Id, context));

            return file;
        }
        finally
        {
            serialised.Clear();
            if (compressed is not null)
                CryptographicOperations.ZeroMemory(compressed);
        }
    }

    /// <summary>
    /// Opens a sealed file's contents.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Every way the ciphertext might differ from what was sealed here, whether changed, moved
    /// or sealed for another account or device, is reported alike as failing its
    /// authentication, because the tag does not distinguish them.
    /// </para>
    /// <para>
    /// The document holds the decrypted contents: they are wiped through its Wipe once no
    /// longer needed rather than left to the garbage collector.
    /// </para>
    /// </remarks>
    public static SealResult<SealedDocument> Open(ReadOnlySpan<byte> sealedFile,
        IContentKeySource keys, SealingContext context)
    {
        ArgumentNullException.ThrowIfNull(keys);
        ArgumentNullException.ThrowIfNull(context);

        var header = ReadHeader(sealedFile);
        if (!header.Succeeded)
            return header.FailAs<SealedDocument>();

        // Looked up by the identifier in an unauthenticated header; a wrong identifier either
        // finds no key here or finds one whose tag then fails.
        if (!keys.TryGetKey(header.Value.KeyId, out var key))
        {
            return SealResult<SealedDocument>.Fail(SealFailure.WrongKey,
                $"the file is sealed under key {header.Value.KeyId}, which is not held");
        }

        var nonce = sealedFile.Slice(HeaderSize - 4 - NonceSize, NonceSize);
        var ciphertext = sealedFile.Slice(HeaderSize, header.Value.CiphertextLength);
        var tag = sealedFile.Slice(HeaderSize + header.Value.CiphertextLength, TagSize);
        // The ciphertext and the compressed plaintext are the same length under GCM.
        var compressed = new byte[header.Value.CiphertextLength];
        try
        {
            try
            {
                using var aead = key.CreateAesGcm(TagSize);
                aead.Decrypt(nonce, ciphertext, tag, compressed,
                    AssociatedData(header.Value.FormatVersion, header.Value.KeyId, context));
            }
            catch (CryptographicException)
            {
                // The header is covered by the tag too, so every way the file can differ from
                // the one sealed here under this key ends here, and they are not told apart.
                return SealResult<SealedDocument>.Fail(SealFailure.Tampered,
                    "the file failed its integrity check: it was changed, moved, or sealed for another account or computer");
            }

            if (!TryDecompress(compressed, out var content))
            {
                return SealResult<SealedDocument>.Fail(SealFailure.Malformed,
                    "the contents did not decompress within the size limit");
            }

            // Kind, schema and writer are only checked for form here; comparing them to what the
            // caller expects is left to the caller.
            if (!SealedDocument.TryReadWrapper(content, out var document, out var detail))
            {
                // Malformed once the tag is right, which means a defect at the sealing end
                // rather than somebody's file. Wiped, since the read ends here and its buffer
                // never reaches a SealedDocument to be wiped through.
                CryptographicOperations.ZeroMemory(content);
                return SealResult<SealedDocument>.Fail(SealFailure.Malformed, detail);
            }

            // Not wiped here: the document now owns content and its caller wipes it through Wipe.
            return SealResult<SealedDocument>.Ok(document!);
        }
        finally
        {
            // The decrypted but still compressed plaintext: wiped whatever the outcome rather
            // than left to the garbage collector.
            CryptographicOperations.ZeroMemory(compressed);
        }
    }

    /// <summary>
    /// Reads the header of a sealed file without a key, for a caller that wants to know which
    /// key an unreadable file was sealed under before deciding what to do about it.
    /// </summary>
    /// <remarks>
    /// Does not authenticate: the key identifier and lengths are read as they stand, so that a
    /// changed length shows as the declared length disagreeing with the file's actual size
    /// rather than as a tag that fails.
    /// </remarks>
    public static SealResult<SealHeader> ReadHeader(ReadOnlySpan<byte> sealedFile)
    {
        if (sealedFile.Length < MagicSize)
        {
            // Shorter than the magic but still the start of one is a file that was cut off, not
            // one this format never touched: recovery quarantines the difference, so saying
            // which is what keeps it right.
            return Magic.StartsWith(sealedFile)
                ? SealResult<SealHeader>.Fail(SealFailure.Truncated, "the file ends inside its header")
                : SealResult<SealHeader>.Fail(SealFailure.NotSealed, "the file is not a sealed file");
        }
        if (!sealedFile.StartsWith(Magic))
            return SealResult<SealHeader>.Fail(SealFailure.NotSealed, "the file is not a sealed file");

        if (sealedFile.Length < MagicSize + 2)
            return SealResult<SealHeader>.Fail(SealFailure.Truncated, "the file ends inside its header");

        var format = BinaryPrimitives.ReadUInt16BigEndian(sealedFile[MagicSize..]);
        // The version is checked before the full header length, so a file in an unknown format is
        // reported as such even if its header is shorter than this format's.
        if (format != FormatVersion)
        {
            return SealResult<SealHeader>.Fail(SealFailure.UnknownVersion,
                $"the file is in format {format}, which this build does not read");
        }

        if (sealedFile.Length < HeaderSize)
            return SealResult<SealHeader>.Fail(SealFailure.Truncated, "the file ends inside its header");

        var ciphertextLength = BinaryPrimitives.ReadUInt32BigEndian(sealedFile[(HeaderSize - 4)..]);
        // Computed as a long so that a declared length near uint.MaxValue cannot overflow and
        // appear to match.
        var expected = (long)HeaderSize + ciphertextLength + TagSize;
        if (sealedFile.Length < expected)
        {
            return SealResult<SealHeader>.Fail(SealFailure.Truncated,
                $"the file is {sealedFile.Length} bytes and its header says {expected}");
        }
        if (sealedFile.Length > expected)
        {
            // Longer than the one body: either several files were written as one, or the header
            // was changed. Either way it is not what its own header says it is.
            return SealResult<SealHeader>.Fail(SealFailure.Tampered,
                $"the file is {sealedFile.Length} bytes and its header says {expected}");
        }

        var keyId = SealKeyId.FromBytes(sealedFile.Slice(MagicSize + 2, 16));
        // The cast is safe: the length fitted within a file span, whose length is an int.
        return SealResult<SealHeader>.Ok(new SealHeader(format, keyId, (int)ciphertextLength));
    }

    /// <summary>
    /// What is authenticated but not encrypted: enough to say the file was moved, and nothing
    /// the file has not already said about itself.
    /// </summary>
    internal static byte[] AssociatedData(int formatVersion, SealKeyId keyId, SealingContext context) =>
        Encoding.UTF8.GetBytes(string.Create(CultureInfo.InvariantCulture,
            $"Raldalio sealed file\nformat: {formatVersion}\ntenant: {context.TenantId:D}\naccount: {context.AccountId:D}\ndevice: {context.DeviceId:D}\npath: {context.RelativePath}\nkey: {keyId}"));

    // Grows the destination rather than allocating the limit up front, so that a small file
    // cannot demand the largest buffer.
    private static bool TryDecompress(ReadOnlySpan<byte> compressed, out byte[] content)
    {
        content = [];
        // Starts at four times the compressed size, at least 1 KiB and at most the limit: 10,000
        // compressed bytes start a 40,000-byte buffer.
        var destination = new byte[Math.Clamp(compressed.Length * 4, 1024, MaxContentBytes)];
        int written = 0, read = 0;

        using var brotli = new BrotliDecoder();
        while (true)
        {
            var status = brotli.Decompress(compressed[read..], destination.AsSpan(written),
                out var consumed, out var produced);
            read += consumed;
            written += produced;

            switch (status)
            {
                // Done with input left over means trailing bytes after the Brotli stream, which
                // falls through to the default and is refused.
                case OperationStatus.Done when read == compressed.Length:
                    content = destination.AsSpan(0, written).ToArray();
                    // The destination is a copy of the plaintext: overwritten once what was
                    // written has been copied out.
                    CryptographicOperations.ZeroMemory(destination);
                    return true;
                case OperationStatus.DestinationTooSmall when destination.Length < MaxContentBytes:
                    // Doubling is capped at the limit, and once the buffer is at the limit a
                    // further DestinationTooSmall falls to the default and fails.
                    var grown = new byte[(int)Math.Min(destination.Length * 2L, MaxContentBytes)];
                    destination.AsSpan(0, written).CopyTo(grown);
                    // The superseded copy, which is where the plaintext was built: overwritten
                    // rather than left to the collector.
                    CryptographicOperations.ZeroMemory(destination);
                    destination = grown;
                    continue;
                default:
                    CryptographicOperations.ZeroMemory(destination);
                    return false;
            }
        }
    }
}

/// <summary>What a sealed file's header says, authentic or not depending on how it was read.</summary>
public readonly record struct SealHeader(int FormatVersion, SealKeyId KeyId, int CiphertextLength);
