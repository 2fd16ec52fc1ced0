using EvtaRel.Hybrid.OfflineSignIn;
using EvtaRel.UI.Services.OfflineSignIn;

namespace Raldalio.Tests.Hybrid;

// The PIN box at sign-in says why what was typed is refused.
public class PinEntryTests
{
    [Fact]
    public void A_letter_typed_to_sign_in_is_answered_with_the_digits_sentence()
    {
        var verdict = PinEntry.Decide(PinPromptKind.Sign, "12a45", "", null);
        Assert.Null(verdict.Answer);
        Assert.Equal(PinRules.SentenceFor(PinRefusal.NotDigits), verdict.Sentence);
    }
}
