/*
 * Keys a network by its Network string, with an optional Label and its first and last sightings.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

public class NetworksRow
{
    public string Network { get; set; } = "";

    public string Label { get; set; }

    public DateTime FirstSeenUtc { get; set; }

    public DateTime LastSeenUtc { get; set; }
}
