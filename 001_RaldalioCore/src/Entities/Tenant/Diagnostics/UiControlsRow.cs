/*
 * Tracks one item on an app screen, with when it was first and last seen, under a long Id.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

public class UiControlsRow
{
    public long Id { get; set; }

    public string App { get; set; } = "";

    public string Screen { get; set; } = "";

    public string Item { get; set; } = "";

    public DateTime FirstSeenUtc { get; set; }

    public DateTime LastSeenUtc { get; set; }
}
