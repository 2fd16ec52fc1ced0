using System;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One installation's connection activity, as the fleet screen reports it.
/// </summary>
public sealed record ConnectionRow(
    int Computer,
    string Network,
    string AppVersion,
    DateTime LastSeenUtc,
    int Calls,
    int Failed,
    double FailedPercent,
    int NetworkErrors,
    int Timeouts,
    int ServerErrors,
    int Retries,
    int MedianBand,
    int P95Band,
    int SlowCalls,
    int SlowestMs,
    int CutOffs,
    long CutOffMs);
