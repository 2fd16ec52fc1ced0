using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Management;

/// <summary>Server Performance's slow-queries tile - the slowest queries of a server over
/// the last days.</summary>
/// <param name="Queries">The slow queries, in display order.</param>
/// <param name="DroppedOverCap">Captures shed over the cap - nonzero means the window was
/// under stress.</param>
public sealed record SlowQueryReading(
    string  Server,
    int     Days,
    int     ThresholdMs,
    int     DroppedOverCap,
    IReadOnlyList<SlowQueryRow> Queries);

/// <summary>The responsiveness tile's sample: how long each route took to answer, per
/// server over the last days.</summary>
public sealed record RequestSpeedReading(string Server, int Days,
                                         IReadOnlyList<RequestSpeedRow> Routes);

/// <param name="Route">The page or route that was measured.</param>
/// <param name="Calls">How many were measured - so a median over 3 earns its asterisk and 10,000
/// earns the silence.</param>
/// <param name="Errors">How many of those ended in a failure.</param>
/// <param name="SlowestAtUtc">When the slowest call happened, UTC.</param>
public sealed record RequestSpeedRow(string Route, int Calls, int Errors, int MedianMs,
                                     int P95Ms, int SlowestMs, System.DateTime SlowestAtUtc);
