using Raldalio.Client.Offline;
using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// Erases an account's offline copy straight from the files, where no copy store is running (at
/// uninstall): every file under the copy's folder, then the writes cut short.
/// </summary>
/// <remarks>A <c>false</c> says something of the copy may still be on the disk.</remarks>
internal sealed class OfflineCopyFilesEraser(OfflineDataFiles files) : IOfflineCopyEraser
{
    /// <summary>The folder every generation of the copy is kept under.</summary>
    public const string CopyFolder = "offline/copy/";

    public async Task<bool> EraseCopyAsync(
        VaultAccount account, OfflineEraseReason reason, CancellationToken cancellationToken = default)
    {
        var owner = new OfflineAccount(account.TenantId, account.AccountId);
        var list = await files.ListAsync(owner, CopyFolder, cancellationToken).ConfigureAwait(false);
        bool erased = list.Listed;
        foreach (var path in list.Paths)
            erased &= await files.DeleteAsync(owner, path, cancellationToken).ConfigureAwait(false);
        return await files.DeleteCutCopyWritesAsync(owner, cancellationToken).ConfigureAwait(false) && erased;
    }
}
