/*
 * A plain record with no behaviour; its string keys start as empty strings so a new row never
 * holds null there, while AppVersion starts null until set.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

/// <summary>
/// One month's connection-health numbers for one install, app, version and
/// network, summed over the batches of that month.
/// </summary>
public class ConnectionHealthMonthlyRow
{
    public DateTime Month { get; set; }

    public string App { get; set; } = "";

    public string InstallId { get; set; } = "";

    public string AppVersion { get; set; }

    public string Network { get; set; } = "";

    public DateTime LastSeenUtc { get; set; }

    /// <summary>
    /// How many batches the month's sums were taken over.
    /// </summary>
    public int Batches { get; set; }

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
    /// Long, unlike the int counts, so a sum of milliseconds can run past int's limit of
    /// 2,147,483,647, about 24.8 days.
    /// </summary>
    public long RoundTripMs { get; set; }

    public int SlowestMs { get; set; }

    public int CutOffs { get; set; }

    public long CutOffMs { get; set; }
}
