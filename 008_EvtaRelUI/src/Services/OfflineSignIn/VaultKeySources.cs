using Raldalio.Client.Offline;
using Raldalio.Core.Offline.Sealing;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The account's PIN key as the vault holds it; none (sign with the device key alone) when the
/// vault has no key for the account or cannot read it.
/// </summary>
public sealed class VaultPinKeySource(IKeyVault vault) : IPinKeySource
{
    public async Task<RsaPublicKey?> CurrentAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        var key = await vault.GetPinPublicKeyAsync(new VaultAccount(account.TenantId, account.AccountId), cancellationToken)
            .ConfigureAwait(false);
        return key.Succeeded && key.Value is { } bytes ? RsaPublicKey.FromSubjectPublicKeyInfo(bytes) : null;
    }
}

/// <summary>
/// The device key the vault holds, as a signer; none when the vault has no device key or cannot
/// read it.
/// </summary>
public sealed class VaultDeviceSignerSource(IKeyVault vault) : IDeviceSignerSource
{
    public async Task<ISigner?> CurrentAsync(CancellationToken cancellationToken = default)
    {
        var key = await vault.GetDevicePublicKeyAsync(cancellationToken).ConfigureAwait(false);
        return key.Succeeded && key.Value is { } bytes
            ? new VaultSigner(vault, RsaPublicKey.FromSubjectPublicKeyInfo(bytes).Id)
            : null;
    }

    private sealed class VaultSigner(IKeyVault vault, PublicKeyId id) : ISigner
    {
        public PublicKeyId PublicKeyId => id;

        public byte[] SignHash(ReadOnlySpan<byte> sha256Digest)
        {
            var signed = vault.SignDigestWithDeviceKeyAsync(sha256Digest.ToArray()).GetAwaiter().GetResult();
            return signed.Succeeded && signed.Value is { } signature
                ? signature
                : throw new InvalidOperationException($"The device key did not sign ({signed.Error}).");
        }
    }
}
