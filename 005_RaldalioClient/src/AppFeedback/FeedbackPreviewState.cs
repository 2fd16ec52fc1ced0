namespace Raldalio.Client.AppFeedback;

/// <summary>The feedback preview state values its users name.</summary>
public enum FeedbackPreviewState
{
    Refused,
    NoChange,
    ChangedSince,
    Ready,
    Since,
    Same,
}
