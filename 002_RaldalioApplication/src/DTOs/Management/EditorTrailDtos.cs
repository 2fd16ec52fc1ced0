using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Management;

// One tallied field inside a trail: how often it was reached, and in what order.
public sealed record EditorFieldCount(
    string Key, int Seen, long OrderSum, int Visits, int ReturnVisits, int SavedSeen,
    int LeftBlank, long TimeMs);
// How often edits in this flow went from one field to another.
public sealed record EditorJumpCount(string From, string To, int Jumps);

// One path through a form — aggregate data only, never entered values.
public sealed record EditorTrailEntry(
    string Flow, int Sittings, int Saved, int Abandoned, int OpenedOnly, long TimeMs,
    int[] TimeBands, int StraightDown, int BackJumps, int ScrollReversals,
    IReadOnlyList<EditorFieldCount> Fields, IReadOnlyList<EditorJumpCount> Jumps);

/// <summary>
/// Groups per-flow trails for one time window; App and AppVersion are nullable, so a batch may
/// carry no application or version. BatchId distinguishes batches that share the same window and
/// version.
/// </summary>
public sealed record EditorTrailBatch(
    Guid BatchId, DateTime FromUtc, DateTime ToUtc, string? App, string? AppVersion,
    IReadOnlyList<EditorTrailEntry> Flows);
