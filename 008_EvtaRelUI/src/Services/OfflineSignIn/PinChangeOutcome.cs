namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// How changing the PIN for an already-enrolled computer ended, and what to tell them.
/// </summary>
public sealed record PinChangeOutcome(PinChangeEnding Ending, string Sentence, PinSetOutcome? Pin = null);
