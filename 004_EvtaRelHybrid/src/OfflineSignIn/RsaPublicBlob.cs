/*
 * Checks the blob's magic and lengths, takes the exponent and then the modulus that follow the
 * header, loads them into an RSA key and exports its SubjectPublicKeyInfo; malformed input or a
 * rejected key gives null.
 */
using System;
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// Converts a bare <c>BCRYPT_RSAKEY_BLOB</c> public key into its
/// SubjectPublicKeyInfo encoding.
/// </summary>
internal static class RsaPublicBlob
{
    /// <summary>BCRYPT_RSAPUBLIC_MAGIC ("RSA1").</summary>
    public const uint Magic = 0x31415352;
    /// <summary>
    /// Six little-endian 32-bit fields: magic, bit length, exponent length (offset 8), modulus
    /// length (offset 12) and two prime lengths.
    /// </summary>
    private const int HeaderLength = 24;

    public static byte[]? ToSubjectPublicKeyInfo(ReadOnlySpan<byte> blob)
    {
        if (blob.Length < HeaderLength || BinaryPrimitives.ReadUInt32LittleEndian(blob) != Magic)
        {
            return null;
        }
        var exponentLength = BinaryPrimitives.ReadInt32LittleEndian(blob[8..]);
        var modulusLength = BinaryPrimitives.ReadInt32LittleEndian(blob[12..]);

        // The sum is taken in long so two large lengths cannot wrap around to a small int and pass
        // the bounds check.
        if (exponentLength <= 0 || modulusLength <= 0 || HeaderLength + (long)exponentLength + modulusLength > blob.Length)
        {
            return null;
        }
        try
        {
            using var rsa = RSA.Create();
            rsa.ImportParameters(new RSAParameters
            {
                Exponent = blob.Slice(HeaderLength, exponentLength).ToArray(),
                Modulus = blob.Slice(HeaderLength + exponentLength, modulusLength).ToArray(),
            });
            return rsa.ExportSubjectPublicKeyInfo();
        }
        catch (CryptographicException)
        {
            return null;
        }
    }
}
