using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core;

/// <summary>
/// The proof a phone answers with its biometric-bound key: an RSA signature over a nonce the server issued
/// and the instant it was signed. What is signed is built in one place (<see cref="ToSign"/>) so the phone's
/// side and the server's cannot drift apart.
/// </summary>
public static class PhoneBiometricProof
{
    /// <summary>
    /// What the phone signs, and what the server verifies: the purpose, the phone, a nonce the server
    /// issued, and the instant it was signed.
    /// </summary>
    public static byte[] ToSign(Guid phoneId, string nonce, string signedAt) =>
        Encoding.UTF8.GetBytes($"{Purpose}\n{phoneId:D}\n{nonce}\n{signedAt}");

    /// <summary>The versioned purpose at the head of every signed message.</summary>
    public const string Purpose = "RALDALIO-PHONE-BIOMETRIC-V1";

    /// <summary>
    /// Verify a signature, answering false for anything that cannot be one rather than throwing — a bad
    /// key, bad base64 and a wrong-length signature are all "not proved", and the caller does not need to
    /// know which.
    /// </summary>
    /// <remarks>
    /// <para>The phone signs with RSA-PSS over SHA-256, so this verifies with <c>RSASignaturePadding.Pss</c>,
    /// stated outright rather than left to a default.</para>
    /// </remarks>
    public static bool Verify(string publicKeySpkiBase64, Guid phoneId, string nonce, string signedAt, string signatureBase64)
    {
        // Cheap checks come before any parsing. The length cap stops very large base64 from being
        // decoded.
        if (string.IsNullOrWhiteSpace(publicKeySpkiBase64)
         || string.IsNullOrWhiteSpace(signatureBase64)
         || string.IsNullOrEmpty(nonce)
         || string.IsNullOrEmpty(signedAt)
         || signatureBase64.Length > 2048) // far longer than any real signature
            return false;

        // Failure to import the key or decode base64 falls into the catch and returns false, so no
        // caller has to handle those exceptions.
        try
        {
            using var rsa = RSA.Create();
            // The key must be SubjectPublicKeyInfo DER; any other encoding fails the import and
            // returns false.
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKeySpkiBase64), out _);
            // The bytes are rebuilt from the same ToSign the phone uses; a change to ToSign's
            // format or Purpose needs the phone changed too.
            return rsa.VerifyData(
                ToSign(phoneId, nonce, signedAt),
                Convert.FromBase64String(signatureBase64),
                HashAlgorithmName.SHA256,
                RSASignaturePadding.Pss);
        }
        catch (Exception e) when (e is FormatException or CryptographicException or ArgumentException)
        {
            return false;
        }
    }
}
