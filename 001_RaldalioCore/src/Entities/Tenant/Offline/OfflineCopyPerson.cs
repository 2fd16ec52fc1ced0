using Raldalio.Core.Offline;
using System;

namespace Raldalio.Core.Entities.Tenant.Offline;

/// <summary>
/// A record that a device may hold a copy of that person.
/// The engine tears down every person copy it recorded when the
/// device leaves, when an administrator signs it out, and when fifteen days
/// pass without it leaving showing anywhere — the three situations listed,
/// and no others. There is no bounded-grace time: a connection lost
/// silently, a closed house, or anything not in the list does not count.
/// </summary>
public class OfflineCopyPerson
{
    /// <summary>
    /// A long key, so the table may grow past the int range.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// The device that may hold this copy.
    /// </summary>
    public Guid DeviceId { get; set; }

    /// <summary>
    /// The person the copy is of.
    /// </summary>
    public int UserId { get; set; }

    /// <summary>One of <see cref="OfflineKinds"/>.</summary>
    public string Kind { get; set; } = string.Empty;

    /// <summary>One of <see cref="OfflineTiers"/>, as served.</summary>
    public string Tier { get; set; } = string.Empty;

    /// <summary>
    /// The bytes this grant delivered: a repeat grant imports
    /// only when this changes. One per row, exactly as the format says — the
    /// missing-file grant holds no bytes and stores this blank.
    /// </summary>
    public string ContentHash { get; set; } = string.Empty;

    /// <summary>
    /// The access generation the server advanced to when this dispatch was
    /// restated, fencing the grant that produced it — so the
    /// same generation also bounds the dispatches a device answers.
    /// </summary>
    public int Generation { get; set; }

    /// <summary>When the server handed this entry over.</summary>
    public DateTime ServedAt { get; set; }

    /// <summary>When the device said this entry finished.</summary>
    public DateTime? AckedAt { get; set; }

    /// <summary>When an administrator signed this copy out.</summary>
    public DateTime? RemovedAt { get; set; }

    /// <summary>
    /// When the device confirmed a removal ask: a backward
    /// removal that meets a device imports nothing of that person and
    /// replaces the ask's empty file, and the ask stays age-live until this
    /// is set — an ack that arrives after the write is answered as it is.
    /// </summary>
    public DateTime? RemovalAckedAt { get; set; }
}
