using Raldalio.Core.Enums;

namespace Raldalio.Client.AppFeedback;

/// <summary>
/// Whether Start Again has anything to forget.
/// </summary>
public static class FeedbackStartAgain
{
    /// <summary>
    /// An empty heading counts as nothing, but one that is only spaces still counts as something to
    /// forget.
    /// </summary>
    public static bool HasAnything(FeedbackKind? kind, string? heading, string? words, bool pictureLeftOut = false, bool placePicked = false)
        => kind is not null || !string.IsNullOrEmpty(heading) || !string.IsNullOrEmpty(words)
           || pictureLeftOut || placePicked;
}
