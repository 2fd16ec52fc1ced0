using System.Security.Cryptography;

using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline;

/// <summary>
/// An in-memory <see cref="IOfflineLocalKeys"/> for headless and
/// throwaway callers: good for the one test host a process will ever run in,
/// and not a substitute for a store on a client that stays.
/// </summary>
public sealed class MemoryOfflineLocalKeys : IOfflineLocalKeys
{
    private readonly object _gate = new();
    private readonly Dictionary<OfflineAccount, (byte[] Key, byte[] Naming)> _keys = new();
    private Guid? _machineId;

    public Task<Guid?> MachineIdAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (_gate)
        {
            // The id is made once, on first request, and kept for the life of this instance; a new
            // instance gives a new id.
            var id = _machineId ?? (_machineId = Guid.NewGuid()).Value;
            return Task.FromResult<Guid?>(id);
        }
    }

    public Task<ContentKey?> LocalKeyAsync(
        OfflineAccount account, OfflineKeyUse use = OfflineKeyUse.ReadOrMake,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!account.IsComplete)
        {
            return Task.FromResult<ContentKey?>(null);
        }

        lock (_gate)
        {
            // ContentKey is built from the stored bytes on each call, under the lock so a
            // concurrent Forget cannot zero them midway.
            return Task.FromResult(KeysFor(account, use) is { } keys ? ContentKey.FromBytes(keys.Key) : null);
        }
    }

    public Task<byte[]?> NamingKeyAsync(
        OfflineAccount account, OfflineKeyUse use = OfflineKeyUse.ReadOrMake,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!account.IsComplete)
        {
            return Task.FromResult<byte[]?>(null);
        }

        lock (_gate)
        {
            // A copy: a caller that zeros its copy must not zero the one
            // kept here.
            return Task.FromResult(KeysFor(account, use) is { } keys ? keys.Naming.ToArray() : null);
        }
    }

    /// <summary>
    /// Always returns true, whether or not the account had keys.
    /// </summary>
    public Task<bool> ForgetAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (_gate)
        {
            if (_keys.Remove(account, out var forgotten))
            {
                // Wiped even here, where the bytes only sit in memory.
                CryptographicOperations.ZeroMemory(forgotten.Key);
                CryptographicOperations.ZeroMemory(forgotten.Naming);
            }
        }

        // Gone or never there: either way the account has no keys now.
        return Task.FromResult(true);
    }

    /// <summary>
    /// The account's keys, made on a writing read and never on a reading
    /// one: a client that has not written this account has no local key
    /// yet, and the open that reports that must find the account without
    /// one rather than find a key it made to say so.
    /// </summary>
    private (byte[] Key, byte[] Naming)? KeysFor(OfflineAccount account, OfflineKeyUse use)
    {
        if (_keys.TryGetValue(account, out var keys))
        {
            return keys;
        }

        // Only ReadOrMake creates keys; any other use leaves a missing account without keys.
        if (use != OfflineKeyUse.ReadOrMake)
        {
            return null;
        }

        // The local key is 32 random bytes; the naming key comes from NamingHasher and is kept
        // alongside it until forgotten.
        keys = (RandomNumberGenerator.GetBytes(32), NamingHasher.GenerateKey());
        _keys[account] = keys;
        return keys;
    }
}
