using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

using Microsoft.Extensions.Logging;

using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// Keeps secret keys inside the TPM. A TPM is a chip built into the computer that
/// keeps secrets, like a key, and does not give them up.
/// </summary>
/// <remarks>
/// There is no software fallback.
/// </remarks>
internal sealed class TpmKeyVault : IKeyVault
{
    private const int KeyBits = 2048;
    private const int Sha256Length = 32;
    private const int AnswerBuffer = 512;

    private readonly ILogger<TpmKeyVault> _logger;
    private readonly string _prefix;
    private readonly TimeProvider _clock;
    private readonly TpmCallGate _gate;

    /// <summary>Makes a vault over the real TPM.</summary>
    public TpmKeyVault(ILogger<TpmKeyVault> logger) : this(logger, "EvtaRel.Offline.", TimeProvider.System) { }

    internal TpmKeyVault(ILogger<TpmKeyVault> logger, string keyNamePrefix, TimeProvider clock)
    {
        _logger = logger;
        _prefix = keyNamePrefix;
        _clock = clock;
        // The gate runs each TPM call under the time limit and is handed the PIN bytes to dispose
        // of.
        _gate = new(logger, OperationLimit);
    }

    #region Device key — no PIN

    public Task<VaultResult<byte[]>> EnsureDeviceKeyAsync(CancellationToken cancellationToken = default)
        => RunAsync("make the device key", () =>
        {
            var name = TpmKeyNames.Device(_prefix);
            return EnsureDeviceKey(
                prove: () => ProvenDeviceKey(name),
                create: replace => Create(name, 2, null, replace));
        }, cancellationToken);

    public Task<VaultResult<byte[]>> GetDevicePublicKeyAsync(CancellationToken cancellationToken = default)
        => RunAsync("read the device key", () => PublicKeyOf(TpmKeyNames.Device(_prefix)), cancellationToken);

    public Task<VaultResult<byte[]>> SignWithDeviceKeyAsync(byte[] data, CancellationToken cancellationToken = default)
        => RunAsync("sign with the device key", () =>
        {
            var hash = SHA256.HashData(data);
            return WithKey(TpmKeyNames.Device(_prefix), "sign", key => Sign(key, hash));
        }, cancellationToken);

    public Task<VaultResult<byte[]>> SignDigestWithDeviceKeyAsync(byte[] sha256Digest, CancellationToken cancellationToken = default)
    {
        if (sha256Digest is null || sha256Digest.Length != Sha256Length)
        {
            // Anything else is not a SHA-256 digest.
            return Task.FromResult(VaultResult<byte[]>.Fail(VaultError.Failed));
        }

        // The digest is copied before the work is queued, so a caller changing its array
        // afterwards cannot alter what gets signed.
        var digest = sha256Digest.ToArray();
        return RunAsync("sign with the device key", () => WithKey(
            TpmKeyNames.Device(_prefix), "sign", key => Sign(key, digest)), cancellationToken);
    }

    public Task<VaultResult> DeleteDeviceKeyAsync(CancellationToken cancellationToken = default)
        => _gate.RunAsync("delete the device key", () => Delete(TpmKeyNames.Device(_prefix)), null, cancellationToken);

    /// <summary>
    /// Makes sure the device key signs for its own public key.
    /// </summary>
    /// <remarks>
    /// The key is proven first. When it is unavailable, a new key is made without
    /// replacing one; when a key exists under the name after all, it is proven
    /// again and redone only when that proof fails too.
    /// </remarks>
    internal static VaultResult<byte[]> EnsureDeviceKey(Func<VaultResult<byte[]>> prove, Func<bool, VaultResult<byte[]>> create)
    {
        var result = prove();
        if (result.Error != VaultError.KeyUnavailable)
        {
            return result;
        }

        // The create is first tried without overwriting, so two callers racing to make the key
        // cannot wipe one another's key out.
        result = create(false);
        // Only this Windows code leads to a second proof; every other result of the create,
        // success or failure, is the answer.
        if (result.WindowsCode != -2146893809)
        {
            return result;
        }

        // A key exists under the name; its proof is the answer.
        result = prove();
        if (result.Error != VaultError.KeyUnavailable)
        {
            return result;
        }

        // Whatever signs for the name in this TPM is not the device key, so it is
        // redone.
        return create(true);
    }

    /// <summary>
    /// True only when <paramref name="signature"/> is a checked signature over
    /// <paramref name="hash"/> with <paramref name="subjectPublicKeyInfo"/> — a key
    /// can sign fine and still not be the one its name says.
    /// </summary>
    internal static bool SignatureMatches(byte[] subjectPublicKeyInfo, byte[] hash, byte[] signature)
    {
        try
        {
            using var key = RSA.Create();
            key.ImportSubjectPublicKeyInfo(subjectPublicKeyInfo, out _);
            return key.VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        }
        catch (CryptographicException)
        {
            // Does not import as a public key.
            return false;
        }
    }

    /// <summary>
    /// Reads the device key and checks it signs for the public key it reports.
    /// </summary>
    private VaultResult<byte[]> ProvenDeviceKey(string name)
        => WithKey(name, "read the device key", key =>
        {
            var publicKey = PublicKey(key);
            if (!publicKey.Succeeded)
            {
                return publicKey;
            }

            // The text is fixed, so every proof signs one known digest, and a signature over it
            // can be checked against the public key the chip reports.
            var proof = SHA256.HashData("EvtaRel.Offline.DeviceKeyProof.v1"u8);
            var signature = Sign(key, proof);
            if (!signature.Succeeded)
            {
                return signature;
            }

            // A signature that checks out links this handle to the exported public key; if it does
            // not, the result is KeyUnavailable, which makes EnsureDeviceKey make the key again.
            if (SignatureMatches(publicKey.Value!, proof, signature.Value!))
            {
                return publicKey;
            }

            _logger.LogWarning("The device key's signature does not match its public key; a new device key is made");
            return VaultResult<byte[]>.Fail(VaultError.KeyUnavailable);
        });

    private VaultResult<byte[]> Sign(NCryptHandle key, byte[] hash)
    {
        var padding = new NCrypt.PssPaddingInfo
        {
            AlgorithmId = NCrypt.Sha256,
            SaltLength = Sha256Length,
        };

        // Fits any RSA signature up to 4096 bits, since a 2048-bit key makes a 256-byte signature.
        var signature = new byte[AnswerBuffer];
        // The last argument is the flag that picks PSS padding; the salt length equals the SHA-256
        // length, 32 bytes, the same as VerifyHash expects in SignatureMatches.
        var status = NCrypt.NCryptSignHash(key, ref padding, hash, hash.Length, signature, signature.Length, out var written, 72);
        if (status != WinStatus.Success)
        {
            return Failure<byte[]>("sign", status);
        }

        // A signature that came back empty or as all zeros is no signature.
        if (written <= 0 || written > signature.Length || signature.AsSpan(0, written).IndexOfAnyExcept((byte)0) < 0)
        {
            return Failure<byte[]>("sign", 1076429859);
        }

        return VaultResult<byte[]>.Success(signature[..written]);
    }

    #endregion

    #region PIN key — RSA 2048 minimum

    public Task<VaultResult<byte[]>> CreatePinKeyAsync(VaultAccount account, PinSecret pin, CancellationToken cancellationToken = default)
    {
        var pinBytes = CopyPin(pin);
        if (pinBytes is null)
        {
            // The PIN was disposed already.
            return Task.FromResult(VaultResult<byte[]>.Fail(VaultError.Failed));
        }

        // A PIN under five digits makes no key.
        if ((pinBytes.Length / 2) - 1 < 5)
        {
            // The copy is wiped here because the gate that wipes it on the normal path is never
            // reached.
            CryptographicOperations.ZeroMemory(pinBytes);
            return Task.FromResult(VaultResult<byte[]>.Fail(VaultError.Failed));
        }

        return RunAsync("make the PIN key", () =>
            Create(TpmKeyNames.Pin(_prefix, account), 1, pinBytes, true), pinBytes, cancellationToken);
    }

    public Task<VaultResult<byte[]>> GetPinPublicKeyAsync(VaultAccount account, CancellationToken cancellationToken = default)
        => RunAsync("read the PIN key", () => PublicKeyOf(TpmKeyNames.Pin(_prefix, account)), cancellationToken);

    public Task<VaultResult<byte[]>> UnwrapAsync(VaultAccount account, byte[] ciphertext, PinSecret pin, CancellationToken cancellationToken = default)
    {
        if (ciphertext is null)
        {
            return Task.FromResult(VaultResult<byte[]>.Fail(VaultError.InvalidData));
        }

        // The ciphertext is copied so later changes to the caller's array do not reach the queued
        // decrypt.
        var input = ciphertext.ToArray();
        var pinBytes = CopyPin(pin);
        if (pinBytes is null)
        {
            return Task.FromResult(VaultResult<byte[]>.Fail(VaultError.Failed));
        }

        return RunAsync(
            "unwrap with the PIN key",
            () => WithKey(TpmKeyNames.Pin(_prefix, account), "unwrap", key =>
        {
            // The TPM checks the PIN itself.
            var status = NCrypt.NCryptSetProperty(key, "SmartCardPin", pinBytes, pinBytes.Length, 64);
            if (status != WinStatus.Success)
            {
                return Failure<byte[]>("unwrap", status);
            }

            var padding = new NCrypt.OaepPaddingInfo { AlgorithmId = NCrypt.Sha256, Label = nint.Zero, LabelLength = 0 };
            // Pinned, so the GC never moves the plaintext and leaves a copy behind that ZeroMemory
            // cannot reach.
            var plaintext = GC.AllocateArray<byte>(AnswerBuffer, pinned: true);
            try
            {
                // Only the returned count of bytes is read, and the buffer is wiped
                // on every path.
                status = NCrypt.NCryptDecrypt(key, input, input.Length, ref padding, plaintext, plaintext.Length,
                    out var written, 68);
                if (status != WinStatus.Success)
                {
                    // Decrypt statuses have their own mapping, which is how a wrong PIN or a
                    // lockout can be told apart from other failures.
                    return Failure<byte[]>("unwrap", status, TpmErrors.MapDecrypt(status));
                }

                if (written <= 0 || written > plaintext.Length)
                {
                    return Failure<byte[]>("unwrap", -2146893785, VaultError.InvalidData);
                }

                // The answer is pinned too; once it is returned, wiping it is up to the caller.
                var answer = GC.AllocateArray<byte>(written, pinned: true);
                plaintext.AsSpan(0, written).CopyTo(answer);
                return VaultResult<byte[]>.Success(answer);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(plaintext);
            }
        }), pinBytes, cancellationToken);
    }

    public Task<VaultResult> DeletePinKeyAsync(VaultAccount account, CancellationToken cancellationToken = default)
        => _gate.RunAsync("delete the PIN key", () => Delete(TpmKeyNames.Pin(_prefix, account)), null, cancellationToken);

    #endregion

    #region Keys

    private VaultResult<byte[]> Create(string name, int usage, byte[]? pin, bool replace)
    {
        var status = NCrypt.NCryptOpenStorageProvider(out var provider, "Microsoft Platform Crypto Provider", NCrypt.NoFlags);
        using (provider)
        {
            if (status != WinStatus.Success)
            {
                return Failure<byte[]>("open the provider", status);
            }

            status = NCrypt.NCryptCreatePersistedKey(provider, out var key, "RSA", name, NCrypt.NoFlags,
                replace ? 128 : NCrypt.NoFlags);
            using (key)
            {
                if (status != WinStatus.Success)
                {
                    return Failure<byte[]>("make a key", status);
                }

                status = NCrypt.SetDword(key, "Length", KeyBits, NCrypt.NoFlags);
                if (status != WinStatus.Success)
                {
                    return Failure<byte[]>("size a key", status);
                }

                // The usage the caller passes limits what the key may do; the device key asks for
                // 2 and the PIN key for 1.
                status = NCrypt.SetDword(key, "Key Usage", usage, NCrypt.NoFlags);
                if (status != WinStatus.Success)
                {
                    return Failure<byte[]>("limit a key's use", status);
                }

                // Never leaves the TPM.
                status = NCrypt.SetDword(key, "Export Policy", 0, NCrypt.NoFlags);
                // Two statuses, the not-supported and invalid-parameter kinds, are let through, so
                // the key is still made when the provider refuses this property.
                if (status != WinStatus.Success && status != -2146893783 && status != -2146893785)
                {
                    return Failure<byte[]>("forbid a key's export", status);
                }

                if (pin is not null)
                {
                    // The PIN has to be set before finalising, since that is when it becomes bound
                    // to the key.
                    status = NCrypt.NCryptSetProperty(key, "SmartCardPin", pin, pin.Length, NCrypt.NoFlags);
                    if (status != WinStatus.Success)
                    {
                        return Failure<byte[]>("set a key's PIN", status);
                    }
                }

                status = NCrypt.NCryptFinalizeKey(key, 64);
                if (status != WinStatus.Success)
                {
                    return Failure<byte[]>("finish a key", status);
                }

                return PublicKey(key);
            }
        }
    }

    private VaultResult<byte[]> PublicKeyOf(string name)
        => WithKey(name, "read a public key", PublicKey);

    private VaultResult<byte[]> PublicKey(NCryptHandle key)
    {
        // The first call, with no buffer, only asks for the size; the second one fills a buffer of
        // that size.
        var status = NCrypt.NCryptExportKey(key, nint.Zero, "RSAPUBLICBLOB", nint.Zero, null, 0, out var needed, 64);
        if (status != WinStatus.Success)
        {
            return Failure<byte[]>("read a public key", status);
        }

        var blob = new byte[needed];
        status = NCrypt.NCryptExportKey(key, nint.Zero, "RSAPUBLICBLOB", nint.Zero, blob, blob.Length, out var written,
            64);
        if (status != WinStatus.Success)
        {
            return Failure<byte[]>("read a public key", status);
        }

        // The length is capped at the buffer, so a written count beyond it cannot run past the
        // end.
        var spki = RsaPublicBlob.ToSubjectPublicKeyInfo(blob.AsSpan(0, Math.Min(written, blob.Length)));
        return spki is null
            ? Failure<byte[]>("read a public key", -2146893785)
            : VaultResult<byte[]>.Success(spki);
    }

    /// <remarks>
    /// Already gone is the goal rather than a failure.
    /// </remarks>
    private VaultResult Delete(string name)
    {
        var status = NCrypt.NCryptOpenStorageProvider(out var provider, "Microsoft Platform Crypto Provider", NCrypt.NoFlags);
        using (provider)
        {
            if (status != WinStatus.Success)
            {
                return NotDeleted("open the provider", status);
            }

            status = NCrypt.NCryptOpenKey(provider, out var key, name, NCrypt.NoFlags, 64);
            using (key)
            {
                // An absent key counts as deleted, so a delete can be repeated.
                if (TpmErrors.IsAbsent(status))
                {
                    return VaultResult.Ok;
                }

                if (status != WinStatus.Success)
                {
                    return NotDeleted("open a key to delete it", status);
                }

                status = NCrypt.DeleteKey(key, 64);
                return status == WinStatus.Success ? VaultResult.Ok : NotDeleted("delete a key", status);
            }
        }
    }

    /// <summary>
    /// Keeps "key unavailable" out of a delete's answer.
    /// </summary>
    /// <remarks>
    /// A TPM that cannot be used must not read as a key that is gone, so that case
    /// is reported as a plain failure.
    /// </remarks>
    private VaultResult NotDeleted(string step, int status)
    {
        var result = Failure<byte[]>(step, status);
        return result.Error == VaultError.KeyUnavailable
            ? VaultResult.Fail(VaultError.Failed, status)
            : result;
    }

    /// <summary>
    /// Opens a key by name and hands it to <paramref name="use"/>; a missing key is
    /// reported as unavailable.
    /// </summary>
    private VaultResult<byte[]> WithKey(string name, string step, Func<NCryptHandle, VaultResult<byte[]>> use)
    {
        var status = NCrypt.NCryptOpenStorageProvider(out var provider, "Microsoft Platform Crypto Provider", NCrypt.NoFlags);
        using (provider)
        {
            if (status != WinStatus.Success)
            {
                return Failure<byte[]>("open the provider", status);
            }

            status = NCrypt.NCryptOpenKey(provider, out var key, name, NCrypt.NoFlags, 64);
            using (key)
            {
                // A key that is not there and a key that exists but cannot be used
                // are different problems.
                if (status == -2146893807 || TpmErrors.Map(status) == VaultError.KeyUnavailable)
                {
                    return VaultResult<byte[]>.Fail(VaultError.KeyUnavailable, status);
                }

                if (status != WinStatus.Success)
                {
                    return Failure<byte[]>(step, status);
                }

                return use(key);
            }
        }
    }

    /// <summary>Makes a key's PIN: UTF-16 digits followed by a terminating null.</summary>
    internal static byte[]? CopyPin(PinSecret pin)
    {
        try
        {
            var digits = pin.Digits;
            // One char more than the digits holds the terminating null; the array starts zeroed,
            // so that slot stays 0.
            var bytes = GC.AllocateArray<byte>((digits.Length + 1) * sizeof(char), pinned: true);
            Encoding.Unicode.GetBytes(digits, bytes);
            return bytes;
        }
        catch (ObjectDisposedException)
        {
            return null;
        }
    }

    #endregion

    private VaultResult<T> Failure<T>(string step, int status)
        => Failure<T>(step, status, TpmErrors.Map(status));

    private VaultResult<T> Failure<T>(string step, int status, VaultError error)
    {
        // Anything unmapped is a plain failure.
        if (error == VaultError.None)
        {
            error = VaultError.Failed;
        }

        // When the window in front of the next attempt is known, it is part of the
        // answer.
        DateTimeOffset? retryAt = error == VaultError.LockedOut
            ? TpmLockout.RetryAt(_clock)
            : null;

        // A refused PIN is not a broken vault, so it is logged as information.
        if (error == VaultError.PinRejected)
        {
            _logger.LogInformation("The TPM refused the PIN ({Step})", step);
        }
        else
        {
            _logger.LogWarning("The TPM vault could not {Step}: {Error}, status 0x{Status:X8}", step, error, status);
        }

        return VaultResult<T>.Fail(error, status, retryAt);
    }

    private Task<VaultResult<byte[]>> RunAsync(string operation, Func<VaultResult<byte[]>> work, CancellationToken cancellationToken)
        => RunAsync(operation, work, null, cancellationToken);

    internal async Task<VaultResult<byte[]>> RunAsync(string operation, Func<VaultResult<byte[]>> work, byte[]? secret,
        CancellationToken cancellationToken)
    {
        var result = await _gate.RunAsync(operation, work, secret, cancellationToken).ConfigureAwait(false);
        // Results from the gate that are not typed are converted, so callers always get a byte
        // result back.
        return result as VaultResult<byte[]> ?? VaultResult<byte[]>.From(result);
    }

    /// <summary>
    /// The gate stops waiting after two minutes.
    /// </summary>
    private static readonly TimeSpan OperationLimit = TimeSpan.FromMinutes(2);
}
