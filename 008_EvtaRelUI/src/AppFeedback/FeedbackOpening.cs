using Raldalio.Application.DTOs.Management;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.AppFeedback;

/// <summary>What feedback opens on: the kind, the assistant conversation it follows, and facts that go with the report.</summary>
public sealed record FeedbackOpening(FeedbackKind? Kind = null, int? ConversationId = null, int Messages = 0, string? FirstQuestion = null)
{
    /// <summary>
    /// No kind is set, so feedback opens as a problem report.
    /// </summary>
    public static readonly FeedbackOpening Problem = new();

    public static readonly FeedbackOpening Idea = new(FeedbackKind.Suggestion);

    /// <summary>Feedback on an assistant conversation: its id, its messages counted as two per turn, and its first question.</summary>
    public static FeedbackOpening FromConversation(int conversationId, int turns, string? firstQuestion) => new(null, conversationId, turns * 2, firstQuestion);

    /// <summary>Whether the feedback follows an assistant (Ask) conversation.</summary>
    public bool FromAsk => ConversationId is not null;

    /// <summary>Whether this opening asks for a card.</summary>
    public bool ForCard { get; init; }

    public IReadOnlyList<FeedbackFact> Facts { get; init; } = [];
}
