using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

/// <summary>
/// Feedback opens for one screen within one batch.
/// </summary>
public class FeedbackOpensRow
{
    public long Id { get; set; }

    public string BatchId { get; set; } = "";

    public DateTime ReceivedAt { get; set; }

    public string App { get; set; } = "";

    public string Screen { get; set; } = "";

    public string AppVersion { get; set; }

    public DateTime FromUtc { get; set; }

    /// <summary>The latest interval a sitting of the batch ran in.</summary>
    public DateTime ToUtc { get; set; }

    /// <summary>Opens that ran.</summary>
    public int Opened { get; set; }

    /// <summary>How many of the opens actually sent.</summary>
    public int Sent { get; set; }
}
