/*
 * Holds one received batch of connection-health counts for an install, app, version and network,
 * covering the span from FromUtc to ToUtc.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

public class ConnectionHealthRow
{
    public long Id { get; set; }

    public string BatchId { get; set; } = "";

    /// <summary>
    /// Kept apart from FromUtc and ToUtc, which give the span the batch's calls ran in.
    /// </summary>
    public DateTime ReceivedAt { get; set; }

    public string App { get; set; } = "";

    public string AppVersion { get; set; }

    public DateTime FromUtc { get; set; }

    /// <summary>The latest interval a call of the batch ran in.</summary>
    public DateTime ToUtc { get; set; }

    public string InstallId { get; set; } = "";

    public string Network { get; set; } = "";

    public int Calls { get; set; }

    public int Failed { get; set; }

    public int NetworkErrors { get; set; }

    public int Timeouts { get; set; }

    public int ServerErrors { get; set; }

    public int Retries { get; set; }

    public int B0 { get; set; }
    public int B1 { get; set; }
    public int B2 { get; set; }
    public int B3 { get; set; }
    public int B4 { get; set; }
    public int B5 { get; set; }
    public int B6 { get; set; }
    public int B7 { get; set; }

    /// <summary>
    /// Long so that summed milliseconds can pass int's limit of 2,147,483,647, about 24.8 days.
    /// </summary>
    public long RoundTripMs { get; set; }

    public int SlowestMs { get; set; }

    public int CutOffs { get; set; }

    public long CutOffMs { get; set; }
}
