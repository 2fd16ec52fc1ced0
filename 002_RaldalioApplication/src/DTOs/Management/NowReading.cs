using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Management;

// The whole now page: the current state of the server, in the chunks the page shows.

/// <summary>The whole now page: the server's current state.</summary>
public sealed record NowReading(
    string Server,
    DateTime GeneratedUtc,
    DateTime CollectingSinceUtc,
    bool HasRollups,
    RequestWindow LastHour,
    SlowQueryWindow SlowQueriesLastHour,
    StallsSummary StallsToday,
    ProcessLife Process,
    IReadOnlyList<StripBucket> Strip,
    IReadOnlyList<ServerMark> Marks,
    ServerFacts Facts,
    int LiveCount,
    CpuReading? Cpu = null);

/// <summary>The CPU chunk: how loaded the server is right now, and the strip behind it.</summary>
public sealed record CpuReading(
    int Cores,
    CpuNow Latest,
    IReadOnlyList<CpuBucket> Strip);
