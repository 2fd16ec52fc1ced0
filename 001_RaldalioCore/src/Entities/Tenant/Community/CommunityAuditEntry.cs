namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One row in this tenant's audit log of what team members have done in the community. Kept
/// small on purpose: the two things that actually get filtered or found by later reporting each
/// get their own column (actor and when) so a query never has to parse a JSON blob; everything
/// loosely attached to any one action stays in <see cref="Detail"/>, since it is only ever read
/// back rather than filtered on.
///
/// Append-only, no modified-by or deleted-by - it is the record of what already happened, never
/// something whose contents change later.
/// </summary>
public class CommunityAuditEntry
{
    /// <summary>
    /// Store key; a long, since one row is written for every staff action.
    /// </summary>
    public long Id { get; set; }
    /// <summary>
    /// One of the two columns reporting filters on directly, rather than reading it out of Detail.
    /// </summary>
    public DateTime OccurredUtc { get; set; }
    /// <summary>
    /// The other filtered column: the team member who took the action.
    /// </summary>
    public int StaffUserId { get; set; }

    /// <summary>The room the action concerned, where the action was about one (a join approved, say); null otherwise.</summary>
    public int? RoomId { get; set; }

    /// <summary>The participant the action concerned, where the action targeted one rather than touching only a room or setting; null otherwise.</summary>
    public int? TargetParticipantId { get; set; }

    /// <summary>Which kind of action was taken, as the name of the operation itself (for example <c>ApproveJoinRequest</c>).</summary>
    public string ActionType { get; set; } = string.Empty;

    /// <summary>A short, plain-English description of what was done, shown as-is on the review screen (for example <em>"Approved a join request"</em>).</summary>
    public string Summary { get; set; } = string.Empty;

    /// <summary>Anything else worth keeping beyond <see cref="Summary"/>/<see cref="ActionType"/>, as loosely-structured JSON, so writing a new kind of entry never needs a schema change. Null where there was nothing beyond what <see cref="Summary"/> already says.</summary>
    public string? Detail { get; set; }
}
