using System.IO;
using System.Text.RegularExpressions;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using EvtaRel.Hybrid.OfflineSignIn;
using EvtaRel.UI.Services.Offline;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// Removes the offline work from this computer before the program is uninstalled.
/// </summary>
/// <remarks>
/// This step does not stop when something fails. It logs the failure and goes on
/// with the next step.
/// </remarks>
internal sealed class UninstallOfflineErase
{
    private readonly string _root;
    private readonly IKeyVault _vault;
    private readonly IOfflineEnrolmentIndex _enrolled;
    private readonly IHeldWorkAccounts _held;
    private readonly IOfflineFiles _files;
    private readonly IOfflineLocalKeys _keys;
    private readonly IOfflineCopyEraser _copy;
    private readonly TimeProvider _time;
    private readonly ILogger _logger;

    public UninstallOfflineErase(
        string root,
        IKeyVault vault,
        IOfflineEnrolmentIndex enrolled,
        IHeldWorkAccounts held,
        IOfflineFiles files,
        IOfflineLocalKeys keys,
        IOfflineCopyEraser copy,
        TimeProvider? time = null,
        ILogger? logger = null)
    {
        _root = root;
        _vault = vault;
        _enrolled = enrolled;
        _held = held;
        _files = files;
        _keys = keys;
        _copy = copy;
        _time = time ?? TimeProvider.System;
        _logger = logger ?? NullLogger.Instance;
    }

    /// <summary>The real implementations, for the machine this runs on.</summary>
    public static UninstallOfflineErase ThisComputer()
    {
        var copy = new OfflineDataFiles(NullLogger<OfflineDataFiles>.Instance);
        return new UninstallOfflineErase(
            LocalDataFolder.Root,
            new TpmKeyVault(NullLogger<TpmKeyVault>.Instance),
            new DpapiOfflineEnrolmentIndex(NullLogger<DpapiOfflineEnrolmentIndex>.Instance),
            new DpapiHeldWorkAccounts(NullLogger<DpapiHeldWorkAccounts>.Instance),
            copy,
            new DpapiOfflineLocalKeys(NullLogger<DpapiOfflineLocalKeys>.Instance),
            new OfflineCopyFilesEraser(copy));
    }

    /// <summary>
    /// Runs within a deadline and returns whether it finished.
    /// </summary>
    /// <param name="limit">The longest time to wait. The PIN keys get half of this time.</param>
    /// <returns>
    /// <c>true</c> if it ran to the end; <c>false</c> if the limit cut it short
    /// or it failed.
    /// </returns>
    public bool Run(TimeSpan limit)
    {
        // The work runs on a thread of its own. This thread waits with a
        // timeout, so it can stop waiting.
        var stop = new CancellationTokenSource(limit);
        try
        {
            // The PIN keys get their own, shorter deadline so that a slow TPM cannot use up the
            // whole limit. For example, a limit of 10 seconds gives the PIN keys 5 seconds, and
            // the rest of the work keeps running until the full 10 seconds have passed.
            var task = Task.Run(() => RunAsync(stop.Token, PinKeyShare(limit)));

            // Disposes the stop when the work has finished. This also happens
            // after the wait below has stopped waiting for it.
#pragma warning disable VSTHRD110 // The continuation only disposes the stop.
            task.ContinueWith(
                _ =>
                {
                    // The stop is disposed only once the work has finished. The work may still be
                    // using its token after the wait below has given up, so disposing it in a
                    // finally block could dispose it while it is still in use.
                    stop.Dispose();
                    return;
                },
                CancellationToken.None,
                TaskContinuationOptions.None,
                TaskScheduler.Default);
#pragma warning restore VSTHRD110

            // Wait returns false when the limit passes, and then Result is never read. If the work
            // throws, Wait throws an AggregateException, which the catch below turns into false.
            return task.Wait(limit) && task.Result.Complete;
        }
        catch
        {
            // The work failed, so it counts as not finished.
            return false;
        }
    }

    /// <summary>Half of the whole limit.</summary>
    internal static TimeSpan PinKeyShare(TimeSpan limit)
    {
        return limit / 2;
    }

    /// <remarks>
    /// The steps run in this order: the PIN keys, the copies, the files left in
    /// each account folder, the set-aside copies, and then the held items that
    /// may be erased.
    /// </remarks>
    public async Task<UninstallOfflineResult> RunAsync(CancellationToken cancellationToken = default, TimeSpan? pinKeyLimit = null)
    {
        // This is linked to the caller's token, so cancelling the whole run also stops the PIN
        // keys. The PIN key deadline never shortens the later steps.
        using var pinKeys = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        if (pinKeyLimit is { } pins)
        {
            pinKeys.CancelAfter(pins);
        }

        var result = new UninstallOfflineResult();

        // The accounts that the index lists as enrolled on this machine.
        var index = await Bounded(() => _enrolled.ReadAsync(pinKeys.Token), OfflineIndexRead.Failed("The index could not be read."), pinKeys.Token);
        // Accounts are taken only when the outcome is Found. Incomplete accounts are dropped, and
        // Distinct keeps the same key from being deleted twice.
        var enrolled = index.Outcome == OfflineReadOutcome.Found
            ? index.Accounts.Where(a => a.IsComplete).Distinct().ToList()
            : [];
        if (index.Outcome == OfflineReadOutcome.Failed)
        {
            result.IndexUnread = true;
        }

        // Add the accounts that still hold work.
        var held = await Bounded(() => _held.ListAsync(pinKeys.Token), System.Array.Empty<OfflineAccount>(), pinKeys.Token);
        // PIN keys are deleted only for enrolled accounts, but copies and items are erased for the
        // union of enrolled accounts and accounts that hold work.
        var accounts = enrolled.Concat(held.Where(a => a.IsComplete)).Distinct().ToList();

        // The PIN keys of the enrolled accounts.
        try
        {
            foreach (var account in enrolled)
            {
                pinKeys.Token.ThrowIfCancellationRequested();
                // WaitAsync stops the wait on a vault call that does not return. The call itself
                // is not stopped by this.
                var deleted = await Guarded(
                    () => _vault.DeletePinKeyAsync(Vault(account), pinKeys.Token).WaitAsync(pinKeys.Token),
                    VaultResult.Fail(VaultError.Unavailable));
                if (deleted.Succeeded)
                {
                    result.PinKeysDeleted++;
                }
                else
                {
                    result.PinKeysLeft++;
                    _logger.LogWarning("Uninstall: a PIN key could not be deleted ({Error})", deleted.Error);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // This overwrites the count from the loop, so every account that was not deleted
            // counts as left, whether it failed or was never tried. For example, with 5 enrolled
            // accounts, 2 deleted and 1 failed before the timeout, 3 are left.
            result.PinKeysLeft = enrolled.Count - result.PinKeysDeleted;
            _logger.LogWarning("Uninstall: the TPM did not answer in time, so {Count} PIN key(s) are left", result.PinKeysLeft);
        }

        int copiesDone = 0;
        try
        { foreach (var account in accounts)
        {
            // This uses the caller's token, not the PIN key token, so the copies are still erased
            // after the PIN key share has run out.
            cancellationToken.ThrowIfCancellationRequested();

            // The copy, and the picks and recent files. All three are tried.
            bool copyGone = await Guarded(() => _copy.EraseCopyAsync(Vault(account), OfflineEraseReason.OfflineClearedOnUninstall, cancellationToken), false)
                & await Guarded(() => _files.DeleteAsync(account, "offline/picks.bin", cancellationToken), false)
                & await Guarded(() => _files.DeleteAsync(account, "offline/recent.bin", cancellationToken), false);
            if (copyGone)
            {
                result.CopiesErased++;
            }
            else
            {
                result.CopiesLeft++;
            }

            copiesDone++;
        } }
        catch (OperationCanceledException)
        {
            // The accounts that were never reached count as left. copiesDone counts only the
            // accounts whose three deletions all ran.
            result.CopiesLeft += accounts.Count - copiesDone;
            result.CutShort = true;
        }

        // The offline files that are still in each account folder.
        foreach (var folder in AccountFolders())
        {
            if (!ErasePaths(folder))
            {
                // A folder that is not fully erased adds one to the count, however many of its
                // files are left.
                result.CopiesLeft++;
            }

            result.FoldersSwept++;
        }

        // The copies that were set aside.
        foreach (var folder in AccountFolders(Path.Combine(_root, "quarantine/".TrimEnd('/'))))
        {
            if (!SetAsideCopy.Delete(folder, SetAsideCopy.OfTheCopyAndItsLists, _logger))
            {
                result.CopiesLeft++;
            }
        }

        // The held items that may be erased. This needs the machine's id.
        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The machine id is read only when machine.json exists. An empty id counts as no id,
            // and then no held item is erased.
            Guid? machine = File.Exists(Path.Combine(_root, "machine.json"))
                ? await Guarded(() => _keys.MachineIdAsync(cancellationToken), (Guid?)null)
                : null;
            if (machine is { } machineId && machineId != Guid.Empty)
            {
                foreach (var account in accounts)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    int before = result.ItemsErased;
                    result.ItemsErased = before + await EraseEndedItemsAsync(account, machineId, cancellationToken);
                }
            }
        }
        catch (OperationCanceledException)
        {
            result.CutShort = true;
        }

        return result;
    }

    /// <summary>
    /// Deletes the held items of an account that may be erased. Returns how many
    /// items were deleted.
    /// </summary>
    private async Task<int> EraseEndedItemsAsync(OfflineAccount account, Guid machineId, CancellationToken cancellationToken)
    {
        var localKey = await Guarded(
            () => _keys.LocalKeyAsync(account, OfflineKeyUse.HoldsItems, cancellationToken),
            (ContentKey?)null);
        try
        {
            // Without the local key no item can be opened, so nothing is erased. The finally block
            // still runs, and it skips the dispose when the key is null.
            if (localKey is null)
            {
                return 0;
            }

            var listed = await Guarded(
                () => _files.ListAsync(account, "items/", cancellationToken),
                OfflineList.Failed("not listed"));
            if (!listed.Listed)
            {
                return 0;
            }

            var scope = OfflineScopes.Local(account.TenantId, account.AccountId, machineId);
            var now = _time.GetUtcNow().UtcDateTime;
            int erased = 0;
            // Only names of the item form are read. Any other file under items/ is left alone.
            foreach (string path in listed.Paths.Where(p => ItemFile.IsMatch(p)))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var read = await Guarded(() => _files.ReadAsync(account, path, cancellationToken), OfflineRead.Failed("not read"));
                if (!read.Found)
                {
                    continue;
                }

                var record = Raldalio.Client.Offline.HeldItemFormat.Open(read.Bytes, localKey, scope, path);
                // An item that does not open, or that may not be erased yet, is kept.
                if (!record.Succeeded || !MayErase(record.Value!, now))
                {
                    continue;
                }

                if (await Guarded(() => _files.DeleteAsync(account, path, cancellationToken), false))
                {
                    erased++;
                }
            }

            return erased;
        }
        finally
        {
            // The key is disposed on every way out, including a cancellation.
            localKey?.Dispose();
        }
    }

    internal static bool MayErase(HeldItemRecord record, DateTime nowUtc) =>
        HeldItemAges.MayErase(record, nowUtc);

    /// <summary>
    /// Returns the account folders under <paramref name="under"/>, or under the
    /// data folder if it is not given. It never throws for a folder that cannot
    /// be read.
    /// </summary>
    private IEnumerable<string> AccountFolders(string? under = null)
    {
        string folder = under ?? _root;
        try
        {
            // ToList lists the folders here, inside the try. A lazy enumeration would throw later
            // in the caller's loop, where nothing catches it.
            return Directory.Exists(folder)
                ? Directory.EnumerateDirectories(folder).Where(d => AccountFolder.IsMatch(Path.GetFileName(d))).ToList()
                : [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning("Uninstall: the data folder could not be listed ({Exception})", ex.GetType().Name);
            return [];
        }
    }

    /// <remarks>Finds nothing if there is nothing there, and never throws.</remarks>
    private bool ErasePaths(string folder)
    {
        bool allGone = true;
        foreach (string offline in new[] { "offline/keyring.bin", "offline/meta.bin", "offline/picks.bin", "offline/recent.bin" })
        {
            string file = Path.Combine(folder, offline.Replace('/', Path.DirectorySeparatorChar));
            // Leftover ".partial" files are deleted along with the finished ones.
            foreach (string path in new[] { file, file + ".partial" })
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _logger.LogWarning("Uninstall: an offline copy file could not be deleted ({Exception})", ex.GetType().Name);
                    allGone = false;
                }
            }
        }

        string contents = Path.Combine(folder, "offline", "copy");
        try
        {
            if (Directory.Exists(contents))
            {
                // A missing folder is not a failure. Only a delete that throws marks the folder as
                // not fully erased.
                Directory.Delete(contents, recursive: true);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning("Uninstall: offline copy pages could not be deleted ({Exception})", ex.GetType().Name);
            allGone = false;
        }

        return allGone;
    }

    private async Task<T> Bounded<T>(Func<Task<T>> read, T failed, CancellationToken token)
    {
        try
        {
            // WaitAsync throws OperationCanceledException when the token fires. Guarded lets that
            // through, so it is caught here and turned into the failed value.
            return await Guarded(() => read().WaitAsync(token), failed).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Uninstall: a list of accounts was not read in time");
            return failed;
        }
    }

    /// <remarks>Returns the failed value if the step throws.</remarks>
    private async Task<T> Guarded<T>(Func<Task<T>> step, T failed)
    {
        try
        {
            return await step().ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning("Uninstall: an offline step failed ({Exception})", ex.GetType().Name);
            return failed;
        }
    }

    // The name of an account folder: 32 hex digits, a dash, then 16 hex digits.
    private static readonly Regex AccountFolder = new("^[0-9a-f]{32}-[0-9a-f]{16}$", RegexOptions.CultureInvariant);

    // The name of an item file under `items/`: eight digits, a dash, then 32 hex digits.
    private static readonly Regex ItemFile = new(@"^items/\d{8}-[0-9a-f]{32}\.bin$", RegexOptions.CultureInvariant);

    private static VaultAccount Vault(OfflineAccount account) => new(account.TenantId, account.AccountId);
}
