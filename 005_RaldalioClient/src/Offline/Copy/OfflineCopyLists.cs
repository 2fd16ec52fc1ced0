/*
 * Keeps the picks list and the recent-opens queue for an account, each read and written through
 * OfflineHostRecords with the local keys. Each caller-facing method runs through GuardedAsync
 * first. It checks viewing-as, the session, the enrolment and the naming key, derives the person's
 * name, and for a grow also checks the hub capability. Only then does it pass the account, name
 * and epoch to the action. Adds and records compare the epoch again inside their update, so a
 * change in between leaves the record unwritten. The sync methods take the account from the caller
 * and also rewrite the queue on disk when aged opens are found.
 */
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.Offline.Copy;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// The two on-this-computer lists: the picks and the recent-opens queue, each
/// a record in the host file area. Recording an open is best-effort (the
/// seven-day window is also applied at read time): a failure never surfaces as
/// an error and never disturbs the open being recorded.
/// </summary>
public sealed class OfflineCopyLists : IOfflinePicks, IOfflineRecentOpens, ICopySyncLists
{
    private readonly IOfflineFiles _files;
    private readonly IOfflineLocalKeys _keys;
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly ICopyCapabilities _capabilities;
    private readonly ISessionStorage _session;
    private readonly IViewingAs _viewingAs;
    /// <summary>
    /// Per-account counter read once in GuardedAsync and again inside each grow's update callback;
    /// a different value makes the callback return null so nothing is written.
    /// </summary>
    private readonly CopyEpochs _epochs;
    private readonly CopyStoreOptions _options;
    private readonly TimeProvider _clock;
    private readonly ILogger<OfflineCopyLists>? _logger;

    public OfflineCopyLists(
        IOfflineFiles files,
        IOfflineLocalKeys keys,
        IOfflineEnrolmentStore enrolments,
        ICopyCapabilities capabilities,
        ISessionStorage session,
        IViewingAs viewingAs,
        CopyEpochs epochs,
        CopyStoreOptions options,
        TimeProvider? clock = null,
        ILogger<OfflineCopyLists>? logger = null)
    {
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _keys = keys ?? throw new ArgumentNullException(nameof(keys));
        _enrolments = enrolments ?? throw new ArgumentNullException(nameof(enrolments));
        _capabilities = capabilities ?? throw new ArgumentNullException(nameof(capabilities));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _viewingAs = viewingAs ?? throw new ArgumentNullException(nameof(viewingAs));
        _epochs = epochs ?? throw new ArgumentNullException(nameof(epochs));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
    }

    /// <summary>
    /// A pick grows the list, so the guard needs a Registered or SyncSucceeded enrolment and picks
    /// honoured On.
    /// </summary>
    public Task<CopyListResult> AddAsync(int personId, CancellationToken cancellationToken = default)
    {
        return GuardedAsync(personId, list: true, ListTouch.Grows, cancellationToken, async (account, name, epoch, token) =>
        {
            // Stays NotKept if the callback is not run or the epoch moved.
            CopyListResult result = CopyListResult.NotKept;
            OfflinePicksRecord? saved = await OfflineHostRecords.UpdateAsync<OfflinePicksRecord>(
                    _files, _keys, account, OfflineHostRecordFile.Picks, _options.WriterVersion, current =>
                    {
                        if (_epochs.Of(account) != epoch)
                        {
                            return null;
                        }
                        // A missing record starts empty; Add returns null for a duplicate
                        // (Unchanged) or a list already at 30 (Full), writing nothing.
                        return CopyListRules.Add(current ?? new OfflinePicksRecord(), name, Now, out result);
                    }, token)
                .ConfigureAwait(false);
            // Saved means Kept. A result still Kept while nothing was saved means the rules
            // accepted the pick but the write did not land, so it is reported NotKept; Unchanged
            // and Full pass through.
            return saved is not null ? CopyListResult.Kept : result == CopyListResult.Kept ? CopyListResult.NotKept : result;
        });
    }

    /// <summary>
    /// Removing counts as a shrink: any enrolment of this account passes and no capability is asked
    /// for, so a pick can still be removed after the hub stops honouring picks.
    /// </summary>
    public Task<CopyListResult> RemoveAsync(int personId, CancellationToken cancellationToken = default)
    {
        return GuardedAsync(personId, list: true, ListTouch.ShrinksOrReads, cancellationToken, async (account, name, _, token) =>
        {
            // ran separates an update that reached the callback from one that stopped before it.
            bool ran = false;
            bool found = false;
            OfflinePicksRecord? saved = await OfflineHostRecords.UpdateAsync<OfflinePicksRecord>(
                    _files, _keys, account, OfflineHostRecordFile.Picks, _options.WriterVersion, current =>
                    {
                        ran = true;
                        // No record at all counts as the name not being found.
                        OfflinePicksRecord? removed = current is null ? null : CopyListRules.Remove(current, name);
                        found = removed is not null;
                        return removed;
                    }, token)
                .ConfigureAwait(false);
            // Trace: the name was removed and saved gives Kept; the callback ran but the name was
            // absent gives Unchanged; anything else, such as a found name whose write did not
            // land, gives NotKept.
            return saved is not null ? CopyListResult.Kept : ran && !found ? CopyListResult.Unchanged : CopyListResult.NotKept;
        });
    }

    /// <summary>
    /// Uses the guard for a yes/no answer by coding yes as Kept. Every other result, including
    /// ViewingAs, NoSession or NotEnrolled, becomes false.
    /// </summary>
    public async Task<bool> IsPickedAsync(int personId, CancellationToken cancellationToken = default)
    {
        CopyListResult answer = await GuardedAsync(personId, list: true, ListTouch.ShrinksOrReads, cancellationToken, async (account, name, _, token) =>
        {
            OfflineRecordRead<OfflinePicksRecord> read =
                await OfflineHostRecords.ReadAsync<OfflinePicksRecord>(_files, _keys, account, OfflineHostRecordFile.Picks, token).ConfigureAwait(false);
            return read.Found && read.Value.Picks.Any(pick => pick.Name == name) ? CopyListResult.Kept : CopyListResult.Unchanged;
        }).ConfigureAwait(false);
        return answer == CopyListResult.Kept;
    }

    /// <summary>
    /// list is false here, so the guard checks the Recent capability rather than Picks.
    /// </summary>
    public async Task<CopyListResult> RecordOpenAsync(int personId, CancellationToken cancellationToken = default)
    {
        try
        {
            return await GuardedAsync(personId, list: false, ListTouch.Grows, cancellationToken, async (account, name, epoch, token) =>
            {
                OfflineRecentRecord? saved = await OfflineHostRecords.UpdateAsync<OfflineRecentRecord>(
                        _files, _keys, account, OfflineHostRecordFile.Recent, _options.WriterVersion, current =>
                        {
                            if (_epochs.Of(account) != epoch)
                            {
                                return null;
                            }
                            // Record puts this name first, drops its older entry, then applies the
                            // window and the cap of 20 through Kept.
                            return CopyListRules.Record(current ?? new OfflineRecentRecord(), name, Now);
                        }, token)
                    .ConfigureAwait(false);
                return saved is null ? CopyListResult.NotKept : CopyListResult.Kept;
            }).ConfigureAwait(false);
        }
        catch (Exception error) when (error is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // Any exception except a cancellation the caller asked for is logged by type name only
            // and returned as NotKept.
            _logger?.LogWarning("A recent open could not be recorded ({Exception})", error.GetType().Name);
            return CopyListResult.NotKept;
        }
    }

    /// <summary>
    /// Unlike the guarded methods this trusts the account it is given; it checks neither session
    /// nor enrolment.
    /// </summary>
    public async Task<IReadOnlyList<string>?> PicksForSyncAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        OfflineRecordRead<OfflinePicksRecord> read = await OfflineHostRecords.ReadAsync<OfflinePicksRecord>(_files, _keys, account, OfflineHostRecordFile.Picks, cancellationToken).ConfigureAwait(false);
        // A failed read (null, skip sending) is kept apart from no record at all (an empty list).
        if (read.Outcome == OfflineReadOutcome.Failed)
        {
            // Nothing to send this time.
            return null;
        }
        // At most 30 names are sent even if the stored record holds more.
        return read.Found ? [.. read.Value.Picks.Take(CopyListRules.PicksCap).Select(pick => pick.Name)] : [];
    }

    public async Task<IReadOnlyList<CopyRecentOpen>?> RecentForSyncAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        // One instant is used for both filtering and pruning, so the list returned and the one
        // written agree.
        DateTime now = Now;
        OfflineRecordRead<OfflineRecentRecord> read = await OfflineHostRecords.ReadAsync<OfflineRecentRecord>(_files, _keys, account, OfflineHostRecordFile.Recent, cancellationToken).ConfigureAwait(false);
        if (read.Outcome == OfflineReadOutcome.Failed)
        {
            return null;
        }
        if (!read.Found)
        {
            return [];
        }
        // Kept drops opens outside the window, keeps one per name and caps at 20, newest first.
        OfflineRecentRecord kept = CopyListRules.Kept(read.Value, now);
        // Example: disk holds three opens and one is eight days old; Kept has two, the counts
        // differ, so the disk copy is rewritten.
        if (CopyListRules.Differs(read.Value, kept))
        {
            await DropAgedAsync(account, now, cancellationToken).ConfigureAwait(false);
        }
        // The pruned list is returned whatever the rewrite reports.
        return kept.Opens;
    }

    /// <summary>
    /// Reads first and writes only when pruning would change the queue, so an unchanged queue costs
    /// no write.
    /// </summary>
    public async Task PruneRecentAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        try
        {
            DateTime now = Now;
            OfflineRecordRead<OfflineRecentRecord> read = await OfflineHostRecords
                .ReadAsync<OfflineRecentRecord>(_files, _keys, account, OfflineHostRecordFile.Recent, cancellationToken)
                .ConfigureAwait(false);
            // DropAgedAsync applies Kept again to the record current at update time, not to the
            // copy read here.
            if (read.Found && CopyListRules.Differs(read.Value, CopyListRules.Kept(read.Value, now)))
            {
                await DropAgedAsync(account, now, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception error) when (error is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // Failures other than requested cancellation are logged and swallowed, so the caller
            // carries on.
            _logger?.LogWarning("Recent opens past seven days could not be dropped yet ({Exception})", error.GetType().Name);
        }
    }

    public async Task PruneRecentEverywhereAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        // Every account enrolled on this computer has its own queue, so each
        // is pruned, not only the account given.
        IReadOnlyList<OfflineEnrolmentRecord> all;
        try
        {
            // A listing failure falls back to pruning only the given account.
            all = await _enrolments.ListAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception error) when (error is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            _logger?.LogWarning("The enrolments on this computer could not be listed to drop aged recent opens ({Exception})", error.GetType().Name);
            all = [];
        }
        // The given account is put first, incomplete accounts are skipped and repeats are removed,
        // so each queue is pruned once.
        IEnumerable<OfflineAccount> accounts = all
            .Select(record => record.Account)
            .Prepend(account)
            .Where(each => each.IsComplete)
            .Distinct();
        foreach (OfflineAccount each in accounts)
        {
            // PruneRecentAsync catches its own failures, so one account's error does not stop the
            // rest; a requested cancellation still propagates.
            await PruneRecentAsync(each, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// A missing record maps to null so nothing is created; otherwise the record is replaced by its
    /// Kept form.
    /// </summary>
    private Task<OfflineRecentRecord?> DropAgedAsync(OfflineAccount account, DateTime now, CancellationToken cancellationToken)
    {
        return OfflineHostRecords.UpdateAsync<OfflineRecentRecord>(
            _files, _keys, account, OfflineHostRecordFile.Recent, _options.WriterVersion,
            current => current is null ? null : CopyListRules.Kept(current, now),
            cancellationToken);
    }

    /// <summary>
    /// The clock as a UTC DateTime, the form the list rules compare against.
    /// </summary>
    private DateTime Now => _clock.GetUtcNow().UtcDateTime;

    /// <summary>
    /// Only Registered or SyncSucceeded enrolments let a list grow.
    /// </summary>
    private static bool MayHoldACopy(OfflineRecordRead<OfflineEnrolmentRecord> enrolment, OfflineAccount account) =>
        IsThisAccounts(enrolment, account)
        && enrolment.Value.Status is OfflineDeviceStatus.Registered or OfflineDeviceStatus.SyncSucceeded;

    /// <summary>
    /// Found and belonging to this account, in any status.
    /// </summary>
    private static bool IsThisAccounts(OfflineRecordRead<OfflineEnrolmentRecord> enrolment, OfflineAccount account) =>
        enrolment.Found && enrolment.Value.Account == account;

    /// <summary>
    /// Checks the session, the enrolment, the naming key and the person name,
    /// in that order. A grow then asks for the capability with the five-minute
    /// freshness and re-reads the enrolment after the network, so a change
    /// since this began stops the write. The session is checked once more
    /// before acting.
    /// </summary>
    private async Task<CopyListResult> GuardedAsync(
        int personId,
        bool list,
        ListTouch touch,
        CancellationToken cancellationToken,
        Func<OfflineAccount, string, int, CancellationToken, Task<CopyListResult>> act)
    {
        // A non-positive id means nothing to do and returns before any I/O.
        if (personId <= 0)
        {
            return CopyListResult.Unchanged;
        }
        // While viewing as another person no list is read or written.
        if (_viewingAs.IsViewingAs)
        {
            return CopyListResult.ViewingAs;
        }
        if (OfflineAccount.Of(_session) is not { } account)
        {
            return CopyListResult.NoSession;
        }
        // Captured before any await so a change during the checks below can be seen inside a
        // grow's update.
        int epoch = _epochs.Of(account);
        bool grows = touch == ListTouch.Grows;

        OfflineRecordRead<OfflineEnrolmentRecord> enrolment = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        // Grows need a Registered or SyncSucceeded enrolment; shrinks and reads accept this
        // account's enrolment in any status.
        if (grows ? !MayHoldACopy(enrolment, account) : !IsThisAccounts(enrolment, account))
        {
            return CopyListResult.NotEnrolled;
        }
        // Opened read-only; no key is found means the account is treated as not enrolled.
        byte[]? naming = await _keys.NamingKeyAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (naming is null)
        {
            return CopyListResult.NotEnrolled;
        }
        string name;
        try
        {
            using NamingHasher hasher = new(naming);
            // A naming key whose id differs from the enrolment's NamingKeyId is treated as not
            // enrolled.
            if (!string.Equals(OfflineNamingKeys.Id(hasher), enrolment.Value.NamingKeyId, StringComparison.Ordinal))
            {
                return CopyListResult.NotEnrolled;
            }
            name = CopyPaths.PersonName(hasher, personId);
        }
        finally
        {
            // The key bytes are wiped in every case, including the mismatch return and any
            // exception.
            CryptographicOperations.ZeroMemory(naming);
        }
        if (grows)
        {
            // Uses an answer up to five minutes old. Off and NotKnown both fail the test below, so
            // only an explicit On lets a list grow.
            CopyListsHonoured honoured = await _capabilities.ReadAsync(account, CopyCapabilities.FreshFor, cancellationToken).ConfigureAwait(false);
            if ((list ? honoured.Picks : honoured.Recent) != CopyListState.On)
            {
                return CopyListResult.NotHonoured;
            }
            // Re-read after the network wait; an enrolment that changed meanwhile stops the write.
            enrolment = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
            if (!MayHoldACopy(enrolment, account))
            {
                return CopyListResult.NotEnrolled;
            }
        }
        // Checked again because the awaits above may have let viewing-as or the session change.
        if (_viewingAs.IsViewingAs)
        {
            return CopyListResult.ViewingAs;
        }
        if (OfflineAccount.Of(_session) != account)
        {
            return CopyListResult.NoSession;
        }
        // The action gets the account, name and epoch captured before the awaits.
        return await act(account, name, epoch, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Grows face the stricter enrolment check and the capability check; shrinks and reads skip the
    /// capability check.
    /// </summary>
    private enum ListTouch
    {
        Grows,
        ShrinksOrReads,
    }
}
