namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// The route paths of the device handshake and sync transport (0089, 0097).
/// </summary>
public static class DeviceRoutes
{
    /// <summary>«api/offline/devices» — enrolment (0097).</summary>
    public const string Enrol = "api/offline/devices";

    /// <summary>«api/offline/devices/{deviceId}/challenge» — the nonce step of the handshake (0089 ss4).</summary>
    public static string Challenge(Guid deviceId) => $"api/offline/devices/{deviceId:D}/challenge";

    /// <summary>The check route (0124), as the device request names it.</summary>
    public static string Check(Guid deviceId) => DeviceRequest.CheckPath(deviceId);

    /// <summary>The pin-key route (0089 ss3), as the device request names it.</summary>
    public static string PinKey(Guid deviceId) => DeviceRequest.PinKeyPath(deviceId);

    /// <summary>«api/offline/devices/{deviceId}/sync» — the terms to take (0097, 0123).</summary>
    public static string Sync(Guid deviceId) => $"api/offline/devices/{deviceId:D}/sync";

    /// <summary>«api/offline/devices/{deviceId}/sync/ack» — the device's acknowledgement (0097).</summary>
    public static string SyncAck(Guid deviceId) => $"api/offline/devices/{deviceId:D}/sync/ack";
}

/// <summary>
/// A signer over an <see cref="System.Security.Cryptography.RSA"/> key held in
/// process. Its advertised id is computed from the key.
/// </summary>
public sealed class SoftwareSigner : ISigner
{
    /// <summary>
    /// The signer does not own the RSA key and never disposes it. The lock covers the shared key
    /// object during each signing.
    /// </summary>
    private readonly System.Security.Cryptography.RSA _privateKey;
    private readonly object _gate = new();

    /// <summary>Use an existing private key.</summary>
    public SoftwareSigner(System.Security.Cryptography.RSA privateKey)
    {
        _privateKey = privateKey
            ?? throw new ArgumentNullException(nameof(privateKey));
        // The id is computed once from the key and stays fixed for the signer's life.
        PublicKeyId = RsaPublicKey.FromRsa(privateKey).Id;
    }

    /// <inheritdoc />
    public PublicKeyId PublicKeyId { get; }

    /// <inheritdoc />
    public byte[] SignHash(ReadOnlySpan<byte> sha256Digest)
    {
        // Only a raw SHA-256 digest is accepted. Any other length is refused before the key is
        // touched.
        if (sha256Digest.Length != 32)
            throw new ArgumentException("A SHA-256 digest is 32 bytes.", nameof(sha256Digest));
        lock (_gate)
        {
            // The digest is signed with PSS padding, so verifiers must also check with PSS over
            // SHA-256.
            return _privateKey.SignHash(sha256Digest.ToArray(),
                System.Security.Cryptography.HashAlgorithmName.SHA256,
                System.Security.Cryptography.RSASignaturePadding.Pss);
        }
    }
}
