using System.Security.Cryptography;
using Raldalio.Core.Offline.Sealing;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// <see cref="IKeyUnwrapper"/> that uses the security chip. It implements the
/// contract (and throws) rather than returning what it could not do, because
/// <see cref="KeySealAuthenticator"/> is written to that contract.
/// </summary>
/// <remarks>
/// The chip is asymmetric, so the public key is hydrated through
/// <see cref="RsaPublicKey.FromSubjectPublicKeyInfo"/>; the chip returns the
/// public key as a SubjectPublicKeyInfo DER blob, and the parsed key's id is
/// reported as <see cref="PublicKeyId"/>.
/// </remarks>
public sealed class VaultKeyUnwrapper : IKeyUnwrapper
{
    private readonly IKeyVault _vault;
    private readonly VaultAccount _account;
    private readonly PinSecret _pin;
    private readonly CancellationToken _cancellationToken;

    // Read after Decrypt() has thrown to make the refusal explicit rather than inferring
    // it from whatever shape the unwrapper's exception took.
    private VaultResult _lastRefusal;

    // Observed rather than implied: set only once the chip has unwrapped the key.
    private bool _pinAccepted;

    private VaultKeyUnwrapper(
        IKeyVault vault,
        VaultAccount account,
        PinSecret pin,
        PublicKeyId publicKeyId,
        CancellationToken cancellationToken)
    {
        _vault = vault;
        _account = account;
        _pin = pin;
        _cancellationToken = cancellationToken;
        PublicKeyId = publicKeyId;
    }

    public PublicKeyId PublicKeyId { get; }

    /// <summary>Why the last attempt did not decrypt, when it did not.</summary>
    public VaultResult LastRefusal => Volatile.Read(in _lastRefusal);

    /// <summary>
    /// Whether the chip accepted the PIN and unwrapped the key.
    /// </summary>
    public bool PinAccepted => Volatile.Read(in _pinAccepted);

    /// <summary>
    /// Hydrates the chip's public key. A key it cannot be parsed from is reported as a
    /// failure rather than thrown.
    /// </summary>
    public static async Task<VaultResult<VaultKeyUnwrapper>> CreateAsync(
        IKeyVault vault,
        VaultAccount account,
        PinSecret pin,
        CancellationToken cancellationToken = default)
    {
        // Account is not null-checked here; it is handed to the vault as given.
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(pin);

        VaultResult<byte[]> key = await vault.GetPinPublicKeyAsync(account, cancellationToken)
            .ConfigureAwait(false);
        if (!key.Succeeded)
        {
            // Carries the vault's own error through unchanged, so a caller sees why the chip
            // refused rather than a generic failure.
            return VaultResult<VaultKeyUnwrapper>.From(key);
        }

        if (key.Value is null)
        {
            // A success with no bytes is treated as a failure, so no unwrapper ever exists without
            // a parsed key.
            return VaultResult<VaultKeyUnwrapper>.Fail(VaultError.Failed);
        }

        try
        {
            // Only ArgumentException is caught below; any other exception from parsing propagates
            // out of CreateAsync.
            var publicKey = RsaPublicKey.FromSubjectPublicKeyInfo(key.Value);
            return VaultResult<VaultKeyUnwrapper>.Success(
                new VaultKeyUnwrapper(vault, account, pin, publicKey.Id, cancellationToken));
        }
        catch (ArgumentException)
        {
            return VaultResult<VaultKeyUnwrapper>.Fail(VaultError.Failed);
        }
    }

    public byte[] Decrypt(ReadOnlySpan<byte> ciphertext)
    {
        // Copied because the span cannot be carried into the task below.
        byte[] copy = ciphertext.ToArray();

        // Run on the thread pool and waited for, because the contract is synchronous:
        // it returns the key or throws.
        VaultResult<byte[]> result = Task.Run(
                () => _vault.UnwrapAsync(_account, copy, _pin, _cancellationToken))
            .GetAwaiter().GetResult();

        // A success that carries a null value is treated as a refusal and falls through to the
        // throw.
        byte[]? key = result.Succeeded ? result.Value : null;
        if (key is not null)
        {
            // Set only on the path that returns a key; a later refusal does not clear it.
            Volatile.Write(ref _pinAccepted, true);
            return key;
        }

        // Written before the throw, so a caller catching the exception can read the refusal at
        // once.
        Volatile.Write(ref _lastRefusal, result);

        // A thrown exception rather than a null key, because the contract has no null
        // --- its caller need not check, and must be kept from assuming that it can.
        throw result.Error switch
        {
            VaultError.WrongPin => new KeyUnwrapException(
                SealFailure.WrongPin, "The security chip refused the PIN."),
            VaultError.TpmLockout => new KeyUnwrapException(
                SealFailure.Lockout, "The security chip is pausing PIN checks."),
            VaultError.KeyMissing => new KeyUnwrapException(
                SealFailure.KeyUnavailable, "The PIN key is not on this computer."),
            VaultError.NotDecrypted => new CryptographicException(
                "The wrapped key did not decrypt with the PIN key."),
            _ => new KeyUnwrapException(
                SealFailure.WindowsHelloUnavailable,
                $"The security chip could not unwrap for now ({result.Error})."),
        };
    }
}
