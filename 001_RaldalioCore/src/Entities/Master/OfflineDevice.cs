using Raldalio.Core.Offline;

namespace Raldalio.Core.Entities.Master;

/// <summary>
/// A computer approved to keep an offline copy, with its standing and the date, person and reason
/// behind each standing it has been moved to.
/// </summary>
public class OfflineDevice
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public OfflineDeviceStatus Status { get; set; }
    public OfflineStatusReason StatusReason { get; set; }
    public DateTime? StatusAt { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public DateTime? LastSyncAt { get; set; }
    public DateTime? WithdrawnAt { get; set; }
    public int? WithdrawnByUserId { get; set; }
    public string? WithdrawnReason { get; set; }
    public DateTime? SuspendedAt { get; set; }
    public int? SuspendedByUserId { get; set; }
    public DateTime? BarredAt { get; set; }
    public int? BarredByUserId { get; set; }
    public string? BarredReason { get; set; }
    /// <summary>The action taken under the current bar; cleared when a new bar starts.</summary>
    public string? BarAction { get; set; }
    /// <summary>When the device was named for the revocation list; set once.</summary>
    public DateTime? BarredForListAt { get; set; }
    public DateTime? NarrowedAt { get; set; }
    public OfflineNarrowing? NarrowedWhy { get; set; }
}
