using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

/// <summary>
/// Holds one received batch of screen-load counts for an app screen and version, over the span from
/// FromUtc to ToUtc.
/// </summary>
public class ScreenLoadsRow
{
    public long Id { get; set; }

    public string BatchId { get; set; } = "";

    public DateTime ReceivedAt { get; set; }

    public string App { get; set; } = "";

    public string Screen { get; set; } = "";

    /// <summary>
    /// Has no initializer, so it stays null until set, unlike the string keys that start empty.
    /// </summary>
    public string AppVersion { get; set; }

    public DateTime FromUtc { get; set; }

    /// <summary>The latest interval a load of the batch ran in.</summary>
    public DateTime ToUtc { get; set; }

    public int Opens { get; set; }

    public int LeftEarly { get; set; }

    /// <summary>
    /// TotalMs and ServerMs are long so summed milliseconds can pass int's limit of about 24.8
    /// days.
    /// </summary>
    public long TotalMs { get; set; }

    public long ServerMs { get; set; }

    public int Calls { get; set; }

    public int SlowestMs { get; set; }

    public int B0 { get; set; }
    public int B1 { get; set; }
    public int B2 { get; set; }
    public int B3 { get; set; }
    public int B4 { get; set; }
    public int B5 { get; set; }
    public int B6 { get; set; }
    public int B7 { get; set; }
}
