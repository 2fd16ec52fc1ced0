namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// What is known about the tries left on one carrier at the moment it was read.
/// </summary>
/// <param name="TriesLeft">The tries still allowed. <c>0</c> means the carrier has closed.</param>
/// <param name="PausedUntil">
/// When the carrier's own delay ends, or <see langword="null"/> when no delay is in force. Reported
/// by the carrier itself; the host computes nothing, and a stamp that cannot be read is
/// <see langword="null"/> rather than a guess.
/// </param>
/// <param name="Sentence">
/// The one sentence to show, already worded and already rounded.
/// </param>
public readonly record struct PinTryStatus(
    int TriesLeft,
    DateTimeOffset? PausedUntil,
    string Sentence);
