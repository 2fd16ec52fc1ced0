using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

/// <summary>
/// One row for each uploaded batch, keyed by BatchId.
/// </summary>
public class UiSignalBatchesRow
{
    public string BatchId { get; set; } = "";

    public DateTime ReceivedAt { get; set; }

    public string App { get; set; } = "";

    public string AppVersion { get; set; }

    public DateTime FromUtc { get; set; }

    /// <summary>The latest interval a screen of the batch ran in.</summary>
    public DateTime ToUtc { get; set; }

    public int Screens { get; set; }
}
