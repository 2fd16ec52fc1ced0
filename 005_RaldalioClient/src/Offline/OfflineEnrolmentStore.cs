/*
 * Keeps each account's offline enrolment record on disk through OfflineHostRecords, using the
 * injected files and local keys, and mirrors which accounts have one in the enrolment index. A
 * write stores the record first and then adds the account to the index. A removal deletes the
 * enrolment, check and pending-registration files under the account's records lock, then takes the
 * account out of the index. Reads and updates accept a record only when it names the requested
 * account. ListAsync walks the accounts the index names and reads each one.
 */
using Raldalio.Application.DTOs.Offline;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline;

/// <summary>The copies of the enrolment on this machine (<see cref="OfflineFileLayout"/>).</summary>
public sealed class OfflineEnrolmentStore(
    IOfflineFiles files,
    IOfflineLocalKeys keys,
    IOfflineEnrolmentIndex index,
    string? writerVersion,
    ILogger<OfflineEnrolmentStore>? logger = null) : IOfflineEnrolmentStore
{
    private readonly IOfflineFiles _files = files ?? throw new ArgumentNullException(nameof(files));
    private readonly IOfflineLocalKeys _keys = keys ?? throw new ArgumentNullException(nameof(keys));
    private readonly IOfflineEnrolmentIndex _index = index ?? throw new ArgumentNullException(nameof(index));

    /// <inheritdoc />
    public async Task<OfflineRecordRead<OfflineEnrolmentRecord>> ReadAsync(
        OfflineAccount account, CancellationToken cancellationToken = default)
    {
        // An incomplete account reads as Absent without any file being opened.
        if (!account.IsComplete)
            return OfflineRecordRead<OfflineEnrolmentRecord>.Absent;

        var read = await OfflineHostRecords.ReadAsync<OfflineEnrolmentRecord>(
            _files, _keys, account, OfflineHostRecordFile.Enrolment, cancellationToken).ConfigureAwait(false);

        // A record found under this account's path that names a different account is reported as
        // NoneThatOpens rather than Found.
        return read.Found && read.Value.Account != account
            ? OfflineRecordRead<OfflineEnrolmentRecord>.NoneThatOpens("It names another account.")
            : read;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<OfflineEnrolmentRecord>> ListAsync(
        CancellationToken cancellationToken = default)
    {
        // Only a Found index is walked; Absent and Failed both end in an empty list, so callers of
        // this method cannot tell them apart.
        var read = await _index.ReadAsync(cancellationToken).ConfigureAwait(false);

        // A table that is absent or unreadable names no account to read.
        if (read.Outcome != OfflineReadOutcome.Found)
            return Array.Empty<OfflineEnrolmentRecord>();

        var records = new List<OfflineEnrolmentRecord>(read.Accounts.Count);

        foreach (var account in read.Accounts)
        {
            // Each entry goes through ReadAsync, so the account check applies; entries whose
            // record is missing or does not open are skipped without being reported.
            var found = await ReadAsync(account, cancellationToken).ConfigureAwait(false);

            if (found.Found)
                records.Add(found.Value);
        }

        return records;
    }

    /// <inheritdoc />
    public async Task<OfflineWrite> WriteAsync(
        OfflineEnrolmentRecord record, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(record);

        var account = record.Account;

        if (!account.IsComplete)
            return OfflineWrite.NotKept("The path is not one this store keeps.");

        // The callback ignores the current contents and returns the new record. A null result
        // means nothing was kept, and the index is then left untouched.
        if (await OfflineHostRecords.UpdateAsync<OfflineEnrolmentRecord>(
                _files, _keys, account, OfflineHostRecordFile.Enrolment, writerVersion,
                _ => record, cancellationToken).ConfigureAwait(false) is null)
            return OfflineWrite.NotKept("The enrolment was not kept on this computer.");

        var indexed = await _index.AddAsync(account, cancellationToken).ConfigureAwait(false);

        if (indexed.Kept)
            return OfflineWrite.Done;

        // The enrolment is kept but the table does not name it; it is recorded at the next online
        // sign-in.
        logger?.LogWarning("An offline enrolment was kept but the index of enrolments was not; "
            + "it heals at the next online sign-in");

        // Reached when the index refused the add: the record stays on disk, but the write still
        // reports NotKept, with the index's reason when it gave one.
        return OfflineWrite.NotKept(
            indexed.Why ?? "The index of enrolments was not kept on this computer.");
    }

    /// <inheritdoc />
    public Task<OfflineEnrolmentRecord?> UpdateAsync(
        OfflineAccount account, Func<OfflineEnrolmentRecord, OfflineEnrolmentRecord> change,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(change);

        if (!account.IsComplete)
            return Task.FromResult<OfflineEnrolmentRecord?>(null);

        return OfflineHostRecords.UpdateAsync<OfflineEnrolmentRecord>(
            _files, _keys, account, OfflineHostRecordFile.Enrolment, writerVersion, current =>
            {
                // The account is re-checked against what came back rather than trusting the path —
                // the same rule ReadAsync applies.
                if (current is null || current.Account != account)
                    return null;

                var changed = change(current);

                // A change that returns null, or that moves the record to another account, is
                // answered with null, just as a current record naming another account is.
                return changed is not null && changed.Account == account ? changed : null;
            }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> RemoveAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        // An incomplete account has nothing this store could hold, so its removal counts as done.
        if (!account.IsComplete)
            return true;

        bool gone;

        // Under the account's own lock for its records.
        using (var held = await _files.TryLockAsync(account, OfflineLock.Records, OfflineLocks.RecordsWait, cancellationToken).ConfigureAwait(false))
        {
            // When the lock is not obtained within the wait, nothing is deleted, the index is left
            // alone, and the result is false.
            if (held is null)
                return false;

            gone = await _files.DeleteAsync(account, OfflineHostRecordFile.Enrolment.Path, cancellationToken)
                .ConfigureAwait(false);

            // The &= operator is used instead of && so that each delete is still attempted after
            // an earlier one has failed.
            gone &= await _files.DeleteAsync(account, OfflineCheckRecord.File.Path, cancellationToken)
                .ConfigureAwait(false);

            gone &= await _files.DeleteAsync(account, OfflinePendingRegistration.File.Path, cancellationToken)
                .ConfigureAwait(false);
        }

        // The table's own entry for it, so "listed" still means "enrolled" (ListAsync).
        var indexed = await _index.RemoveAsync(account, cancellationToken).ConfigureAwait(false);

        // The index entry is removed even when a file delete failed. The result is true only if
        // all three deletes and the index removal succeeded.
        return gone && indexed.Kept;
    }
}
