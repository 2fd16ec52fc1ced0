using System.Collections.Concurrent;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// The offline copy: the data the store seals on this computer, for one account. With an unlock the
/// store opens the copy and reseals its key ring; with no unlock open it erases it or resets it — and
/// it always reports whether that was done whole.
///
/// There is one store for the account on a computer. `OpenAsync` opens the committed data with the key
/// ring it is given, after checking that this computer is enrolled for the account and still holds the
/// naming key it enrolled with.
/// </summary>
public sealed class OfflineCopyStore : ICopyStore, ICopyOnDisk, ICommittedCopyReader
{
    private readonly IOfflineFiles _files;
    private readonly IOfflineLocalKeys _keys;
    private readonly ICopyMetaStore _meta;
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly IPinKeySource _pinKeys;
    private readonly CopyEpochs _epochs;
    private readonly CopyStoreOptions _options;
    private readonly SchemaUpgraders _upgraders;
    private readonly ILogger<OfflineCopyStore>? _logger;
    private readonly ConcurrentDictionary<OfflineAccount, RingHandedOut> _handedOut = new();

    public OfflineCopyStore(
        IOfflineFiles files,
        IOfflineLocalKeys keys,
        ICopyMetaStore meta,
        IOfflineEnrolmentStore enrolments,
        IPinKeySource pinKeys,
        CopyEpochs epochs,
        CopyStoreOptions options,
        SchemaUpgraders? upgraders = null,
        ILogger<OfflineCopyStore>? logger = null)
    {
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _keys = keys ?? throw new ArgumentNullException(nameof(keys));
        _meta = meta ?? throw new ArgumentNullException(nameof(meta));
        _enrolments = enrolments ?? throw new ArgumentNullException(nameof(enrolments));
        _pinKeys = pinKeys ?? throw new ArgumentNullException(nameof(pinKeys));
        _epochs = epochs ?? throw new ArgumentNullException(nameof(epochs));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _upgraders = upgraders ?? new SchemaUpgraders();
        _logger = logger;
    }

    /// <summary>
    /// A store that erases and resets and does nothing else — for the places the copy is removed with no
    /// copy source: an unenrolment, and the open-time master loss handling. It never syncs or opens, so
    /// `offline` is not supplied.
    /// </summary>
    public static OfflineCopyStore ForErasing(
        IOfflineFiles files, IOfflineLocalKeys keys, CopyStoreOptions options,
        ILogger<OfflineCopyStore>? logger = null)
        => new(files, keys, new NoCopyMetaStore(), new NoOfflineEnrolmentStore(),
            new NoPinKeySource(), new CopyEpochs(), options, logger: logger);

    /// <inheritdoc />
    public async Task<CopyStatus> StatusAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        var committed = await ReadCommittedAsync(account, cancellationToken).ConfigureAwait(false);
        // A read failure reports no copy, the same as an absent copy; only the warning tells them
        // apart.
        if (committed.Failure is not null)
        {
            _logger?.LogWarning("The offline copy's record or manifest could not be read now");
            return CopyStatus.None;
        }

        return committed.Meta is not null ? new CopyStatus(committed.Generation, committed.Meta) : CopyStatus.None;
    }

    /// <inheritdoc />
    public async Task<OfflineRead> ReadRingAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        // Read before the committed copy, so an erase racing this read always leaves the recorded
        // epoch older than the current one.
        var epochAtStart = _epochs.Of(account);

        // The ring is handed out only over a committed copy; the epoch read first lets a later reseal
        // tell that an erase or reset ran after this read.
        var committed = await ReadCommittedAsync(account, cancellationToken).ConfigureAwait(false);
        if (committed.Failure is not null)
        {
            return OfflineRead.Failed(committed.Why ?? "The file could not be read.");
        }

        if (!committed.Held)
        {
            return OfflineRead.Absent;
        }

        var read = await _files.ReadAsync(account, "offline/keyring.bin", cancellationToken).ConfigureAwait(false);
        if (read.Found)
        {
            HandedOut(account, epochAtStart, read.Bytes);
        }

        return read;
    }

    private void HandedOut(OfflineAccount account, int epoch, byte[] ring)
    {
        // The pending set as it is at this read, identified by fingerprint: a pending wrap added after
        // this read is what the next save must still carry.
        var pending = (KeyRingFile.Read(ring)?.Pending ?? Array.Empty<byte[]>())
            .Select(wrap => KeyRingFile.Fingerprint(wrap))
            .ToHashSet(StringComparer.Ordinal);

        // A second read at the same epoch keeps only the fingerprints both reads saw, so a wrap
        // that left the file between reads is not treated as carried. A new epoch starts the set
        // again from this read alone.
        _handedOut.AddOrUpdate(
            account,
            _ => new RingHandedOut(epoch, pending),
            (_, before) => before.Epoch != epoch
                ? new RingHandedOut(epoch, pending)
                : new RingHandedOut(epoch, before.Pending.Where(pending.Contains).ToHashSet(StringComparer.Ordinal)));
    }

    /// <inheritdoc />
    public async Task<SealResult<IOpenedCopy>> OpenAsync(
        OfflineAccount account,
        KeyRingOpened ring,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ring);

        var committed = await ReadCommittedAsync(account, cancellationToken).ConfigureAwait(false);
        if (committed.Failure is { } failure)
        {
            return SealResult<IOpenedCopy>.Fail(failure, committed.Why ?? "the copy could not be read");
        }

        if (!committed.Held)
        {
            return SealResult<IOpenedCopy>.Fail(SealFailure.Unavailable, "this computer holds no committed offline copy for the account now");
        }

        var meta = committed.Meta!;
        // Only format 1 is opened; any other is Incompatible, not Unavailable, so the caller does
        // not retry.
        if (meta.Format != 1)
        {
            return SealResult<IOpenedCopy>.Fail(SealFailure.Incompatible, $"the copy is in format {meta.Format}, which this build does not read");
        }

        // This device and its enrolled naming key, for the scope and for the query hash.
        var enrolment = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (enrolment.Outcome == OfflineReadOutcome.Failed)
        {
            return SealResult<IOpenedCopy>.Fail(SealFailure.Unavailable, "the enrolment could not be read now");
        }

        // An enrolment for another account on this computer counts as not enrolled.
        if (!enrolment.Found || enrolment.Value!.Account != account)
        {
            return SealResult<IOpenedCopy>.Fail(SealFailure.NotEnrolled, "this computer is not enrolled for the account");
        }

        var namingKey = await _keys.NamingKeyAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (namingKey is null)
        {
            return SealResult<IOpenedCopy>.Fail(SealFailure.Unavailable, "the naming key could not be read now");
        }

        NamingHasher? hasher = null;
        try
        {
            hasher = new NamingHasher(namingKey);

            // The naming key must be the one the enrolment names.
            if (!string.Equals(OfflineNamingKeys.Id(hasher), enrolment.Value.NamingKeyId, StringComparison.Ordinal))
            {
                return SealResult<IOpenedCopy>.Fail(
                    SealFailure.NotEnrolled, "the naming key is not the one this computer enrolled with");
            }

            // The as-of facts the freshness state does not read from time: the build time, the ack time.
            var asOf = new CopyAsOf(
                meta.CommittedGeneration,
                meta.BuiltAtUtc ?? meta.AckedAtUtc ?? DateTime.UnixEpoch,
                meta.UsableUntilUtc);

            var scope = OfflineScopes.Copy(account.TenantId, account.AccountId, enrolment.Value.DeviceId);
            var opened = new OpenedCopy(account, ring.Ring, committed.Manifest!, scope, hasher, asOf, _files, _upgraders, _logger);
            // Ownership of the hasher passes to the opened copy; clearing the local keeps the
            // finally block from disposing it.
            hasher = null;
            return SealResult<IOpenedCopy>.Ok(opened);
        }
        finally
        {
            hasher?.Dispose();
            // The raw naming key is zeroed on every path; the hasher keeps what it needs.
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(namingKey);
        }
    }

    /// <inheritdoc />
    public async Task<OfflineWrite> ResealRingAsync(
        OfflineAccount account,
        KeyRing ring,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ring);

        // What the last handout of the ring recorded: its epoch, and the pending wraps it already carried.
        _handedOut.TryRemove(account, out var handedOut);

        var pinKey = await _pinKeys.CurrentAsync(account, cancellationToken).ConfigureAwait(false);
        if (pinKey is null)
        {
            return OfflineWrite.NotKept("There is no PIN key to seal the key ring to.");
        }

        var deviceId = await DeviceIdAsync(account, cancellationToken).ConfigureAwait(false);
        // An enrolment with an empty device id counts as not enrolled.
        if (deviceId is not { } held)
        {
            return OfflineWrite.NotKept("This computer is not enrolled for the account.");
        }

        // The file read, the holding check, and the write all run under the copy lock: an erase between
        // them would republish keys into a copy just erased.
        using var lockHandle = await _files.TryLockAsync(
            account, OfflineLock.Copy, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);
        if (lockHandle is null)
        {
            return OfflineWrite.NotKept("The offline copy is busy.");
        }

        // An erase or reset that ran between the handout and the lock rotated the epoch, and the save is
        // not kept.
        if (handedOut is not null && handedOut.Epoch != _epochs.Of(account))
        {
            return OfflineWrite.NotKept("The offline copy was erased or reset after the unlock.");
        }

        var current = await _files.ReadAsync(account, "offline/keyring.bin", cancellationToken).ConfigureAwait(false);
        if (current.Outcome == OfflineReadOutcome.Failed)
        {
            return OfflineWrite.NotKept(current.Why ?? "The file could not be read.");
        }

        if (!current.Found)
        {
            return OfflineWrite.NotKept("The key ring is no longer on this computer; the copy was erased or reset.");
        }

        var committed = await ReadCommittedAsync(account, cancellationToken).ConfigureAwait(false);
        if (committed.Failure is not null)
        {
            return OfflineWrite.NotKept(committed.Why ?? "The file could not be read.");
        }

        if (!committed.Held)
        {
            return OfflineWrite.NotKept("This computer holds no offline copy for the account now.");
        }

        // The file on the disk is read for its erased keys and its pending wraps — only when its ring key
        // is wrapped to the current PIN key.
        var currentState = KeyRingFile.Read(current.Bytes);
        // A ring file sealed to an older PIN key, or one that does not decode, gives no erased
        // keys and no pending wraps; the new seal starts from the ring passed in alone.
        var wrappedToPin = currentState is not null && currentState.RingKeyWrappedTo == pinKey.Id;
        var erased = wrappedToPin ? currentState!.Erased.ToHashSet() : new HashSet<SealKeyId>();

        // Keys erased on the disk since the handout are dropped before sealing, so a reseal never
        // brings an erased key back.
        foreach (var erasedKey in erased)
        {
            ring.Remove(erasedKey);
        }

        var addressing = OfflineScopes.Copy(account.TenantId, account.AccountId, held)
            .At("offline/keyring.bin");

        var sealed_ = ring.Seal(addressing, pinKey, _options.WriterVersion);

        // Pending wraps on the disk ride along: one already carried at the handout, one that cannot be
        // decoded, one to another PIN key, or one for a key the ring holds or erased, does not.
        if (wrappedToPin)
        {
            // Key ids the ring holds after the erased keys were removed; a pending wrap for one of
            // them would duplicate it.
            var trusted = ring.KeyIds.ToHashSet();
            foreach (var wrap in currentState!.Pending)
            {
                var fingerprint = KeyRingFile.Fingerprint(wrap);
                // A wrap whose fingerprint was already in the ring at the handout is skipped; the
                // ring passed in carries it already, or dropped it on purpose.
                if (handedOut is not null && handedOut.Pending.Contains(fingerprint))
                {
                    continue;
                }

                var decoded = WrappedKey.FromBytes(wrap);
                if (!decoded.Succeeded || decoded.Value!.WrappedTo != pinKey.Id ||
                    trusted.Contains(decoded.Value.KeyId) || erased.Contains(decoded.Value.KeyId))
                {
                    continue;
                }

                // A wrap the ring refuses to add is dropped silently; the seal stays valid without
                // it.
                var addOutcome = KeyRing.AddPending(sealed_, decoded.Value);
                if (addOutcome.Succeeded)
                {
                    sealed_ = addOutcome.Value!;
                }
            }
        }

        return await _files.WriteAsync(account, "offline/keyring.bin", sealed_, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<OfflineWrite> ResetForNewPinKeyAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => ResetAsync(account, keepDamagedRing: false, cancellationToken);

    /// <summary>
    /// The reset the client reaches when the key ring does not open: an unreadable ring file is kept as
    /// set aside, never deleted.
    /// </summary>
    internal Task<OfflineWrite> ResetForLostRingAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => ResetAsync(account, keepDamagedRing: true, cancellationToken);

    private async Task<OfflineWrite> ResetAsync(
        OfflineAccount account,
        bool keepDamagedRing,
        CancellationToken cancellationToken)
    {
        // A reset the store cannot make whole is NotKept, so the caller recovers.
        if (!account.IsComplete)
        {
            return OfflineWrite.NotKept("The path is not one this store keeps.");
        }

        // The epoch is rotated first, so an unlock between there and the deletions does not reseal.
        _epochs.Moved(account);
        _handedOut.TryRemove(account, out _);
        // Read before the lock and possibly null; a null PIN key leaves the record's PinKeyId
        // null.
        var pinKey = await _pinKeys.CurrentAsync(account, cancellationToken).ConfigureAwait(false);

        using var lockHandle = await _files.TryLockAsync(
            account, OfflineLock.Copy, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);
        if (lockHandle is null)
        {
            return OfflineWrite.NotKept("The offline copy is busy.");
        }

        if (keepDamagedRing)
        {
            // Only a ring file the store cannot open is set aside; the re-read is under this reset's own
            // lock.
            var current = await _files.ReadAsync(
                    account, "offline/keyring.bin", cancellationToken)
                .ConfigureAwait(false);
            // The default PublicKeyId only tells a readable file from a damaged one; a ring sealed
            // to any PIN key is not Damaged and is left for the delete below.
            if (current.Found &&
                KeyRingFile.StateOf(current.Bytes, default(PublicKeyId), out _) == KeyRingFileState.Damaged)
            {
                var setAside = await _files.SetAsideAsync(
                    account,
                    "offline/keyring.bin",
                    "The offline key ring did not open.",
                    cancellationToken).ConfigureAwait(false);

                if (!setAside)
                {
                    return OfflineWrite.NotKept("The offline key ring that did not open could not be set aside.");
                }
            }
        }

        // The record first, and its own write: a copy whose record cannot be cleared is not reset.
        var cleared = await _meta.UpdateAsync(
                account,
                current => current with
                {
                    CommittedGeneration = 0,
                    // The PIN key the copy is sealed to from now on.
                    PinKeyId = pinKey?.Id.ToString(),
                    KeyIds = [],
                    BuiltAtUtc = null,
                    AckedAtUtc = null,
                    UsableUntilUtc = null,
                    ExpiredSeenAtUtc = null
                },
                cancellationToken)
            .ConfigureAwait(false);

        if (cleared is null)
        {
            return OfflineWrite.NotKept("The offline copy's record could not be written.");
        }

        // Whatever a trusting pass read before the record cleared is now refused on any open's recheck.
        _epochs.Moved(account);

        var removedRing = await _files.DeleteAsync(account, "offline/keyring.bin", cancellationToken).ConfigureAwait(false);

        // Every page file of the copy.
        var removedPages = await DeleteCopyFilesAsync(account, cancellationToken).ConfigureAwait(false);

        // The ring and page deletes both run even if one fails; only the result is combined.
        return removedRing && removedPages ? OfflineWrite.Done : OfflineWrite.NotKept("Part of the old copy could not be deleted yet.");
    }

    /// <inheritdoc />
    public async Task<bool> EraseAsync(
        OfflineAccount account,
        CopyEraseReason reason,
        CancellationToken cancellationToken = default)
    {
        // False with nothing changed, so the caller sees the erase as not whole.
        if (!account.IsComplete)
        {
            return false;
        }

        // A ring handed out before this erase cannot be resealed after it.
        _epochs.Moved(account);
        _handedOut.TryRemove(account, out _);

        // The copy lock first, then the records' lock.
        using var lockHandle = await _files.TryLockAsync(account, OfflineLock.Copy, OfflineLocks.DiskWait, cancellationToken)
            .ConfigureAwait(false);
        // The ring goes first, so a partial erase leaves no key ring that could open the pages
        // still on disk. Without the copy lock a reseal may still write the ring back, so the
        // erase is then not whole.
        var gone = await _files.DeleteAsync(account, "offline/keyring.bin", cancellationToken).ConfigureAwait(false)
                   && lockHandle is not null;

        // The copy's records: the record, picks, and recents — three independent deletes, so one that
        // fails does not keep another from going.
        using (await _files.TryLockAsync(account, OfflineLock.Records, OfflineLocks.RecordsWait, cancellationToken)
                   .ConfigureAwait(false))
        {
            foreach (var sealedFile in new[] { "offline/meta.bin", "offline/picks.bin", "offline/recent.bin" })
            {
                gone &= await _files.DeleteAsync(account, sealedFile, cancellationToken).ConfigureAwait(false);
            }
        }

        // The pages.
        gone &= await DeleteCopyFilesAsync(account, cancellationToken).ConfigureAwait(false);
        // Moved again after the deletions, so a read that began during the erase cannot reseal
        // into what is left.
        _epochs.Moved(account);

        // The erase is whole only if none of the files can be read back and no page is left.
        foreach (var path in new[] { "offline/keyring.bin", "offline/meta.bin", "offline/picks.bin", "offline/recent.bin" })
        {
            var after = await _files.ReadAsync(account, path, cancellationToken).ConfigureAwait(false);
            // A Failed read counts as not gone, so an erase that cannot be confirmed returns
            // false.
            gone &= after.Outcome == OfflineReadOutcome.Absent;
        }

        var pages = await _files.ListAsync(account, "offline/copy/", cancellationToken).ConfigureAwait(false);
        // A listing that fails also counts as not gone.
        gone &= pages.Listed && pages.Paths.Count == 0;

        if (gone)
        {
            _logger?.LogInformation("The offline copy was erased on this computer ({Reason}); held work was kept", reason);
        }
        else
        {
            _logger?.LogWarning("The offline copy could not be erased whole on this computer yet ({Reason}); held work was kept", reason);
        }

        return gone;
    }

    /// <inheritdoc />
    public async Task<CopyOnDisk> ReadAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        var committed = await ReadCommittedAsync(account, cancellationToken).ConfigureAwait(false);
        if (!committed.Held)
        {
            return CopyOnDisk.None;
        }

        var manifest = committed.Manifest!;
        // Entry sizes are summed as long, so many pages cannot overflow int. For example, two
        // pages of 1,500 and 2,500 bytes with a 300-byte manifest and a 700-byte ring give 5,000.
        var sizeBytes = manifest.Entries.Sum(entry => (long)entry.Bytes);

        // The copy's own bytes on disk beyond its pages: the manifest and the key ring file.
        foreach (var path in new[] { CopyPaths.Manifest(manifest.Generation), "offline/keyring.bin" })
        {
            var read = await _files.ReadAsync(account, path, cancellationToken).ConfigureAwait(false);
            if (read.Found)
            {
                sizeBytes += read.Bytes.Length;
            }
        }

        return new CopyOnDisk(manifest.Generation, manifest.Entries.Count(entry => entry.Kind == "person"), sizeBytes);
    }

    // ------------------------------------------------------------------ the committed copy

    /// <inheritdoc />
    public async Task<CommittedCopy> ReadCommittedAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        var meta = await _meta.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (meta.Outcome == OfflineReadOutcome.Failed)
        {
            return CommittedCopy.Failed(SealFailure.Unavailable, meta.Why ?? "the copy's record could not be read now");
        }

        // A generation below 1 means no committed copy; 0 is what a reset writes. The record is
        // still passed on, so StatusAsync and the reset see its other fields.
        if (!meta.Found || meta.Value!.CommittedGeneration < 1)
        {
            return CommittedCopy.None(meta.Value);
        }

        var generation = meta.Value.CommittedGeneration;

        // The manifest under the generation's name; its own stored generation is checked too.
        var manifest = await OfflineHostRecords.ReadAsync<CopyManifestRecord>(
                _files, _keys, account, CopyManifestRecord.FileFor(generation), cancellationToken)
            .ConfigureAwait(false);
        if (manifest.Outcome == OfflineReadOutcome.Failed)
        {
            return CommittedCopy.Failed(SealFailure.Unavailable, manifest.Why ?? "the copy's manifest could not be read now");
        }

        // A manifest found under this generation's file name but storing a different generation,
        // or one that is not whole, is treated as no copy rather than as a failure.
        if (!manifest.Found || manifest.Value!.Generation != generation || !manifest.Value.IsWhole())
        {
            _logger?.LogWarning("The offline copy's manifest is missing or does not open; the next sync replaces the copy whole");
            return CommittedCopy.None(meta.Value);
        }

        return CommittedCopy.Of(meta.Value, manifest.Value);
    }

    // ------------------------------------------------------------ page set-asides

    /// <summary>
    /// Sets a page file that did not open aside, so the next sync sends it again. Only the failures after
    /// which the page never opens are set aside; a missed set-aside is safe, since every read checks the
    /// body anyway.
    /// </summary>
    internal static async Task SetAsideAsync(
        IOfflineFiles files, OfflineAccount account, string path, SealFailure failure,
        ILogger? logger, CancellationToken cancellationToken, bool keyGone = false)
    {
        // Any other failure is no verdict on the page, so the file is kept — unless the caller knows the
        // naming key is gone for good (`keyGone`).
        if (!keyGone && !NeverOpens.Contains(failure))
        {
            return;
        }

        // Under the copy lock: a set-aside under no lock could race an erase of the copy.
        using var lockHandle = await files.TryLockAsync(
                account, OfflineLock.Copy, TimeSpan.FromSeconds(2), cancellationToken)
            .ConfigureAwait(false);
        if (lockHandle is null)
        {
            return;
        }

        if (await files
                .SetAsideAsync(account, path, $"A page of the offline copy did not open ({failure}).", cancellationToken)
                .ConfigureAwait(false))
        {
            logger?.LogWarning("A page of the offline copy did not open ({Failure}) and was set aside; the next sync sends it again", failure);
        }
    }

    // ------------------------------------------------------------------------- helpers

    private async Task<Guid?> DeviceIdAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        var enrolment = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        return enrolment.Found && enrolment.Value!.Account == account && enrolment.Value.DeviceId != Guid.Empty
            ? enrolment.Value.DeviceId
            : null;
    }

    private async Task<bool> DeleteCopyFilesAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        var pages = await _files.ListAsync(account, "offline/copy/", cancellationToken).ConfigureAwait(false);
        // A listing that fails counts as not removed, so the reset or erase is reported as not
        // whole.
        if (!pages.Listed)
        {
            return false;
        }

        var removed = true;
        foreach (var path in pages.Paths)
        {
            removed &= await _files.DeleteAsync(account, path, cancellationToken).ConfigureAwait(false);
        }

        return removed;
    }

    // Failures after which the page never opens: a wrong unseal, a missing machine key, a wrong account,
    // or a page that does not match the place it was read from.
    private static readonly HashSet<SealFailure> NeverOpens =
    [
        SealFailure.AuthenticationFailed, SealFailure.MachineKeyGone, SealFailure.WrongAccount, SealFailure.Substituted
    ];

    /// <summary>
    /// Epoch at the handout and the fingerprints of the pending wraps the handed-out ring already
    /// carried.
    /// </summary>
    private sealed record RingHandedOut(int Epoch, HashSet<string> Pending);
}
