/*
 * Records one install under a Number, with when it was first and last seen and its app version.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

public class ComputersRow
{
    public int Number { get; set; }

    public string InstallId { get; set; } = "";

    public DateTime FirstSeenUtc { get; set; }

    public DateTime LastSeenUtc { get; set; }

    public string AppVersion { get; set; }
}
