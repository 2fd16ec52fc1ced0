namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// <c>GET /api/management/sql/stall/snapshot?scope=connections</c> — the current
/// connection picture grouped by shape (spec r2026_07_23-01).
///
/// Connection-SCOPED on purpose: <c>ListAllProcesses()</c> (sp_who2) returns only
/// USER processes, so blockers and sleeping background work drop off — a blocked
/// server must never present as clean, and an idle blocker must never hide. Process
/// CAPACITY (<c>ListProcesses()</c>, <c>max worker threads</c>) is the counting
/// authority and lives in a SEPARATE snapshot, never folded in here. The connections
/// scope carries everything the stall triptych and the SQL-connections pill need.
///
/// Server-scoped on purpose: stalls and connection pools are connection-level, so
/// this endpoint takes no database argument.
/// </summary>
public sealed record StallSnapshot(
    DateTime AtUtc,
    ProcessListScope Scope,
    int TotalConnections,
    IReadOnlyList<SnapshotGroup> Groups);
