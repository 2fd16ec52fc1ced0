using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// The result of opening a <see cref="KeyRing"/>.
/// </summary>
/// <param name="SetAside">
/// The wrapping keys that could not be folded in, in their stored order, each
/// with the reason. A later open may fold them in.
/// </param>
/// <param name="Erased">How many wrapping keys the ring no longer carried.</param>
/// <remarks>
/// Nothing here withholds the ring itself: content keys already folded in stay
/// usable.
/// </remarks>
public sealed record KeyRingOpened(
    KeyRing Ring,
    int FoldedIn,
    int Pending,
    IReadOnlyList<SetAsideKey> SetAside,
    int Erased)
{
    /// <summary>
    /// Whether the ring on disk should be written back: wrapping keys were
    /// erased, or there are pending keys that are not carried forward.
    /// </summary>
    /// <remarks>
    /// A wrapping key that is carried forward rather than erased does not by
    /// itself call for a write, because the next open may fold it in.
    /// </remarks>
    public bool NeedsReseal =>
        Erased > 0 || Pending > SetAside.Count(key => key.CarriedForward);
}

/// <summary>
/// A wrapping key in a ring that could not be opened here, kept so the file
/// can be written back without losing it.
/// </summary>
/// <remarks>
/// The raw <see cref="Wrap"/> is carried exactly as stored. Even one wrapped to
/// no key this build can read must round-trip, or opening a tenant's files from
/// a newer computer would destroy the keys an older one is still able to use.
/// </remarks>
public sealed class SetAsideKey
{
    internal SetAsideKey(SealKeyId keyId, SealFailure failure, byte[] wrap, bool carriedForward)
    {
        KeyId = keyId;
        Failure = failure;
        Wrap = wrap;
        CarriedForward = carriedForward;
    }

    /// <summary>
    /// The content key it wraps, cleared when the wrap could not be read at all.
    /// </summary>
    public SealKeyId KeyId { get; }

    /// <summary>The reason it was not opened.</summary>
    public SealFailure Failure { get; }

    /// <summary>
    /// The wrap as stored.
    /// </summary>
    public ReadOnlyMemory<byte> Wrap { get; }

    /// <summary>
    /// Whether it is still carried over because this build may read it, rather
    /// than erased because the tenant decided it should not be.
    /// </summary>
    public bool CarriedForward { get; }

    /// <inheritdoc/>
    public override string ToString() =>
        $"{(KeyId.IsEmpty ? "unreadable wrap" : KeyId.ToString())}: {Failure}";
}

/// <summary>
/// A refusal by the holder of a private key asked to unwrap with it, carrying
/// the reason to report.
/// </summary>
/// <remarks>
/// This inherits from <see cref="CryptographicException"/>, so a caller that
/// catches only that still reports it as the ring's failure rather than letting
/// it escape. Only a failure the ring's own open reads is allowed here: a holder
/// that did not answer is reported as <see cref="SealFailure.Unavailable"/>.
/// </remarks>
public sealed class KeyUnwrapException : CryptographicException
{
    /// <summary>
    /// Raised by a key holder asked to unwrap with a key it refused or could
    /// not hold, with the reason for the caller that asked.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="failure"/> is not one the ring's open reads from a
    /// holder, which is any of <see cref="SealFailure.WrongKey"/>,
    /// <see cref="SealFailure.UnknownVersion"/>,
    /// <see cref="SealFailure.KeyMissing"/> and
    /// <see cref="SealFailure.Unavailable"/>.
    /// </exception>
    public KeyUnwrapException(SealFailure failure, string message, Exception? inner = null)
        : base(message, inner)
    {
        // Only the four refusals that Unwrap maps are allowed, so a holder cannot report Tampered
        // or Malformed under its own name.
        if (failure is not (SealFailure.WrongKey or SealFailure.UnknownVersion
            or SealFailure.KeyMissing or SealFailure.Unavailable))
        {
            throw new ArgumentOutOfRangeException(nameof(failure),
                "Only the key holder's own refusals are thrown this way.");
        }

        // Set only after validation; an invalid failure throws before the exception exists to be
        // thrown.
        Failure = failure;
    }

    /// <summary>The reason, which the ring also reports.</summary>
    public SealFailure Failure { get; }
}

/// <summary>
/// The private half of a grantee's RSA key pair, held in managed memory.
/// </summary>
/// <remarks>
/// If these bytes leak, every wrapping key they open leaks. The public half is
/// what a grantee hands to a steward.
/// </remarks>
public sealed class SoftwareKeyUnwrapper : IKeyUnwrapper
{
    /// <summary>
    /// Owned by this instance once passed in; nothing here disposes it.
    /// </summary>
    private readonly RSA _privateKey;
    private readonly object _gate = new();

    /// <summary>Takes ownership of the private key.</summary>
    public SoftwareKeyUnwrapper(RSA privateKey)
    {
        _privateKey = privateKey ?? throw new ArgumentNullException(nameof(privateKey));
        // The id is computed once from the public half here, so Unwrap can compare ids without
        // touching the private key.
        PublicKeyId = RsaPublicKey.FromRsa(privateKey).Id;
    }

    /// <inheritdoc/>
    public PublicKeyId PublicKeyId { get; }

    /// <inheritdoc/>
    public byte[] Decrypt(ReadOnlySpan<byte> ciphertext)
    {
        // .NET documents RSA instances as not safe for use on multiple threads
        // at once, and a store is shared.
        lock (_gate) return _privateKey.Decrypt(ciphertext, RSAEncryptionPadding.OaepSHA256);
    }
}

/// <summary>
/// What a wrapping key is good for, and who it is good for. This is the
/// binding that stops a wrapped key working on a computer it was not made for.
/// </summary>
/// <remarks>
/// The tenant, account and computer are all checked inside the wrap. The
/// purpose separates the ring's wrapper from per-entry wrappers, so a wrap made
/// for one cannot be opened as the other.
/// </remarks>
public sealed record KeyBinding
{
    /// <summary>
    /// Purpose for a wrapping key's own copy of itself, inside the ring file.
    /// </summary>
    public const string RingKeyPurpose = "key-ring";

    /// <summary>
    /// Purpose for a content key wrapped in a ring entry, so a wrap made there
    /// does not open as either copy of a wrapping key.
    /// </summary>
    public const string RingEntryPurpose = "ring-entry";

    /// <summary>Makes a binding from a purpose, the tenant it is good for, and the computer it is good for.</summary>
    /// <param name="purpose">
    /// What may do the opening, 1 to 64 of a-z 0-9 and hyphen, so a wrap made
    /// for one purpose cannot be opened for another.
    /// </param>
    /// <param name="scope">The tenant, account and computer the wrapping key may be used on.</param>
    /// <param name="subject">
    /// Narrows a purpose within the file below it, or is empty when the purpose
    /// is the whole of what the file holds.
    /// </param>
    public KeyBinding(string purpose, SealScope scope, string subject = "")
    {
        if (!IsPurpose(purpose))
        {
            throw new ArgumentException(
                "A purpose is 1 to 64 of a-z, 0-9 and hyphen.", nameof(purpose));
        }

        ArgumentNullException.ThrowIfNull(subject);
        // Control characters are refused because the hashed text separates fields with newlines; a
        // subject containing "\n" could otherwise mimic a field line.
        if (subject.Length > 256 || subject.Any(char.IsControl) || !SealText.IsWellFormed(subject))
        {
            throw new ArgumentException(
                "A subject is at most 256 characters, with no control character or lone surrogate.",
                nameof(subject));
        }

        Purpose = purpose;
        Scope = scope;
        Subject = subject;
    }

    /// <summary>The wrapping key's own copy of itself.</summary>
    public static KeyBinding RingKey(SealScope scope) => new(RingKeyPurpose, scope);

    /// <summary>A content key wrapped in a ring entry.</summary>
    public static KeyBinding RingEntry(SealScope scope) => new(RingEntryPurpose, scope);

    /// <summary>What may be done with this wrapping key, and so what the wrap is good for.</summary>
    public string Purpose { get; }

    /// <summary>The tenant, account and computer the wrapping key may be used on.</summary>
    public SealScope Scope { get; }

    /// <summary>Narrows the purpose within its file, or is empty.</summary>
    public string Subject { get; }

    /// <summary>
    /// Derives the value that is authenticated. Every field that decides where
    /// a wrap may be opened is inside this.
    /// </summary>
    internal byte[] Hash()
    {
        // The invariant culture and the fixed "D" Guid format keep this text byte-for-byte the
        // same on every computer; any change to the wording or order changes every digest and
        // stops existing wraps from opening.
        var text = string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"Raldalio key binding 1\npurpose: {Purpose}\ntenant: {Scope.TenantId:D}\naccount: {Scope.AccountId:D}\ndevice: {Scope.DeviceId:D}\nsubject: {Subject}");
        // Strict UTF-8 is used so that text which cannot be encoded throws instead of being
        // replaced. The constructor already refuses lone surrogates in the subject.
        return SHA256.HashData(SealText.StrictUtf8.GetBytes(text));
    }

    private static bool IsPurpose(string purpose)
    {
        if (string.IsNullOrEmpty(purpose) || purpose.Length > 64)
        {
            return false;
        }

        foreach (var character in purpose)
        {
            // Only lowercase ASCII letters, digits and hyphen are accepted, so no newline or colon
            // can reach the hashed text through the purpose.
            var valid = character is (>= 'a' and <= 'z') or (>= '0' and <= '9') or '-';
            if (!valid)
            {
                return false;
            }
        }

        return true;
    }
}

/// <summary>
/// A content key wrapped to one grantee's RSA public key. It names the key id,
/// never the master key, and only that grantee's private key opens it.
/// </summary>
public sealed class WrappedKey
{
    /// <summary>The format <see cref="ToBytes"/> writes.</summary>
    public const int FormatVersion = 1;

    private readonly byte[] _ciphertext;

    internal WrappedKey(SealKeyId keyId, PublicKeyId wrappedTo, byte[] ciphertext)
    {
        KeyId = keyId;
        WrappedTo = wrappedTo;
        _ciphertext = ciphertext;
    }

    /// <summary>The content key this wrap carries.</summary>
    public SealKeyId KeyId { get; }

    /// <summary>The public key that may unwrap it.</summary>
    public PublicKeyId WrappedTo { get; }

    /// <summary>The RSA ciphertext, 0 to 65,535 bytes.</summary>
    public ReadOnlyMemory<byte> Ciphertext => _ciphertext;

    /// <summary>The header that comes before the ciphertext.</summary>
    internal const int HeaderSize = 22 + 32 + 2; // magic/version/key id, public key id, ciphertext length

    private static ReadOnlySpan<byte> Magic => "INXK"u8;

    /// <returns>The wrapped key in the format 1 file format.</returns>
    public byte[] ToBytes()
    {
        var bytes = new byte[HeaderSize + _ciphertext.Length];
        var span = bytes.AsSpan();
        Magic.CopyTo(span);
        System.Buffers.Binary.BinaryPrimitives
            .WriteUInt16BigEndian(span[4..], FormatVersion);
        KeyId.WriteTo(span[6..]);
        WrappedTo.WriteTo(span[22..]);
        System.Buffers.Binary.BinaryPrimitives
            .WriteUInt16BigEndian(span[54..], (ushort)_ciphertext.Length);
        _ciphertext.CopyTo(span[HeaderSize..]);
        return bytes;
    }

    /// <summary>Reads a wrapped key, without opening it.</summary>
    public static SealResult<WrappedKey> FromBytes(ReadOnlySpan<byte> bytes)
    {
        if (bytes.Length < 4)
        {
            // A prefix of the magic shorter than four bytes is reported as truncated rather than
            // as foreign data; an empty span also counts as a prefix, so zero bytes read as
            // Truncated.
            return Magic.StartsWith(bytes)
                ? SealResult<WrappedKey>.Fail(SealFailure.Truncated, "the wrapped key ends inside its header")
                : SealResult<WrappedKey>.Fail(SealFailure.NotSealed, "not a wrapped key");
        }

        if (!bytes.StartsWith(Magic))
        {
            return SealResult<WrappedKey>.Fail(SealFailure.NotSealed, "not a wrapped key");
        }

        if (bytes.Length < 6)
        {
            return SealResult<WrappedKey>.Fail(SealFailure.Truncated, "the wrapped key ends inside its header");
        }

        // The version is checked before the rest of the header, so a newer format with a different
        // header size still reports UnknownVersion instead of Truncated.
        var version = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(bytes[4..]);
        if (version != FormatVersion)
        {
            return SealResult<WrappedKey>.Fail(
                SealFailure.UnknownVersion,
                $"the wrapped key is in format {version}, which this build does not read");
        }

        if (bytes.Length < HeaderSize)
        {
            return SealResult<WrappedKey>.Fail(SealFailure.Truncated, "the wrapped key ends inside its header");
        }

        var length = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(bytes[54..]);
        // The length is a ushort, so HeaderSize + length is at most 56 + 65,535 and cannot
        // overflow an int. A stored length of 300 needs exactly 356 bytes in all.
        if (bytes.Length < HeaderSize + length)
        {
            return SealResult<WrappedKey>.Fail(SealFailure.Truncated, "the wrapped key is cut short");
        }

        // Trailing bytes are refused rather than ignored, so each stored wrap has exactly one
        // encoding and nothing can ride along after the ciphertext.
        if (bytes.Length > HeaderSize + length)
        {
            return SealResult<WrappedKey>.Fail(
                SealFailure.Tampered, "the wrapped key is longer than its header says");
        }

        // Slices 6..21 and 22..53 match the offsets ToBytes writes, and the ciphertext is copied
        // out so the result does not depend on the caller's buffer.
        return SealResult<WrappedKey>.Ok(new WrappedKey(
            SealKeyId.FromBytes(bytes.Slice(6, 16)),
            PublicKeyId.FromBytes(bytes.Slice(22, 32)),
            bytes.Slice(HeaderSize).ToArray()));
    }
}

/// <summary>
/// Wrapping a content key to a grantee's RSA public key: RSA-OAEP-SHA256 over
/// a block of version, the key and a binding digest, so a wrap cannot be reused
/// by another device or for another purpose.
/// </summary>
public static class KeyWrap
{
    private const byte BlockVersion = 1;

    private const int BlockSize = 1 // version
        + 32                       // the key
        + 32;                      // the binding digest

    /// <summary>Wraps a content key so only <paramref name="wrapTo"/>'s private half, on the bound device, can open it.</summary>
    public static WrappedKey Wrap(ContentKey key, RsaPublicKey wrapTo, KeyBinding binding)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(wrapTo);
        ArgumentNullException.ThrowIfNull(binding);

        var block = new byte[BlockSize];
        try
        {
            block[0] = BlockVersion;
            // The layout is version at 0, key at 1..32 and binding digest at 33..64, for 65 bytes
            // in all; Unwrap reads the same offsets.
            key.CopyTo(block.AsSpan(1, 32));
            binding.Hash().CopyTo(block.AsSpan(1 + 32));

            using var rsa = wrapTo.CreateRsa();
            return new WrappedKey(
                key.Id,
                wrapTo.Id,
                rsa.Encrypt(block, RSAEncryptionPadding.OaepSHA256));
        }
        finally
        {
            // The block holds the raw content key, so it is zeroed even when encryption throws.
            CryptographicOperations.ZeroMemory(block);
        }
    }

    /// <summary>
    /// Opens a wrapped key using the private half it was wrapped to, checking
    /// the device binding.
    /// </summary>
    /// <returns>
    /// <see cref="SealFailure.WrongKey"/> when <paramref name="unwrapper"/> is
    /// not the grantee the key was wrapped to, <see cref="SealFailure.Tampered"/>
    /// when the key it decrypts is not the one it names, or
    /// <see cref="SealFailure.UnknownVersion"/> /
    /// <see cref="SealFailure.Malformed"/> for a block this build will not read.
    /// </returns>
    public static SealResult<ContentKey> Unwrap(
        WrappedKey wrapped, IKeyUnwrapper unwrapper, KeyBinding expected)
    {
        ArgumentNullException.ThrowIfNull(wrapped);
        ArgumentNullException.ThrowIfNull(unwrapper);
        ArgumentNullException.ThrowIfNull(expected);

        // Comparing ids first gives WrongKey without calling the holder, so a wrap made for
        // another grantee never reaches the private key.
        if (wrapped.WrappedTo != unwrapper.PublicKeyId)
        {
            return SealResult<ContentKey>.Fail(
                SealFailure.WrongKey,
                $"the key is wrapped to {wrapped.WrappedTo}, not to {unwrapper.PublicKeyId}");
        }

        byte[] block;
        try
        {
            block = unwrapper.Decrypt(wrapped.Ciphertext.Span);
        }
        catch (KeyUnwrapException unwrapException)
        {
            // Only the failures the ring's own open reads, which is what the
            // constructor allows: a holder that disagrees about the key, a
            // private key in a format it does not read, a key that is not
            // there, or one it could not reach. Any other cryptographic failure
            // a holder throws is caught below.
            return SealResult<ContentKey>.Fail(
                unwrapException.Failure,
                unwrapException.Failure == SealFailure.Unavailable
                    ? "the private key's holder could not answer for now"
                    : "the private key's holder refused to unwrap the key");
        }
        catch (CryptographicException)
        {
            // A fixed reason: the decryption's own text can name a key, and
            // this must not become a message a caller carries onward.
            return SealResult<ContentKey>.Fail(
                SealFailure.Tampered, "the wrapped key did not decrypt");
        }

        try
        {
            // The size is checked before any index into the block, so a short decryption cannot be
            // read past its end.
            if (block.Length != BlockSize)
            {
                return SealResult<ContentKey>.Fail(
                    SealFailure.Malformed, "the unwrapped block is not the size format 1 writes");
            }

            if (block[0] != BlockVersion)
            {
                return SealResult<ContentKey>.Fail(
                    SealFailure.UnknownVersion,
                    $"the unwrapped block is in version {block[0]}, which this build does not read");
            }

            // The binding digest is compared in fixed time, and before the key is built, so a wrap
            // for another purpose, tenant, account, computer or subject is refused without
            // creating a ContentKey.
            if (!CryptographicOperations.FixedTimeEquals(
                    block.AsSpan(1 + 32), expected.Hash()))
            {
                return SealResult<ContentKey>.Fail(
                    SealFailure.Tampered,
                    "the wrapped key was made for another purpose, tenant, account, computer or subject");
            }

            var key = ContentKey.FromBytes(block.AsSpan(1, 32));
            // The id in the header is not covered by the RSA ciphertext, so it has to be checked
            // against the key actually recovered; a swapped header id shows up here as Tampered.
            if (key.Id != wrapped.KeyId)
            {
                // The key has already been built from the block and holds key material, so it is
                // disposed before the failure is returned.
                key.Dispose();
                return SealResult<ContentKey>.Fail(
                    SealFailure.Tampered, "the wrapped key is not the key its id names");
            }

            return SealResult<ContentKey>.Ok(key);
        }
        finally
        {
            // Runs on every path, including the early failures, so the plaintext block never
            // outlives this call.
            CryptographicOperations.ZeroMemory(block);
        }
    }
}
