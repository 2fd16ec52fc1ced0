/*
 * Holds one received batch of editor sittings for an app and flow, with how many were saved,
 * abandoned or only opened, the time spent and how people moved through the page.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

public class EditorTrailsRow
{
    public long Id { get; set; }

    public string BatchId { get; set; } = "";

    public DateTime ReceivedAt { get; set; }

    public string App { get; set; } = "";

    public string Flow { get; set; } = "";

    public string AppVersion { get; set; }

    public DateTime FromUtc { get; set; }

    /// <summary>The latest interval a sitting of the batch ran in.</summary>
    public DateTime ToUtc { get; set; }

    public int Sittings { get; set; }

    public int Saved { get; set; }

    public int Abandoned { get; set; }

    public int OpenedOnly { get; set; }

    /// <summary>
    /// Long, unlike the int counts, so summed milliseconds can pass int's limit of about 24.8 days.
    /// </summary>
    public long TimeMs { get; set; }

    public int T0 { get; set; }
    public int T1 { get; set; }
    public int T2 { get; set; }
    public int T3 { get; set; }
    public int T4 { get; set; }
    public int T5 { get; set; }
    public int T6 { get; set; }
    public int T7 { get; set; }

    public int StraightDown { get; set; }

    public int BackJumps { get; set; }

    public int ScrollReversals { get; set; }
}
