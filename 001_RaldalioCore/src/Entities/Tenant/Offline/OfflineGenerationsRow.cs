using Raldalio.Core.Offline;
using System;

namespace Raldalio.Core.Entities.Tenant.Offline;

/// <summary>
/// One attempt to apply delivered change records:
/// bookkeeping, not a copy register — nothing joins to it and it
/// joins into nothing, so it takes none of the isolation rules put on
/// the copy-database tables (<see cref="OfflineRegisterRow"/>).
/// Applying never overwrites a copy the server has changed since the
/// delivery.
/// </summary>
public class OfflineGenerationsRow
{
    /// <summary>
    /// Increases with each attempt, so a later attempt always carries a higher number.
    /// </summary>
    public long Generation { get; set; }

    /// <summary>One of <see cref="OfflineOutcomes"/>'s apply-run kinds.</summary>
    public string Kind { get; set; } = "";

    /// <summary>
    /// When the attempt began; FinishedAt stays null until it ends.
    /// </summary>
    public DateTime StartedAt { get; set; }

    /// <summary>Null while the device is still applying.</summary>
    public DateTime? FinishedAt { get; set; }

    /// <summary>Copies applied; null where the operation applied nothing of its own.</summary>
    public int? Changed { get; set; }
}
