/*
 * Wraps one PinRefusal; None means allowed, with wording from PinRules.SentenceFor.
 */
namespace EvtaRel.UI.Services.OfflineSignIn;

public readonly record struct PinVerdict(PinRefusal Refusal)
{
    public bool Allowed => Refusal == PinRefusal.None;
    public string Sentence => PinRules.SentenceFor(Refusal);
}
