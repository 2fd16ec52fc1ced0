namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One safeguarding report as this tenant's own team knows it. Which of the possible target
/// kinds (message, direct message, feed post, feed comment, participant) a report is about is
/// decided by <see cref="Kind"/>, so every other field here follows the same shape regardless
/// of kind.
/// </summary>
public class CommunityReport
{
    /// <summary>
    /// Store key; reporters, events and actions point at a report by this number.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Decides which one target id is set: MessageId, DirectMessageId, FeedPostId, FeedCommentId or
    /// ReportedParticipantId.
    /// </summary>
    public CommunityReportKind Kind { get; set; }

    /// <summary>Where this report came from; fixed once set, never changed later the way <see cref="Status"/> is.</summary>
    public CommunityReportSource Source { get; set; }

    /// <summary>
    /// How urgently the report needs dealing with.
    /// </summary>
    public CommunityReportPriority Priority { get; set; }

    /// <summary>
    /// Where the report stands; unlike Source, it changes as the case moves on.
    /// </summary>
    public CommunityReportStatus Status { get; set; }

    /// <summary>The room a room or message report was about, null otherwise.</summary>
    public int? RoomId { get; set; }

    /// <summary>Set for the message kind the report is about; each is null exactly when this report is not about that kind of message.</summary>
    public long? MessageId { get; set; }
    /// <summary>
    /// Each of these is set only for its own kind; the rest stay null.
    /// </summary>
    public long? DirectMessageId { get; set; }
    public long? FeedPostId { get; set; }
    public long? FeedCommentId { get; set; }

    /// <summary>
    /// Set only for a report about a participant, null for every message kind.
    /// </summary>
    public int? ReportedParticipantId { get; set; }

    /// <summary>Which team member currently owns this report, or null while nobody has taken it on yet.</summary>
    public int? AssignedToUserId { get; set; }
    /// <summary>
    /// The reason the report was made.
    /// </summary>
    public string Reason { get; set; } = string.Empty;

    /// <summary>
    /// How this case was closed out, kept alongside <see cref="ResolvedByUserId"/>/<see cref="ResolvedUtc"/>.
    /// </summary>
    public string? ResolutionKind { get; set; }
    /// <summary>
    /// How the case closed, filled in together with ResolvedByUserId and ResolvedUtc.
    /// </summary>
    public string? ResolutionSummary { get; set; }
    public int? ResolvedByUserId { get; set; }
    public DateTime? ResolvedUtc { get; set; }
    /// <summary>
    /// When the report was first opened; later reporters joining it do not change this.
    /// </summary>
    public DateTime CreatedUtc { get; set; }
}
