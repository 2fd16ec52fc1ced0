namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// A stall timeline row: when it started and ended, how many requests and routes
/// it affected, the slowest duration, what was waited on and held, and whether it
/// has been reviewed.
/// </summary>
public sealed record StallRow(
    long Id,
    DateTime StartUtc,
    DateTime? EndUtc,
    int RequestsAffected,
    int RoutesAffected,
    int SlowestMs,
    string? Waiting,
    string? WaitingRaw,
    string? HoldTable,
    string? HoldApp,
    bool RestartInside,
    bool Reviewed,
    DateTime? ReviewedAtUtc,
    string? ReviewedByName,
    int SnapshotCount);

/// <summary>
/// A stall on a server with its process list, snapshots and affected requests.
/// </summary>
public sealed record StallRecord(
    string Server,
    StallRow Stall,
    ProcessListScope ProcessList,
    IReadOnlyList<StallSnapshot> Snapshots,
    IReadOnlyList<StallRequestRow> Requests);

/// <summary>
/// The stalls recorded for one server, with its process list.
/// </summary>
public sealed record StallQueue(
    string Server,
    ProcessListScope ProcessList,
    IReadOnlyList<StallRow> Stalls);

/// <summary>A slow-query rollup row for one query shape.</summary>
public sealed record SlowQueryRow(
    string Shape,
    string? Table,
    int Hits,
    int MedianMs,
    int SlowestMs,
    IReadOnlyList<string> Routes,
    DateTime LastSeenUtc);
