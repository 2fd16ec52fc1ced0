namespace Raldalio.Application.DTOs.Management;

/// <summary>The identity strip and current configuration the server-speed section shows
/// across the top.</summary>
/// <param name="Environment">The environment the server runs in.</param>
/// <param name="Version">The running build.</param>
/// <param name="DatabaseVersion">The database's deployment version.</param>
/// <param name="SqlStatementLogging">Whether statement logging is on.</param>
/// <param name="SlowQueryThresholdMs">The logging gate - a query takes this long to be
/// recorded at all.</param>
/// <param name="StallTriggerMs">Stall detection threshold.</param>
/// <param name="StallConcurrentSlowQueries">Concurrent slow queries needed to call a stall.</param>
/// <param name="ProcessList">Whether the process list covers the whole server or only the
/// own connections.</param>
/// <param name="CapturesDroppedToday">Captures skipped today.</param>
/// <param name="ConnectionCollation">The connection's collation as a display string. Blank
/// when the strip was built without it.</param>
/// <param name="ConnectionCollationWanted">The collation wanted instead, as a display string;
/// null when none is wanted.</param>
public sealed record ServerFacts(
    string           Environment,
    string           Version,
    string           DatabaseVersion,
    bool             SqlStatementLogging,
    int              SlowQueryThresholdMs,
    int              StallTriggerMs,
    int              StallConcurrentSlowQueries,
    ProcessListScope ProcessList,
    int              CapturesDroppedToday,
    string            ConnectionCollation       = null,
    string            ConnectionCollationWanted = null);
