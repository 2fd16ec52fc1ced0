using System.Collections.Concurrent;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// Whether one signed-in account keeps a copy on this device already, and how big it is. Asked once
/// at sign-in so a switch can carry on without re-decrypting, and a returning account starts from
/// its own copy at once rather than from nothing: a reviewer does not walk the caseload twice.
/// </summary>
public sealed record CopyOnDisk(int Generation, int People, long Bytes)
{
    /// <summary>
    /// Generation zero with no people and no bytes: what a session reports when it has no copy to
    /// start from.
    /// </summary>
    public static CopyOnDisk None { get; } = new(0, 0, 0);
}

/// <summary>
/// Every place a copy is written checks here first, and a write through one that has been turned
/// away fails. A call left over after a sign-out must neither recreate the copy the sign-out
/// removed, nor discard the one a switch arrived with, nor take a tombstone with it.
/// </summary>
public sealed class CopyEpochs
{
    /// <summary>
    /// An account never moved reads as epoch zero, so the first sign-in or sign-out makes it one
    /// and voids any write that entered at zero.
    /// </summary>
    private readonly ConcurrentDictionary<OfflineAccount, int> _counts = new();

    /// <summary>The epoch a write entered with, for it to be checked against again when it arrives.</summary>
    public int Of(OfflineAccount account) => _counts.TryGetValue(account, out var count) ? count : 0;

    /// <summary>The account was signed in or out; a write that began before this is void.</summary>
    public void Moved(OfflineAccount account) => _counts.AddOrUpdate(account, 1, static (_, count) => count + 1);
}

/// <summary>Answers nothing, so a session that cannot see the store at all asks and finds nothing.</summary>
public sealed class NoCopyOnDisk : ICopyOnDisk
{
    public Task<CopyOnDisk> ReadAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(CopyOnDisk.None);
    }
}
