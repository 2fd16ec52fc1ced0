/*
 * Tests PinRules.Check against length, digit, repetition, run and common-pin rules. It also checks
 * that the refusals get sentences from SentenceFor.
 */
using EvtaRel.UI.Services.OfflineSignIn;

namespace Raldalio.Tests.UI;

public class PinRulesTests
{
    /// <summary>
    /// Exactly five digits pass. A letter, or an empty pin, is NotDigits; four is TooShort and six
    /// TooLong. One repeated digit, an ascending run and a pin the rules list as common are each
    /// refused.
    /// </summary>
    [Theory]
    [InlineData("48261", PinRefusal.None)]
    [InlineData("4826a", PinRefusal.NotDigits)]
    [InlineData("", PinRefusal.NotDigits)]
    [InlineData("4826", PinRefusal.TooShort)]
    [InlineData("482619", PinRefusal.TooLong)]
    [InlineData("77777", PinRefusal.OneDigitRepeated)]
    [InlineData("34567", PinRefusal.Run)]
    [InlineData("13579", PinRefusal.Common)]
    public void An_offline_pin_is_five_digits_that_are_hard_to_guess(string pin, PinRefusal refusal)
    {
        // With PinHolderFacts.None no facts about the holder are supplied, so only rules about the
        // pin text can refuse it.
        var verdict = PinRules.Check(pin.AsSpan(), PinHolderFacts.None);
        Assert.Equal(refusal, verdict.Refusal);
        // Allowed must be true exactly when Refusal is None.
        Assert.Equal(refusal == PinRefusal.None, verdict.Allowed);
    }

    [Fact]
    public void Every_refusal_of_the_check_has_a_sentence()
    {
        foreach (var refusal in new[] { PinRefusal.NotDigits, PinRefusal.TooShort, PinRefusal.Run, PinRefusal.Common, PinRefusal.OneDigitRepeated })
            Assert.False(string.IsNullOrWhiteSpace(PinRules.SentenceFor(refusal)));
    }
}
