using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster;

/// <summary>
/// A restriction on who staffs a client's shifts; the default kind excludes one named worker.
/// </summary>
public class ApptStaffingRestriction
{
    public int Id { get; set; }

    public int ClientId { get; set; }

    public StaffingRestrictionKind Kind { get; set; } = StaffingRestrictionKind.ExcludeWorker;
    /// <summary>
    /// Nullable, as not every restriction kind names a worker.
    /// </summary>
    public int? WorkerId { get; set; }

    /// <summary>
    /// Required; the restriction always carries its note.
    /// </summary>
    public string Note { get; set; } = null!;
    public StaffingRestrictionSource Source { get; set; }
    /// <summary>
    /// Set when the restriction was brought across from an earlier record.
    /// </summary>
    public int? LegacyId { get; set; }

    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }

    // The day it was added, when there is one — open-ended otherwise.
    public DateTime? StartsOn { get; set; }

    // How the restriction ended; the note stays on record.
    public string? EndNote { get; set; }

    /// <summary>
    /// Deletion is soft: the row stays with who deleted it and when.
    /// </summary>
    public bool IsDeleted { get; set; }
    public DateTime? DeletedAt { get; set; }
    public int? DeletedBy { get; set; }
}
