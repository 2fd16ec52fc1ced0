/*
 * Keeps an account's offline files in memory, keyed by the account's folder and the canonical
 * path. Each file operation first checks that the account is complete and the path passes
 * OfflineFileRules, and only then checks the refuse switches, so a bad path reports NotAllowed
 * even while reads or writes are refused. Bytes are copied going in and coming out, so callers
 * never share arrays with the store. Locks are one-slot semaphores per folder and scope, released
 * through a handle that frees the slot once however often it is disposed.
 */
using System.Collections.Concurrent;

namespace Raldalio.Client.Offline;

public sealed class MemoryOfflineFiles : IOfflineFiles
{
    private readonly ConcurrentDictionary<(string Folder, string Path), byte[]> _files = new();
    private readonly ConcurrentDictionary<(string Folder, OfflineLock Scope), SemaphoreSlim> _locks = new();
    /// <summary>
    /// Set-aside files leave _files and are kept here with their bytes and reason, in the order
    /// they were set aside.
    /// </summary>
    private readonly ConcurrentQueue<(string Folder, string Path, string Why, byte[] Bytes)> _setAside = new();

    /// <summary>
    /// Makes WriteAsync report DiskRefused once its path checks pass.
    /// </summary>
    public bool RefuseWrites { get; set; }

    /// <summary>
    /// Makes ReadAsync and ListAsync fail; DeleteAsync and SetAsideAsync ignore it.
    /// </summary>
    public bool RefuseReads { get; set; }

    /// <summary>
    /// FreeBytesAsync reports this value as is; writes neither consult nor reduce it.
    /// </summary>
    public long? FreeBytes { get; set; } = long.MaxValue;

    /// <summary>
    /// A snapshot copy without the bytes, so later set-asides do not change a list already
    /// returned.
    /// </summary>
    public IReadOnlyList<(string Folder, string Path, string Why)> SetAside =>
        _setAside.Select(entry => (entry.Folder, entry.Path, entry.Why)).ToList();

    public Task<OfflineWrite> WriteAsync(
        OfflineAccount account,
        string path,
        ReadOnlyMemory<byte> bytes,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!account.IsComplete || !OfflineFileRules.TryFile(path, out var canonical))
            return Task.FromResult(OfflineWrite.NotKept(OfflineFileRules.NotAllowed));
        if (RefuseWrites) return Task.FromResult(OfflineWrite.NotKept(OfflineFileRules.DiskRefused));

        // Keyed by the canonical form rather than the path as given; a second write to the same
        // key replaces the first.
        _files[(account.Folder, canonical)] = bytes.ToArray();
        return Task.FromResult(OfflineWrite.Done);
    }

    public Task<OfflineRead> ReadAsync(
        OfflineAccount account,
        string path,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!account.IsComplete || !OfflineFileRules.TryFile(path, out var canonical))
            return Task.FromResult(OfflineRead.Failed(OfflineFileRules.NotAllowed));
        if (RefuseReads) return Task.FromResult(OfflineRead.Failed(OfflineFileRules.CouldNotRead));

        return Task.FromResult(
            _files.TryGetValue((account.Folder, canonical), out var found)
                ? OfflineRead.Of(found.ToArray())
                : OfflineRead.Absent);
    }

    public Task<bool> DeleteAsync(
        OfflineAccount account,
        string path,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!account.IsComplete || !OfflineFileRules.TryFile(path, out var canonical)) return Task.FromResult(false);

        // Reports true whether or not a file was there; only a bad account or path gives false.
        _files.TryRemove((account.Folder, canonical), out _);
        return Task.FromResult(true);
    }

    public Task<OfflineList> ListAsync(
        OfflineAccount account,
        string prefix,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!account.IsComplete || !OfflineFileRules.TryFolder(prefix, out var folder))
            return Task.FromResult(OfflineList.Failed(OfflineFileRules.NotAllowed));
        if (RefuseReads) return Task.FromResult(OfflineList.Failed(OfflineFileRules.CouldNotList));

        var accountFolder = account.Folder;
        // A prefix match on the canonical folder string: listing "items/" returns "items/a" and
        // "items/b/c", sorted by ordinal comparison.
        return Task.FromResult(OfflineList.Of(_files.Keys
            .Where(key => key.Folder == accountFolder && key.Path.StartsWith(folder, StringComparison.Ordinal))
            .Select(key => key.Path)
            .Order(StringComparer.Ordinal)
            .ToList()));
    }

    public Task<bool> SetAsideAsync(
        OfflineAccount account,
        string path,
        string why,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!account.IsComplete || !OfflineFileRules.TryFile(path, out var canonical)) return Task.FromResult(false);

        // Returns true even when no file existed, in which case nothing is queued; a null reason
        // is stored as an empty string.
        if (_files.TryRemove((account.Folder, canonical), out var bytes))
            _setAside.Enqueue((account.Folder, canonical, why ?? string.Empty, bytes));
        return Task.FromResult(true);
    }

    public Task<long?> FreeBytesAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(FreeBytes);
    }

    public async Task<IDisposable?> TryLockAsync(
        OfflineAccount account,
        OfflineLock scope,
        TimeSpan wait,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Any invalid input, including a token whose source has been disposed, yields null instead
        // of an exception.
        if (!account.IsComplete || !OfflineLocks.IsLock(scope) || !OfflineLocks.IsWait(wait) || !IsUsable(cancellationToken))
            return null;

        // Disk and Copy share a value and therefore one semaphore. The semaphore is not
        // re-entrant, so taking the same scope twice without releasing it waits or times out.
        var gate = _locks.GetOrAdd((account.Folder, scope), _ => new SemaphoreSlim(1, 1));
        // WaitAsync returns false on timeout, which gives null; cancellation during the wait
        // throws instead.
        return await gate.WaitAsync(wait, cancellationToken).ConfigureAwait(false) ? new Release(gate) : null;
    }

    private static bool IsUsable(CancellationToken cancellationToken)
    {
        // A token that cannot be cancelled has no source that could have been disposed.
        if (!cancellationToken.CanBeCanceled) return true;
        try
        {
            // Reading WaitHandle throws ObjectDisposedException once the token's source is
            // disposed, which is how a disposed source is detected here.
            _ = cancellationToken.WaitHandle;
            return true;
        }
        catch (ObjectDisposedException)
        {
            return false;
        }
    }

    private sealed class Release : IDisposable
    {
        private readonly SemaphoreSlim _gate;
        private int _released;

        public Release(SemaphoreSlim gate) => _gate = gate;

        public void Dispose()
        {
            // Interlocked.Exchange lets only the first Dispose release the semaphore, so a second
            // dispose cannot free a slot someone else now holds.
            if (Interlocked.Exchange(ref _released, 1) == 0) _gate.Release();
        }
    }
}
