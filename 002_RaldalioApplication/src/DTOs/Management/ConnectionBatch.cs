using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One row of the endpoint ledger: a kind, and counts for the calls made to it.
/// Kind names the endpoint a call went to.
/// </summary>
public sealed record ConnectionEntry(
    string Kind,
    int Calls,
    int Failed,
    int NetworkErrors,
    int Timeouts,
    int ServerErrors,
    int Retries,
    int[] Bands,
    long RoundTripMs,
    int SlowestMs,
    int CutOffs,
    long CutOffMs);

/// <summary>
/// A window of endpoint connection activity between FromUtc and ToUtc, attributed to
/// the installation by an opaque id and the application version.
/// </summary>
public sealed record ConnectionBatch(
    Guid BatchId,
    DateTime FromUtc,
    DateTime ToUtc,
    string App,
    string AppVersion,
    Guid InstallId,
    IReadOnlyList<ConnectionEntry> Entries);
