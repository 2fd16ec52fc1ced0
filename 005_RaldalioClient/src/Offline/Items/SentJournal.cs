using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Text.Json;

namespace Raldalio.Client.Offline.Items;

/// <summary>This browser device's sent journal : the record of every outgoing
/// request it sent, kept so the person can be told what happened and a mutation
/// that was named but never answered can be repeated without creating a second.
/// One file for the account, sealed with the device's local key.
///
/// <para>A journal written in a version this build does not read is kept as it is,
/// and nothing is written over it.</para></summary>
public sealed class SentJournal
{
    private const string SentName = "items/sent.bin";
    private const string Kind = "item.sent-journal";
    private const int Version = 1;

    private readonly IOfflineFiles _files;
    private readonly IOfflineLocalKeys _keys;
    private readonly string _writerVersion;
    private readonly TimeProvider _clock;
    private readonly ILogger<SentJournal>? _logger;

    public SentJournal(IOfflineFiles files, IOfflineLocalKeys keys, string writerVersion,
        TimeProvider? clock = null, ILogger<SentJournal>? logger = null)
    {
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _keys = keys ?? throw new ArgumentNullException(nameof(keys));
        _writerVersion = writerVersion ?? throw new ArgumentNullException(nameof(writerVersion));
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
    }

    /// <summary>Read the journal for the account, or report that it cannot be read
    /// this time.</summary>
    public async Task<SentJournalRead> ReadAsync(OfflineAccount account,
        CancellationToken cancellationToken = default)
    {
        if (!account.IsComplete)
            return SentJournalRead.NotRead;

        using var local = await LocalAsync(account, cancellationToken).ConfigureAwait(false);
        return await ReadCoreAsync(account, local, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Write down an outgoing request as sent, replacing any entry under the
    /// same request key.</summary>
    public Task<bool> RecordSentAsync(OfflineAccount account, SentJournalEntry entry,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entry);
        if (string.IsNullOrEmpty(entry.RequestKey))
            throw new ArgumentException("A sent entry names its key.", nameof(entry));

        // Entries with this request key are dropped and the new entry goes last, so a repeated key
        // keeps only the latest entry. Key comparison is ordinal, so keys differing only in case
        // stay apart.
        return ChangeAsync(account, file => file with
        {
            Entries = new ApiList<SentJournalEntry>([
                .. file.Entries.Where(e => !string.Equals(e.RequestKey, entry.RequestKey, StringComparison.Ordinal)),
                entry
            ])
        }, cancellationToken);
    }

    /// <summary>Drop every entry whose window has closed.</summary>
    public Task<bool> PruneAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        ChangeAsync(account, file => file, cancellationToken);

    /// <summary>Remove the entries of one held item from the journal.</summary>
    public Task<bool> DismissAsync(OfflineAccount account, Guid itemId,
        CancellationToken cancellationToken = default) =>
        ChangeAsync(account, file => file with
        {
            Entries = file.Entries.Where(e => e.ItemId != itemId).ToList()
        }, cancellationToken);

    /// <summary>Change the journal and write it back, waiting a moment if the lock is
    /// busy. A journal that will not open is set aside only when the file really says
    /// so.</summary>
    public Task<bool> ChangeAsync(OfflineAccount account, Func<SentJournalFile, SentJournalFile> change,
        CancellationToken cancellationToken = default) =>
        ChangeCoreAsync(account, change, OfflineLocks.DiskWait, cancellationToken);

    /// <summary>Change the journal only if the lock is free at this instant, without
    /// waiting for it.</summary>
    public Task<bool> TryChangeNowAsync(OfflineAccount account, Func<SentJournalFile, SentJournalFile> change,
        CancellationToken cancellationToken = default) =>
        ChangeCoreAsync(account, change, TimeSpan.Zero, cancellationToken);

    /// <summary>How many outgoing requests are waiting on the person. Zero while the
    /// journal cannot be read, like an empty list.</summary>
    public async Task<int> NeedsYouAsync(OfflineAccount account,
        CancellationToken cancellationToken = default)
    {
        var read = await ReadAsync(account, cancellationToken).ConfigureAwait(false);
        // Zero also covers a journal that cannot be read, so a count of zero does not prove the
        // list is empty.
        return read.Read ? read.File.Entries.Count(entry => entry.State == SentJournalState.NeedsYou) : 0;
    }

    private async Task<bool> ChangeCoreAsync(OfflineAccount account, Func<SentJournalFile, SentJournalFile> change,
        TimeSpan wait, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);
        if (!account.IsComplete)
            return false;

        // The items lock is taken before the read and held until the write ends, so two changes
        // cannot each read the same file and have one write drop the other's entry.
        using var held = await _files.TryLockAsync(account, OfflineLock.Items, wait, cancellationToken).ConfigureAwait(false);
        if (held is null)
            return false;

        // The key is disposed with this scope, after sealing, because the envelope is built inside
        // the same using block.
        using var local = await LocalAsync(account, cancellationToken).ConfigureAwait(false);
        if (local is null)
            return false;

        var read = await ReadCoreAsync(account, local, cancellationToken).ConfigureAwait(false);
        if (!read.Read)
        {
            // Only a file that will never open on this device is replaced. A file of another
            // schema version, or one that could not be read this time, leaves the change undone
            // and returns false.
            if (!read.NeverOpens)
                return false;  // a write this build cannot perform may need to keep it for an upgraded one: say nothing
            // The unreadable file is moved aside before a new one is written, so a write never
            // lands on top of it; if it cannot be moved, nothing is written.
            if (!await _files.SetAsideAsync(account, SentName,
                "The Sent journal did not open.", cancellationToken).ConfigureAwait(false))
                return false;
            _logger?.LogWarning("A Sent journal that will not open was set aside");
            // From here the change applies to an empty journal, as if no file had existed.
            read = new SentJournalRead(Read: true, File: SentJournalFile.Empty, NeverOpens: false, NotThisBuilds: false);
        }

        // The file is pruned every time it is changed: a repeat that never happens is
        // not remembered past its window.
        var changed = change(read.File);
        // The time is read after the change has run, so an entry the change just added is also
        // measured against the current time.
        var now = _clock.GetUtcNow();
        var file = SentJournalFormat.Pruned(changed, now.UtcDateTime);

        // This is a field-by-field comparison, because a with-expression always makes a new
        // instance even when nothing differs. SequenceEqual relies on how the entries compare for
        // equality.
        if (Same(file, read.File))
            return true;  // no repeat, no new entry, no prune to speak of: nothing to write

        byte[] envelope;
        try
        {
            var document = SealedDocument.Create(Kind, Version, _writerVersion, file);
            envelope = SealedEnvelope.Seal(document, local.Key, local.Scope.At(SentName));
        }
        catch (Exception ex) when (ex is ArgumentException or JsonException or CryptographicException)
        {
            _logger?.LogWarning("The Sent journal was not kept: it could not be sealed ({Exception})", ex.GetType().Name);
            return false;  // keeping what was already there is better than nothing
        }

        var write = await _files.WriteAsync(account, SentName, envelope, cancellationToken).ConfigureAwait(false);
        if (!write.Kept)
            _logger?.LogWarning("The Sent journal was not kept: {Why}", write.Why);
        return write.Kept;
    }

    private static bool Same(SentJournalFile a, SentJournalFile b) =>
        a.Epoch == b.Epoch && a.Start == b.Start && a.Heard == b.Heard && a.HeardReason == b.HeardReason
        && a.Entries.SequenceEqual(b.Entries);

    private async Task<SentJournalRead> ReadCoreAsync(OfflineAccount account, LocalSeal? local,
        CancellationToken cancellationToken)
    {
        var read = await _files.ReadAsync(account, SentName, cancellationToken).ConfigureAwait(false);
        // A missing file reads as an empty journal, so the first change on a device writes a new
        // file instead of failing.
        if (read.Outcome == OfflineReadOutcome.Absent)
            return new SentJournalRead(Read: true, File: SentJournalFile.Empty, NeverOpens: false, NotThisBuilds: false);
        // Without the device key, a file that exists counts as not read. It is never treated as
        // unopenable, so it is never set aside for that reason.
        if (!read.Found || local is null)
            return SentJournalRead.NotRead;

        var open = SealedEnvelope.Open(read.Bytes, local.Key, local.Scope.At(SentName));
        if (!open.Succeeded)
            return new SentJournalRead(Read: false, File: SentJournalFile.Empty,
                NeverOpens: NeverOpens.Contains(open.Failure!.Value), NotThisBuilds: false);

        var document = open.Value!;
        if (document.Kind != Kind)
            return new SentJournalRead(Read: false, File: SentJournalFile.Empty, NeverOpens: true, NotThisBuilds: false);

        // A version this build does not read is left alone, and nothing is written
        // over it with this build either.
        if (document.SchemaVersion != Version)
            return new SentJournalRead(Read: false, File: SentJournalFile.Empty, NeverOpens: false, NotThisBuilds: true);

        try
        {
            var file = document.Read<SentJournalFile>();
            // A null document is treated as unopenable. Null entries read as an empty list, so
            // callers can count and filter without checking for null.
            return file is null
                ? new SentJournalRead(Read: false, File: SentJournalFile.Empty, NeverOpens: true, NotThisBuilds: false)
                : new SentJournalRead(Read: true,
                    File: file with { Entries = file.Entries ?? Array.Empty<SentJournalEntry>() },
                    NeverOpens: false, NotThisBuilds: false);
        }
        catch (JsonException)
        {
            return new SentJournalRead(Read: false, File: SentJournalFile.Empty, NeverOpens: true, NotThisBuilds: false);
        }
    }

    /// <summary>The key and where it applies ; empty when nobody has verified this
    /// device, which is the same reason nothing on it may be read.</summary>
    private async Task<LocalSeal?> LocalAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        var machine = await _keys.MachineIdAsync(cancellationToken).ConfigureAwait(false);
        // A missing or empty machine id gives no key, because the sealing scope is tied to the
        // installation.
        if (machine is not { } installation || installation == Guid.Empty)
            return null;

        // The key is requested for read-only use even on the write path; the same key both opens
        // and seals the file.
        var key = await _keys.LocalKeyAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        return key is null ? null : new LocalSeal(key, OfflineScopes.Local(account.TenantId, account.AccountId, installation));
    }

    /// <summary>Seal failures after which the journal will never open on this device;
    /// such a journal is set aside before a new one is written.</summary>
    private static readonly HashSet<SealFailure> NeverOpens =
    [
        SealFailure.RemovedKey, SealFailure.TenantMismatch, SealFailure.AccountMismatch,
        SealFailure.ComponentMismatch, SealFailure.MachineMismatch
    ];

    private sealed class LocalSeal(ContentKey key, SealScope scope) : IDisposable
    {
        public ContentKey Key { get; } = key;
        public SealScope Scope { get; } = scope;
        public void Dispose() => Key.Dispose();
    }
}
