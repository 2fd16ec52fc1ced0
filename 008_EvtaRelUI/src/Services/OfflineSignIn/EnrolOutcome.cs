using Raldalio.Client.Offline;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The outcome of an enrol, with the sentence to show and what the enrol produced.
/// </summary>
public sealed record EnrolOutcome(
    EnrolEnding Ending,
    string Sentence,
    OfflineEnrolmentRecord? Record = null,
    PinSetOutcome? Pin = null,
    string? Code = null,
    bool PinKeyConfirmed = false);
