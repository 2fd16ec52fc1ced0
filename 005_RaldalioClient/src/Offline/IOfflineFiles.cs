/*
 * Defines the contract for an account's offline store: writing, reading, deleting, listing and
 * setting aside files, reporting free space, and taking named per-account locks. Reads and
 * listings return result records that tell a found file, an absent file and a failure with a
 * reason apart, so callers do not need to catch exceptions for these cases. The lock helpers set
 * how long each scope is waited for, the string that names it, which second lock may be taken
 * while one is held, and which waits a semaphore accepts.
 */
namespace Raldalio.Client.Offline;

public interface IOfflineFiles
{
    Task<OfflineWrite> WriteAsync(
        OfflineAccount account,
        string path,
        ReadOnlyMemory<byte> bytes,
        CancellationToken cancellationToken = default);

    Task<OfflineRead> ReadAsync(
        OfflineAccount account,
        string path,
        CancellationToken cancellationToken = default);

    Task<bool> DeleteAsync(
        OfflineAccount account,
        string path,
        CancellationToken cancellationToken = default);

    Task<OfflineList> ListAsync(
        OfflineAccount account,
        string prefix,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The default length comes from a full read. A found file yields its byte count, while both
    /// absent and failed yield null, so a caller cannot tell those two apart through this method.
    /// </summary>
    async Task<long?> LengthAsync(
        OfflineAccount account,
        string path,
        CancellationToken cancellationToken = default)
    {
        var read = await ReadAsync(account, path, cancellationToken).ConfigureAwait(false);
        return read.Found ? read.Bytes!.Length : null;
    }

    Task<bool> SetAsideAsync(
        OfflineAccount account,
        string path,
        string why,
        CancellationToken cancellationToken = default);

    Task<long?> FreeBytesAsync(CancellationToken cancellationToken = default);

    Task<IDisposable?> TryLockAsync(
        OfflineAccount account,
        OfflineLock scope,
        TimeSpan wait,
        CancellationToken cancellationToken = default);
}

public sealed record OfflineRead(
    OfflineReadOutcome Outcome,
    byte[]? Bytes,
    string? Why)
{
    /// <summary>
    /// Found results built here always carry bytes, which is what the null-forgiving access in
    /// LengthAsync relies on.
    /// </summary>
    public static OfflineRead Of(byte[] bytes) =>
        new(OfflineReadOutcome.Found, bytes ?? throw new ArgumentNullException(nameof(bytes)), null);

    public static OfflineRead Failed(string why) =>
        new(OfflineReadOutcome.Failed, null, why);

    /// <summary>
    /// Absent is one shared instance with neither bytes nor a reason.
    /// </summary>
    public static OfflineRead Absent { get; } = new(OfflineReadOutcome.Absent, null, null);

    public bool Found => Outcome == OfflineReadOutcome.Found;
}

public sealed record OfflineList(
    bool Listed,
    IReadOnlyList<string> Paths,
    string? Why)
{
    public static OfflineList Of(IReadOnlyList<string> paths) =>
        new(true, paths ?? throw new ArgumentNullException(nameof(paths)), null);

    /// <summary>
    /// A failed listing still carries an empty, non-null Paths list.
    /// </summary>
    public static OfflineList Failed(string why) =>
        new(false, Array.Empty<string>(), why);
}

public enum OfflineLock
{
    Copy = 1,
    Items,
    Outbox,
    Records,
    Refresh,
    /// <summary>The sitting's name for the lock the key ring is written under, the copy's.</summary>
    Disk = Copy,
}

public static class OfflineLocks
{
    /// <summary>
    /// The zero waits for Outbox and Refresh mean a single attempt that gives up at once if the
    /// lock is held.
    /// </summary>
    public static readonly TimeSpan RecordsWait = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan DiskWait = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan OutboxWait = TimeSpan.Zero;
    public static readonly TimeSpan RefreshWait = TimeSpan.Zero;

    /// <summary>
    /// Disk has the same value as Copy, so it passes too; any other integer cast to the enum does
    /// not.
    /// </summary>
    public static bool IsLock(OfflineLock scope) =>
        scope is OfflineLock.Copy
            or OfflineLock.Items
            or OfflineLock.Outbox
            or OfflineLock.Records
            or OfflineLock.Refresh;

    /// <summary>
    /// Disk maps to "copy" because it shares Copy's value.
    /// </summary>
    public static string Name(OfflineLock scope) => scope switch
    {
        OfflineLock.Copy => "copy",
        OfflineLock.Items => "items",
        OfflineLock.Outbox => "outbox",
        OfflineLock.Records => "records",
        OfflineLock.Refresh => "refresh",
        _ => throw new ArgumentOutOfRangeException(nameof(scope), "Not one of an account's locks."),
    };

    /// <summary>
    /// Allowed nesting order: while holding the first lock, only the listed second lock may be
    /// taken. Taking the same scope twice, or taking anything while holding Records, is refused.
    /// For example, Outbox then Items then Records is a permitted chain.
    /// </summary>
    public static bool MayTake(OfflineLock held, OfflineLock next) => (held, next) switch
    {
        (OfflineLock.Outbox, OfflineLock.Items) => true,
        (OfflineLock.Outbox, OfflineLock.Records) => true,
        (OfflineLock.Copy, OfflineLock.Records) => true,
        (OfflineLock.Items, OfflineLock.Records) => true,
        (OfflineLock.Refresh, OfflineLock.Copy) => true,
        (OfflineLock.Refresh, OfflineLock.Records) => true,
        _ => false,
    };

    /// <summary>
    /// Accepts exactly the waits SemaphoreSlim.WaitAsync takes without throwing: infinite, or zero
    /// up to int.MaxValue milliseconds. TimeSpan.FromSeconds(-2) fails.
    /// </summary>
    public static bool IsWait(TimeSpan wait) =>
        wait == Timeout.InfiniteTimeSpan
        || wait >= TimeSpan.Zero && wait.TotalMilliseconds <= int.MaxValue;
}
