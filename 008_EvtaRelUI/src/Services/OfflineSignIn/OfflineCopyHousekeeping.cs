using Raldalio.Client.Offline;
using Raldalio.Core.Offline.Sealing;
using Raldalio.Core.Replay;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The host's share of the offline copy's own lifecycle: the thirty-day no-Check erase and the
/// expired-release loop. Each erase removes the PIN key from the Vault and the copy from the device;
/// the account then waits for a connection like anyone who never used offline sign-in.
/// </summary>
public sealed class OfflineCopyHousekeeping
{
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly ICopyStore _copies;
    private readonly ICopyMetaStore _meta;
    private readonly IKeyVault _vault;
    private readonly IOfflineCopyEraser _eraser;
    private readonly ILogger<OfflineCopyHousekeeping>? _logger;
    private readonly TimeProvider _clock;

    public OfflineCopyHousekeeping(
        IOfflineEnrolmentStore enrolments,
        ICopyStore copies,
        ICopyMetaStore meta,
        IKeyVault vault,
        IOfflineCopyEraser eraser,
        TimeProvider? clock = null,
        ILogger<OfflineCopyHousekeeping>? logger = null)
    {
        _enrolments = enrolments;
        _copies = copies;
        _meta = meta;
        _vault = vault;
        _eraser = eraser;
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
    }

    /// <summary>
    /// One housekeeping pass for an account. Returns the reason when the copy was released for good,
    /// otherwise null — a pass that only marks the held copy's expiry, or finds nothing for this account,
    /// is a no-op.
    /// </summary>
    public async Task<OfflineEraseReason?> RunAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        try
        {
            var enrolmentRead = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
            // A read failure comes back as not found here too, so an unreadable enrolment skips
            // the pass instead of erasing.
            if (!enrolmentRead.Found)
            {
                return null; // this account never had a copy on this device
            }
            var enrolment = enrolmentRead.Value;

            var status = await _copies.StatusAsync(account, cancellationToken).ConfigureAwait(false);
            // Only a committed copy counts as held; generation zero leaves nothing to release.
            var heldWitness = status.CommittedGeneration > 0 ? status.Meta : null;

            var deviceNow = _clock.GetUtcNow().UtcDateTime;
            var vaultAccount = new VaultAccount(account.TenantId, account.AccountId);

            // ① thirty days without a Check: erased when a committed copy is still held, or when the
            // Vault still answers for the PIN key.
            if (SittingRules.NoCheckFor30Days(enrolment, status.Meta, deviceNow)
                && (heldWitness is not null
                    || (await _vault.GetPinPublicKeyAsync(vaultAccount, cancellationToken).ConfigureAwait(false)).Succeeded))
            {
                // The thirty-day rule is tried first and wins over the expiry path, so an account
                // matching both is erased as NoDeviceCheck.
                return await EraseAsync(vaultAccount, OfflineEraseReason.NoDeviceCheck, cancellationToken)
                    .ConfigureAwait(false);
            }

            // ② the expired-release loop. Marker first, so the grace runs AT LEAST the stated window.
            if (heldWitness is null || !SittingRules.OwnValidityPassed(heldWitness, deviceNow))
            {
                return null; // nothing held to release, or the window has not passed yet
            }

            // The marker is written once: the update keeps a timestamp another pass has already
            // set, so the grace is never restarted.
            if (heldWitness.ExpiredSeenAtUtc is null)
            {
                if (await _meta.UpdateAsync(
                    account,
                    current => current.ExpiredSeenAtUtc is not null
                        ? current
                        : current with { ExpiredSeenAtUtc = deviceNow },
                    cancellationToken).ConfigureAwait(false) is { } markedWitness)
                {
                    // When the update returns nothing the in-memory witness stays unmarked, and
                    // ExpiryErasesNow then decides from an unset marker.
                    heldWitness = markedWitness;
                }
            }

            // On the pass that sets the marker the grace has only just begun, so erasing comes at
            // least one later pass after the copy expires.
            if (!SittingRules.ExpiryErasesNow(heldWitness, deviceNow))
            {
                return null; // the grace has not run out yet — a later pass erases in time
            }

            return await EraseAsync(vaultAccount, OfflineEraseReason.Expired, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // A housekeeping pass never takes the caller down — and never logs the account, a copy's
            // path or its contents (the type name is all that leaves the exception).
            _logger?.LogWarning(
                "The offline copy's housekeeping failed ({Exception}); it runs again at the next check",
                exception.GetType().Name);
            // Cancellation is left to propagate; every other failure becomes null, the same result
            // as a pass with nothing to do.
            return null;
        }
    }

    private async Task<OfflineEraseReason?> EraseAsync(
        VaultAccount account, OfflineEraseReason reason, CancellationToken cancellationToken)
    {
        // Both halves are attempted — the PIN key in the Vault and the copy on the device; what did not
        // finish is left for a later pass.
        var key = await _vault.DeletePinKeyAsync(account, cancellationToken).ConfigureAwait(false);
        // The copy is erased even when deleting the key failed; each half is independent and a
        // later pass retries whatever is left.
        var copy = await _eraser.EraseCopyAsync(account, reason, cancellationToken).ConfigureAwait(false);

        // Only a full erase reports the reason; a partial one returns null, so callers never treat
        // half-erased state as released.
        if (key.Succeeded && copy)
        {
            _logger?.LogInformation(
                "The offline copy and the PIN key were erased ({Reason}); held work is kept", reason);
            return reason;
        }

        _logger?.LogWarning(
            "The erase of the offline copy ({Reason}) did not finish (PIN key deleted: {Key}, copy erased: {Copy}); it runs again",
            reason, key.Succeeded, copy);
        return null;
    }
}
