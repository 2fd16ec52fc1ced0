namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One team member's standing as a moderator for this tenant's community, granted and revoked
/// by the tenant's own team.
/// </summary>
public class CommunityModerator
{
    /// <summary>The person themselves, keyed directly rather than given its own Id: there is no second moderator record about the same person for anything else to point at.</summary>
    public int UserId { get; set; }

    /// <summary>
    /// When moderator standing was granted, and by whom; taking it back removes the row, since
    /// nothing here records revoking.
    /// </summary>
    public DateTime GrantedUtc { get; set; }
    public int GrantedByUserId { get; set; }
}
