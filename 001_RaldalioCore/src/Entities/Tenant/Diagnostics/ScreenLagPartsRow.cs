using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

/// <summary>
/// Per-component render counts within a batch.
/// </summary>
public class ScreenLagPartsRow
{
    public long Id { get; set; }

    public string BatchId { get; set; } = "";

    /// <summary>The latest interval a render of the batch ran in.</summary>
    public DateTime ToUtc { get; set; }

    public string Screen { get; set; } = "";

    public string Component { get; set; } = "";

    public int Renders { get; set; }

    public int SlowRenders { get; set; }

    public int SlowestMs { get; set; }
}
