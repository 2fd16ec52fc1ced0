namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// A comment on a <see cref="CommunityFeedPost"/>, kept as its own table rather than reusing
/// <see cref="CommunityMessage"/>, the same way <see cref="CommunityDirectMessage"/> is its own
/// table rather than a kind of <see cref="CommunityMessage"/>.
/// </summary>
public class CommunityFeedComment
{
    /// <summary>
    /// Store key; reactions point here with a comment target.
    /// </summary>
    public long Id { get; set; }
    /// <summary>
    /// The feed post this comment answers.
    /// </summary>
    public long PostId { get; set; }
    public int AuthorParticipantId { get; set; }

    /// <summary>What the author wrote.</summary>
    public string Body { get; set; } = string.Empty;
    /// <summary>
    /// When the comment was first made.
    /// </summary>
    public DateTime PostedUtc { get; set; }
    /// <summary>Set once, when the author edits <see cref="Body"/> after posting - never cleared again, the same rule <see cref="CommunityFeedPost.EditedUtc"/> follows for the post this comment answers.</summary>
    public DateTime? EditedUtc { get; set; }
    /// <summary>
    /// Shares the post's status kind, so a comment is moderated the same way a post is.
    /// </summary>
    public CommunityMessageStatus Status { get; set; }
    /// <summary>
    /// The reason given for the comment's current status, or null when none was given.
    /// </summary>
    public string? StatusReason { get; set; }

    /// <summary>
    /// Whether this comment has been flagged for safeguarding review, as
    /// <see cref="CommunityFeedPost.IsSafeguardingFlag"/> is for a feed post.
    /// </summary>
    public bool IsSafeguardingFlag { get; set; }

    /// <summary>
    /// The staff member who made the most recent status change, or null when it was automatic
    /// - the same distinction <see cref="CommunityMessage.StatusChangedByUserId"/> makes for rooms.
    /// </summary>
    public int? StatusChangedByUserId { get; set; }
    /// <summary>
    /// When the latest status change was made, alongside StatusChangedByUserId.
    /// </summary>
    public DateTime? StatusChangedUtc { get; set; }
}
