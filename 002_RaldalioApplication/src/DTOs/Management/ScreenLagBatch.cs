namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One screen-lag upload from a client: the time window it covers, the
/// reporting app and version, and its per-screen entries.
/// </summary>
public sealed record ScreenLagBatch(
    Guid BatchId,
    DateTime FromUtc,
    DateTime ToUtc,
    string App,
    string AppVersion,
    IReadOnlyList<ScreenLagEntry> Screens);
