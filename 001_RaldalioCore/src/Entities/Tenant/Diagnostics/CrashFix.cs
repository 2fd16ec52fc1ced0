using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

/// <summary>
/// A crash signature marked fixed, with the version the fix went out in and
/// who marked it.
/// </summary>
public class CrashFix
{
    /// <summary>
    /// Signature is matched against CrashReport.Signature.
    /// </summary>
    public string Signature { get; set; } = string.Empty;

    public string FixedInVersion { get; set; } = string.Empty;

    public DateTime MarkedAt { get; set; }

    /// <summary>
    /// MarkedByName keeps the marker's name; MarkedById may be null.
    /// </summary>
    public int? MarkedById { get; set; }

    public string MarkedByName { get; set; }
}
