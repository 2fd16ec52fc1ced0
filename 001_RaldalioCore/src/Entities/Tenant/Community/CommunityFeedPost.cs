namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// A top-level post on this tenant's own community feed. Social content lives here, not in
/// <see cref="CommunityMessage"/>; comments on it are kept in <see cref="CommunityFeedComment"/>.
/// </summary>
public class CommunityFeedPost
{
    /// <summary>
    /// Store key; comments, images and reactions all point at a post by this number.
    /// </summary>
    public long Id { get; set; }
    /// <summary>
    /// Who the post is shown to.
    /// </summary>
    public CommunityFeedAudience Audience { get; set; }
    public int AuthorParticipantId { get; set; }
    /// <summary>
    /// What the author wrote.
    /// </summary>
    public string Body { get; set; } = string.Empty;
    /// <summary>
    /// When the post was first made; EditedUtc marks any later change to Body.
    /// </summary>
    public DateTime PostedUtc { get; set; }
    /// <summary>Set once, when the author edits <see cref="Body"/> after posting - never cleared again.</summary>
    public DateTime? EditedUtc { get; set; }
    /// <summary>
    /// The same status kind room messages use, so a post goes through moderation the same way a
    /// room message does.
    /// </summary>
    public CommunityMessageStatus Status { get; set; }
    /// <summary>
    /// The reason given for the post's current status, where one was given; null otherwise.
    /// </summary>
    public string? StatusReason { get; set; }

    /// <summary>
    /// Whether this post has been flagged for safeguarding review.
    /// </summary>
    public bool IsSafeguardingFlag { get; set; }

    /// <summary>
    /// The staff member who made the most recent status change, or null when it was automatic
    /// - the same distinction <see cref="CommunityMessage.StatusChangedByUserId"/> makes for rooms.
    /// </summary>
    public int? StatusChangedByUserId { get; set; }
    /// <summary>
    /// When the latest status change was made, set together with StatusChangedByUserId.
    /// </summary>
    public DateTime? StatusChangedUtc { get; set; }
}
