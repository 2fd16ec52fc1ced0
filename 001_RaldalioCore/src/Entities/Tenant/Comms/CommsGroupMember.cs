using System;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// Personal to one owner — another owner's group is never
/// shared. A member is a person only, never a staff member.
/// LeftOut records who the owner left off a dynamic group.
/// </summary>
public class CommsGroupMember
{
    public int Id { get; set; }
    public int GroupId { get; set; }
    public int PersonId { get; set; }
    public int ContactId { get; set; }
    /// <summary>The owner left this person off a dynamic group.</summary>
    public bool LeftOut { get; set; }
    public DateTime AddedAt { get; set; }
    public int AddedBy { get; set; }
}
