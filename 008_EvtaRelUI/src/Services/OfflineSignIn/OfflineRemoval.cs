using Raldalio.Client.Offline;
using Raldalio.Core.Offline;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Removing a computer from being part of an account: deleting the PIN key and erasing the copy.
///
/// <para>
/// Both must have succeeded before this computer's enrolment is removed. If either did not, the
/// enrolment is kept so the removal can be run again.
/// </para>
/// </summary>
public sealed class OfflineRemoval
{
    private IKeyVault _vault;
    private IOfflineCopyEraser _eraser;
    private IOfflineEnrolmentStore _enrolments;
    private ILogger<OfflineRemoval>? _logger;

    public OfflineRemoval(IKeyVault vault, IOfflineCopyEraser eraser, IOfflineEnrolmentStore enrolments, ILogger<OfflineRemoval>? logger = null)
    {
        _vault = vault;
        _eraser = eraser;
        _enrolments = enrolments;
        this._logger = logger;
    }

    /// <summary>
    /// Removes the computer from being part of the account. When the PIN key is gone and the copy is
    /// erased, the enrolment is removed as well.
    /// </summary>
    public async Task<OfflineRemovalOutcome> RemoveAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        OfflineRecordRead<OfflineEnrolmentRecord> read = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (read.Outcome == OfflineReadOutcome.CouldNotRead)
            return new OfflineRemovalOutcome(OfflineRemovalEnding.CouldNotRead, false, false);

        // A barred enrolment is left untouched: the key is not deleted and the copy is not erased.
        if (read.Value is { Status: OfflineDeviceStatus.Barred })
            return new OfflineRemovalOutcome(OfflineRemovalEnding.Barred, false, false);

        VaultAccount vaultAccount = new VaultAccount(account.TenantId, account.AccountId);
        VaultResult key = await _vault.DeletePinKeyAsync(vaultAccount, cancellationToken).ConfigureAwait(false);
        // The erase is attempted even when the key deletion failed, so a second run has less left
        // to do.
        bool copyErased = await EraseAsync(vaultAccount, OfflineEraseReason.Removed, cancellationToken).ConfigureAwait(false);
        // The enrolment is the handle for running this again, so it is removed only after both
        // earlier steps succeeded.
        if (!key.Succeeded || !copyErased)
        {
            _logger?.LogWarning("Remove did not finish ({KeyError}, copy erased: {Copy}); the enrolment is kept so it can run again", key.Error, copyErased);

            return new OfflineRemovalOutcome(OfflineRemovalEnding.NotFinished, key.Succeeded, copyErased);
        }

        bool enrolmentRemoved = await _enrolments.RemoveAsync(account, cancellationToken).ConfigureAwait(false);
        if (!enrolmentRemoved)
            _logger?.LogWarning("The PIN key and the copy are gone, but this computer's enrolment could not be removed yet");

        // AlmostRemoved means the key and copy are gone but the enrolment stays, so running this
        // again repeats the deletion and erase before trying the removal once more.
        return new OfflineRemovalOutcome(enrolmentRemoved ? OfflineRemovalEnding.Removed : OfflineRemovalEnding.AlmostRemoved, true, true, enrolmentRemoved);
    }

    /// <summary>
    /// Erases the account's offline copy, and nothing else.
    /// </summary>
    public Task<bool> ClearAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        EraseAsync(new VaultAccount(account.TenantId, account.AccountId), OfflineEraseReason.Cleared, cancellationToken);

    private async Task<bool> EraseAsync(VaultAccount account, OfflineEraseReason reason, CancellationToken cancellationToken)
    {
        try
        {
            return await _eraser.EraseCopyAsync(account, reason, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (!(ex is OperationCanceledException))
        {
            _logger?.LogWarning("The offline copy could not be erased ({Reason}, {Exception})", reason, ex.GetType().Name);

            return false;
        }
    }
}
