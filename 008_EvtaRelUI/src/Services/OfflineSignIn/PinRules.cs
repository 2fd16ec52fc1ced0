/*
 * Decides whether a typed PIN may be set, and gives back a PinVerdict whose refusal also picks the
 * sentence shown for it. The checks run in a fixed order: digits first, then length, then the
 * pattern checks handed to PhonePinRules, whose verdicts are mapped onto PinRefusal values. A
 * PinSecret goes through the same path by way of its Digits view.
 */
using System;
using Raldalio.Core;

namespace EvtaRel.UI.Services.OfflineSignIn;

public static class PinRules
{
    public const int Length      = 5;
    public const int MinimumLength = 5;
    public const int MaximumLength = 16;

    public static PinVerdict Check(PinSecret pin, PinHolderFacts holder)
        => Check(pin.Digits, holder);

    // digits only, five only - the account story needs five and also reads badly any
    // other way, so there is nothing else it could be later
    public static PinVerdict Check(ReadOnlySpan<char> pin, PinHolderFacts holder)
    {
        // Order matters here: the digit test runs first, so "12a4" is refused as NotDigits rather
        // than TooShort, and an empty span is refused here too.
        if (!AllDigits(pin)) return new PinVerdict(PinRefusal.NotDigits);
        if (pin.Length < MinimumLength) return new PinVerdict(PinRefusal.TooShort);
        // Only exactly Length (5) digits pass both bounds, so "1234" is TooShort and "123456" is
        // TooLong. After the switch below, any PhonePinRules verdict without its own arm counts as
        // allowed.
        if (pin.Length > Length) return new PinVerdict(PinRefusal.TooLong);

        // the verdicts stay PinRefusal names so callers match on them
        return PhonePinRules.Check(pin.ToString()) switch
        {
            PhonePinVerdict.OneDigitRepeated => new PinVerdict(PinRefusal.OneDigitRepeated),
            PhonePinVerdict.CountsUpOrDown   => new PinVerdict(PinRefusal.Run),
            PhonePinVerdict.Common           => new PinVerdict(PinRefusal.Common),
            PhonePinVerdict.NotFiveDigits    => new PinVerdict(PinRefusal.NotDigits),
            _                                => new PinVerdict(PinRefusal.None)
        };
    }

    /// <summary>
    /// None gives an empty sentence. TooShort and TooLong share one sentence. A value with no arm
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static string SentenceFor(PinRefusal refusal) => refusal switch
    {
        PinRefusal.None          => "",
        PinRefusal.NotDigits     => "A PIN can only hold the digits 0 to 9.",
        PinRefusal.TooShort or
            PinRefusal.TooLong   => $"A PIN is {Length} digits.",
        PinRefusal.OneDigitRepeated => PhonePinRules.Says(PhonePinVerdict.OneDigitRepeated),
        PinRefusal.Run              => PhonePinRules.Says(PhonePinVerdict.CountsUpOrDown),
        PinRefusal.Common           => PhonePinRules.Says(PhonePinVerdict.Common),
        PinRefusal.RepeatedGroup    => "That PIN repeats a short group of digits. Choose a PIN that is harder to guess.",
        PinRefusal.HolderBirthDate  => "That PIN contains your date of birth. Choose a PIN that does not.",
        PinRefusal.ReadsAsDate      => "That PIN reads as a date. Choose a PIN that is not a date.",
        PinRefusal.HolderPhoneNumber => "That PIN contains your phone number, or part of it. Choose a PIN that does not.",
        PinRefusal.HolderStaffNumber => "That PIN contains your staff number. Choose a PIN that does not.",
        _ => throw new ArgumentOutOfRangeException(nameof(refusal), refusal, null)
    };

    /// <summary>
    /// Looks at every character without leaving early. An empty span returns false.
    /// </summary>
    static bool AllDigits(ReadOnlySpan<char> pin)
    {
        if (pin.IsEmpty) return false;
        var all = true;
        foreach (var c in pin) all &= c is >= '0' and <= '9';
        return all;
    }
}
