namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>What the send reported back.</summary>
/// <param name="SendFailure">How it failed — null when it was
/// sent.</param>
public readonly record struct SendNowOutcome(
    bool Sent,
    string SendFailure);
