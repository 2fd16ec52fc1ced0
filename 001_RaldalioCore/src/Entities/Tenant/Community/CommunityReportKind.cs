namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>What a report is about; it decides which target id is set.</summary>
public enum CommunityReportKind
{
    Message,
    DirectMessage,
    FeedPost,
    FeedComment,
    Participant,
}
