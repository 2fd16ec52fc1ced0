namespace Raldalio.Application.Interfaces;

/// <summary>
/// The per-table lookup of the <c>_local_cache</c>: where each table's
/// <c>_local_queue</c> stands for one request. Failure and pending are excluded by design
/// -- failure is the caller's to know (FailedCode); pending is a race-window default
/// (Cached), not a reachable state. See ReplayStamp.
/// </summary>
public interface IReplayTables
{
    /// <summary>Classified standing of one table for the current request -- cached for that request.</summary>
    Task<ReplayTableState> StateAsync(string table, CancellationToken cancellationToken = default);

    /// <summary>One structured warning per request, forwarding the historic "Journal-replay state lookup failed..." log semantic.</summary>
    void Missing(string table);
}
