using Raldalio.Application.DTOs.Management;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The server's own account of how it behaved over a period — the reading the
/// manager compares with a workstation. <b>Never</b>
/// <c>IDataBroker</c> — these are the actual numbers off the server or its
/// database.
/// </summary>
public interface IServerReadingService
{
    /// <summary>The server finishing a request, measured from it starting to the
    /// reply being complete, and DB query time on its own.</summary>
    Task<RequestSpeedReading> GetRequestsAsync(int days,
        CancellationToken ct = default);

    /// <summary>Now, measured rather than remembered: connections, busy DB
    /// sessions, blocked tasks, thread starvation, GC and CPU pressure.</summary>
    Task<NowReading> GetNowAsync(CancellationToken ct = default);

    /// <summary>One stall, unredacted, to open; null if it has been pruned.</summary>
    Task<StallRecord?> GetStallAsync(long id, CancellationToken ct = default);

    /// <summary>A manager reviewing a stall. False when it has already been
    /// pruned.</summary>
    Task<bool> MarkStallReviewedAsync(long id, Guid? reviewerUserAccountId,
        string? reviewerName, CancellationToken ct = default);

    /// <summary>The correctness signal of the page — confirmed writes against
    /// submitted; says nothing of latency.</summary>
    Task<WritesReading> GetWritesAsync(CancellationToken ct = default);

    /// <summary>The stalls awaiting a manager's review.</summary>
    Task<StallQueue> GetStallsAsync(CancellationToken ct = default);

    /// <summary>The queries that slowed the app, so a manager can isolate which
    /// SQL caused the biggest slowdown, and how often.</summary>
    Task<SlowQueryReading> GetSlowQueriesAsync(int days,
        CancellationToken ct = default);
}
