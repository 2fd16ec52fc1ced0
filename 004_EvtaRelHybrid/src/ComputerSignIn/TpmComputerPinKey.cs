using EvtaRel.Hybrid.OfflineSignIn;
using EvtaRel.UI.Services.ComputerSignIn;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.ComputerSignIn;

/// <summary>
/// The software PIN's key, held with the TPM. If the TPM isn't ready, the dialog doesn't
/// offer the software PIN.
/// </summary>
/// <remarks>
/// Its own key, under its own prefix, held apart from the one offline sign-in signs with.
/// </remarks>
internal sealed class TpmComputerPinKey : IComputerPinKey
{
    /// <summary>
    /// Kept apart from the offline sign-in key's prefix, so this PIN key and that one never share a
    /// name in the vault.
    /// </summary>
    private const string Prefix = "EvtaRel.SignIn.";

    private readonly Hybrid.OfflineSignIn.TpmKeyVault _vault;
    /// <summary>
    /// Read once, on first use; a TPM that becomes ready later isn't seen until a new instance is
    /// made.
    /// </summary>
    private readonly Lazy<bool> _ready = new(
        () => TpmPresence.Read().State == TpmState.Ready);

    public TpmComputerPinKey(ILogger<Hybrid.OfflineSignIn.TpmKeyVault> logger)
    {
        _vault = new Hybrid.OfflineSignIn.TpmKeyVault(logger, Prefix, TimeProvider.System);
    }

    /// <summary>Whether the TPM is ready to hold one — not whether a key is already made.</summary>
    public bool IsAvailable => _ready.Value;

    public async Task<byte[]?> EnsurePublicKeyAsync(CancellationToken cancellationToken = default)
    {
        VaultResult<byte[]> public_ = await _vault.EnsureDeviceKeyAsync(cancellationToken);
        // Any failure of the vault comes back as null, so callers see only a key or no key.
        return public_.Succeeded ? public_.Value : null;
    }

    public async Task<byte[]?> SignDigestAsync(byte[] sha256Digest,
        CancellationToken cancellationToken = default)
    {
        VaultResult<byte[]> signature = await _vault.SignDigestWithDeviceKeyAsync(
            sha256Digest, cancellationToken);
        // A null here covers every vault failure; the reason is not passed on.
        return signature.Succeeded ? signature.Value : null;
    }
}
