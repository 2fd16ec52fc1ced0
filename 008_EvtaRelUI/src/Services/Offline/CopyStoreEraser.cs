/*
 * Erases one account's offline copy through the copy store, building the store's account from the
 * tenant and account ids and mapping the device's erase reason with ReasonFor. Failures come back
 * as false rather than thrown, except a cancellation the caller asked for. Because ReasonFor runs
 * inside the try, an unmapped reason is also logged and returns false.
 */
namespace EvtaRel.UI.Services.Offline;

using Raldalio.Client.Offline;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Logging;

/// <summary>
/// Erases an account's offline copy from the copy store — the off-device half of ending an account.
/// Best-effort: a failure is logged and reported as <c>false</c>.
/// </summary>
public sealed class CopyStoreEraser(ICopyStore store, ILogger<CopyStoreEraser>? logger = null) : IOfflineCopyEraser
{
    /// <summary>
    /// A null store fails at construction rather than at the first erase.
    /// </summary>
    private readonly ICopyStore _store = store ?? throw new ArgumentNullException(nameof(store));

    /// <inheritdoc />
    public async Task<bool> EraseCopyAsync(
        VaultAccount account,
        OfflineEraseReason reason,
        CancellationToken cancellationToken = default)
    {
        // The filter rethrows OperationCanceledException only when this call's token is cancelled;
        // a cancellation from elsewhere counts as a failure.
        try
        {
            return await _store.EraseAsync(new OfflineAccount(account.TenantId, account.AccountId), ReasonFor(reason), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // Only the exception's type name is logged, not its message.
            logger?.LogWarning("The offline copy could not be erased ({Exception})", ex.GetType().Name);
            return false;
        }
    }

    /// <summary>Maps the device's lifecycle reason onto the copy store's.</summary>
    public static CopyEraseReason ReasonFor(OfflineEraseReason reason) => reason switch
    {
        OfflineEraseReason.WrongPins => CopyEraseReason.WrongPins,
        OfflineEraseReason.Expired => CopyEraseReason.Expired,
        OfflineEraseReason.Cleared => CopyEraseReason.UserCleared,
        OfflineEraseReason.Removed => CopyEraseReason.AccountRemoved,
        OfflineEraseReason.Withdrawn => CopyEraseReason.Withdrawn,
        OfflineEraseReason.Barred => CopyEraseReason.Barred,
        OfflineEraseReason.NoDeviceCheck => CopyEraseReason.NoDeviceCheck,
        OfflineEraseReason.Uninstall => CopyEraseReason.Uninstall,
        _ => throw new ArgumentOutOfRangeException(nameof(reason), "Not a reason a copy is erased for."),
    };
}
