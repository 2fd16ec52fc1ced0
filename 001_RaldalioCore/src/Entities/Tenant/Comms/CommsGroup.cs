using System;

using Raldalio.Core.Comms;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// A group of people (the owner's word was GROUP, so this table
/// is not CommsList). The shape follows Users' Team deliberately
/// — a group, its members, one accountable (the owner), and
/// the same members-not-staff rule. <see cref="Filter"/> is the block
/// expression for a Dynamic group, otherwise left untouched.
/// </summary>
public class CommsGroup
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// The kind decides whether Filter applies; only a Dynamic group carries one.
    /// </summary>
    public CommsGroupKind Kind { get; set; }
    public bool IsShared { get; set; }
    /// <summary>Block expression. Present only on a Dynamic group.</summary>
    public string? Filter { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }

    // The group is its own group, deliberately not Core.Entities.Team
    // — no ArchivedAt, because the convention is Core's
    // three-column set and nothing says a shared T2 row may not have
    // it. Zero is not a real user id; none is recorded by the migration.
    public bool IsDeleted { get; set; }
    /// <summary>
    /// Soft delete: IsDeleted, DeletedAt and DeletedBy go together, and the row stays so old
    /// announcements that name the group keep their copy.
    /// </summary>
    public DateTime? DeletedAt { get; set; }
    public int? DeletedBy { get; set; }
}
