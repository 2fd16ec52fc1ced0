using System.Security.Cryptography;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// An RSA public key a receiver verifies signatures with. Held as the SPKI
/// DER bytes the runtime exports for it, identified by their SHA‑256.
///
/// .NET's RSA instances are not thread‑safe, so <see cref="CreateRsa"/>
/// hands out a new instance per verification call instead of sharing one.
/// </summary>
public sealed class RsaPublicKey
{
    /// <summary>The smallest key size accepted.</summary>
    public const int MinimumBits = 2048;

    /// <summary>The largest key size accepted.</summary>
    public const int MaximumBits = 4096;

    /// <summary>
    /// Never handed out as a mutable array; SubjectPublicKeyInfo exposes it read‑only, so Id stays
    /// the hash of these exact bytes.
    /// </summary>
    private readonly byte[] _subjectPublicKeyInfo;

    private RsaPublicKey(byte[] subjectPublicKeyInfo, int keySizeInBits)
    {
        _subjectPublicKeyInfo = subjectPublicKeyInfo;
        KeySizeInBits = keySizeInBits;
        // Hashed from the re‑exported DER, so two encodings of the same key that import alike get
        // one id.
        Id = PublicKeyId.FromBytes(SHA256.HashData(subjectPublicKeyInfo));
    }

    /// <summary>SHA‑256 of the SPKI DER bytes — the key's id.</summary>
    public PublicKeyId Id { get; }

    public int KeySizeInBits { get; }

    /// <summary>The key as SPKI DER, as exported when this instance was made.</summary>
    public ReadOnlyMemory<byte> SubjectPublicKeyInfo => _subjectPublicKeyInfo;

    /// <summary>
    /// From SPKI DER bytes. Strict: 2048 to 4096 bits, and no bytes left
    /// behind after the key.
    /// </summary>
    public static RsaPublicKey FromSubjectPublicKeyInfo(ReadOnlySpan<byte> subjectPublicKeyInfo)
    {
        using var rsa = RSA.Create();
        try
        {
            // Any import failure becomes an ArgumentException; a bytesRead mismatch throws
            // ArgumentException directly.
            rsa.ImportSubjectPublicKeyInfo(subjectPublicKeyInfo, out var bytesRead);
            if (bytesRead != subjectPublicKeyInfo.Length)
            {
                throw new ArgumentException("Bytes follow the public key.", nameof(subjectPublicKeyInfo));
            }
        }
        catch (CryptographicException ex)
        {
            throw new ArgumentException("Not an RSA public key.", nameof(subjectPublicKeyInfo), ex);
        }
        return FromRsa(rsa);
    }

    public static RsaPublicKey FromRsa(RSA rsa)
    {
        ArgumentNullException.ThrowIfNull(rsa);
        if (rsa.KeySize is < MinimumBits or > MaximumBits)
        {
            throw new ArgumentException($"An RSA key here is {MinimumBits} to {MaximumBits} bits; this one is {rsa.KeySize}.", nameof(rsa));
        }
        // The exported DER, not the caller's input, is stored and hashed.
        return new RsaPublicKey(rsa.ExportSubjectPublicKeyInfo(), rsa.KeySize);
    }

    /// <summary>
    /// A fresh RSA instance with this public half loaded, for one
    /// verification. Caller disposes.
    /// </summary>
    internal RSA CreateRsa()
    {
        var rsa = RSA.Create();
        // These bytes came from the runtime's own export, so the bytes‑read count is not checked
        // again.
        rsa.ImportSubjectPublicKeyInfo(_subjectPublicKeyInfo, out _);
        return rsa;
    }
}
