namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One group of identical connections (spec r2026_07_23-01). The representative
/// order is deterministic — blocked waiter first, then lowest SPID, then lowest
/// ECID — so polling renders do not flicker.
///
/// <c>Connections</c> carries the group's member connections; <c>Plain</c> and
/// <c>State</c> carry the server's canonicalized values.
/// </summary>
public sealed record SnapshotGroup(
    string Plain,
    string State,
    IReadOnlyList<SnapshotConnection> Connections);

/// <summary>
/// One connection inside a <see cref="SnapshotGroup"/>. <c>WaitingSeconds</c> is the
/// LIVE <c>waittime</c> (ms → whole seconds), never the cumulative <c>WaitTime</c> —
/// that counter only grows and would pin every row red forever.
/// </summary>
public sealed record SnapshotConnection(
    long Id,
    string App,
    string Database,
    string Statement,
    int? WaitingSeconds,
    bool IsBlocker);
