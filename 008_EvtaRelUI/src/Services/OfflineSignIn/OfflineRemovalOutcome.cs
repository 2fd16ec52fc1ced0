namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How removing a computer from an account ended, and which steps were done.</summary>
public sealed record OfflineRemovalOutcome(
    OfflineRemovalEnding Ending,
    bool PinKeyDeleted = false,
    bool CopyErased = false,
    bool EnrolmentRemoved = false);
