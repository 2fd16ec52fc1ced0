using System.Collections.Concurrent;
using System.Text.Json;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Copy;

/// <summary>One person's opened copy.</summary>
/// <remarks>
/// Holds the manifest for as long as the copy is open. Reads of the pages are served from a
/// record cache once a page has read cleanly, and go back to the device until then.
/// </remarks>
internal sealed class OpenedCopy : IOpenedCopy
{
    private readonly OfflineAccount _account;
    private readonly KeyRing _ring;
    private readonly CopyManifestRecord _manifest;
    private readonly SealScope _scope;
    private readonly NamingHasher _naming;
    private readonly IOfflineFiles _files;
    private readonly SchemaUpgraders _upgraders;
    private readonly ILogger _logger;

    // Clean pages, by kind and person. A page that could not be read is not here: it is asked
    // again each time, which is how a key that arrives later reads the page.
    private readonly ConcurrentDictionary<(string Kind, string Name), object> _pages = new();

    // Held while a page is opened with the key ring and while the copy is marked disposed, so a
    // seal is never opened with a ring that is being torn down.
    private readonly object _gate = new();
    private bool _disposed;

    public OpenedCopy(
        OfflineAccount account, KeyRing ring, CopyManifestRecord manifest, SealScope scope,
        NamingHasher naming, CopyAsOf asOf, IOfflineFiles files, SchemaUpgraders upgraders,
        ILogger logger)
    {
        _account = account;
        _ring = ring;
        _manifest = manifest;
        _scope = scope;
        _naming = naming;
        AsOf = asOf;
        _files = files;
        _upgraders = upgraders;
        _logger = logger;
    }

    /// <inheritdoc />
    public CopyAsOf AsOf { get; }

    /// <inheritdoc />
    public Task<CopyRead<CopyPerson>> PersonAsync(int personId,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        // Ids of zero or below are never looked up, and they set nothing aside.
        if (personId <= 0) return Task.FromResult(CopyRead<CopyPerson>.NotInCopy);
        var name = CopyPaths.PersonName(_naming, personId);
        return ReadAsync<CopyPerson>("person", name, person => person.PersonId == personId,
            cancellationToken);
    }

    /// <inheritdoc />
    public Task<CopyRead<CopyDirectory>> DirectoryAsync(
        CancellationToken cancellationToken = default)
        => ReadAsync<CopyDirectory>("directory", "directory", null, cancellationToken);

    /// <inheritdoc />
    public Task<CopyRead<CopyReference>> ReferenceAsync(
        CancellationToken cancellationToken = default)
        => ReadAsync<CopyReference>("reference", "reference", null, cancellationToken);

    /// <inheritdoc />
    public Task<CopyRead<CopyHolder>> HolderAsync(
        CancellationToken cancellationToken = default)
        => ReadAsync<CopyHolder>("holder", "holder", null, cancellationToken);

    /// <inheritdoc />
    public Task<CopyRead<CopyDeadlines>> DeadlinesAsync(
        CancellationToken cancellationToken = default)
        => ReadAsync<CopyDeadlines>("deadlines", "deadlines", null, cancellationToken);

    /// <inheritdoc />
    public Task<CopyRead<CopyRoster>> RosterAsync(
        CancellationToken cancellationToken = default)
        => ReadAsync<CopyRoster>("roster", "roster", null, cancellationToken);

    /// <inheritdoc />
    public void Dispose()
    {
        // The flag is set and the cache emptied under the gate, so a read already past its check
        // cannot store a page into a copy being disposed.
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            _pages.Clear();
        }

        // The ring and hasher are disposed outside the gate; any open that began earlier held the
        // gate, so it has finished before the flag went up.
        _ring.Dispose();
        _naming.Dispose();
    }

    private async Task<CopyRead<T>> ReadAsync<T>(string kind, string name,
        Func<T, bool>? check, CancellationToken cancellationToken) where T : class
    {
        ThrowIfDisposed();

        // A page already read cleanly, served again without touching the device or the seal.
        if (_pages.TryGetValue((kind, name), out var cached) && cached is T found)
            return CopyRead<T>.Of(found);

        // A page the manifest does not list is reported as not in the copy, not as unreadable, and
        // nothing is set aside.
        var entry = _manifest.Find(kind, name);
        if (entry is null) return CopyRead<T>.NotInCopy;

        var raw = await _files.ReadAsync(_account, entry.Path, cancellationToken)
            .ConfigureAwait(false);
        // A file missing from the device also counts as not in the copy, while any other failed
        // read is treated as malformed, without being set aside.
        if (raw.Outcome == OfflineReadOutcome.Absent)
            return CopyRead<T>.NotInCopy;
        if (!raw.Found)
            return CopyRead<T>.Unreadable(SealFailure.Malformed);

        var parsed = CopyPage.FromSealed(entry.Path, raw.Bytes);
        if (!parsed.Succeeded)
            return await UnreadableAsync<T>(entry, parsed.Failure!.Value, cancellationToken)
                .ConfigureAwait(false);

        // The manifest names the key each page is sealed to: a page sealed to another key is not
        // the one the copy says it is, whatever else checks out.
        if (parsed.Value!.KeyId.ToString() != entry.KeyId)
            return await UnreadableAsync<T>(entry, SealFailure.Poisoned, cancellationToken)
                .ConfigureAwait(false);

        Raldalio.Core.Offline.Sealing.SealResult<SealedDocument> opened;
        // The open runs under the gate so the ring cannot be disposed partway through it; the
        // disposed check is repeated because the file read before it was awaited.
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            opened = parsed.Value.Open(_scope, _ring);
        }

        if (!opened.Succeeded)
        {
            var failure = opened.Failure!.Value;

            // A key that is not heard now may be heard once it arrives, so the page is left to be
            // read then.
            if (failure == SealFailure.KeyMissing && await KeyGoneAsync(parsed.Value.KeyId,
                    cancellationToken).ConfigureAwait(false))
            {
                return await UnreadableAsync<T>(entry, failure, cancellationToken, keyGone: true)
                    .ConfigureAwait(false);
            }

            return await UnreadableAsync<T>(entry, failure, cancellationToken)
                .ConfigureAwait(false);
        }

        var document = opened.Value!;
        // The kind and the content hash are checked after opening, so a page sealed correctly but
        // swapped for another kind or body is still treated as poisoned.
        if (document.Kind != CopyKinds.ForPage(kind)
            || CopyHashes.Content(document.Body.Span) != entry.ContentHash)
            return await UnreadableAsync<T>(entry, SealFailure.Poisoned, cancellationToken)
                .ConfigureAwait(false);

        // Pages are upgraded toward schema version 1, the shape the readers below expect.
        var shaped = _upgraders.Upgrade(document, 1);
        if (!shaped.Succeeded)
            return await UnreadableAsync<T>(entry, shaped.Failure!.Value, cancellationToken)
                .ConfigureAwait(false);

        T? value;
        try
        {
            value = shaped.Value!.Read<T>(OfflineCopyJson.Options);
        }
        catch (JsonException)
        {
            value = null;
        }

        // A null result, a JSON error or a failed check such as a person id mismatch are all
        // reported as a context mismatch.
        if (value is null || (check is not null && !check(value)))
            return await UnreadableAsync<T>(entry, SealFailure.ContextMismatch, cancellationToken)
                .ConfigureAwait(false);

        // Only values that passed every check are cached; storing under the gate keeps Dispose
        // from clearing the cache and then having a late page added to it.
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            _pages[(kind, name)] = value;
        }

        return CopyRead<T>.Of(value);
    }

    private async Task<CopyRead<T>> UnreadableAsync<T>(CopyManifestRecordEntry entry,
        SealFailure failure, CancellationToken cancellationToken, bool keyGone = false)
        where T : class
    {
        await OfflineCopyStore.SetAsideAsync(_files, _account, entry.Path, failure, _logger,
                cancellationToken, keyGone)
            .ConfigureAwait(false);
        return CopyRead<T>.Unreadable(failure);
    }

    private async Task<bool> KeyGoneAsync(SealKeyId keyId, CancellationToken cancellationToken)
    {
        var raw = await _files.ReadAsync(_account, "offline/keyring.bin",
            cancellationToken).ConfigureAwait(false);
        // A failed read of the ring cannot show that the key is gone, so the page is left to be
        // read again.
        if (raw.Outcome == OfflineReadOutcome.Failed) return false;
        // With no ring file at all, no pending key remains that could still arrive.
        if (!raw.Found) return true;

        // The result is read for a ring that is neither damaged nor of a newer format, so layout
        // is set whenever this line is reached.
        var state = KeyRingFile.StateOf(raw.Bytes, default, out var layout);

        // A ring that is damaged on the device holds no pending key that could still arrive.
        if (state == KeyRingFileState.Damaged) return true;

        // A ring written by a newer build is one this build cannot read, so whether one of its
        // keys has come back is not knowable from here.
        if (state == KeyRingFileState.NewerFormat) return false;

        return !layout!.PendingKeyIds.Contains(keyId);
    }

    private void ThrowIfDisposed()
    {
        // Reads take the same gate as Dispose, so a read never sees a half-set flag.
        lock (_gate) ObjectDisposedException.ThrowIf(_disposed, this);
    }
}
