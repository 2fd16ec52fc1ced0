using System.Runtime.InteropServices;
using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// What the dialog makes of pressing Accept: an answer that closes it, or the sentence that keeps
/// it open, with the box to point at and whether that box is cleared.
/// </summary>
internal sealed record PinEntryVerdict(
    PinPromptAnswer? Answer,
    string? Sentence,
    PinField Field = PinField.First,
    bool ClearField = false)
{
    public static PinEntryVerdict Accepted(PinPromptAnswer answer) => new(answer, null, PinField.First);
    public static PinEntryVerdict Stays(string sentence, PinField field, bool clear = false) => new(null, sentence, field, clear);
}

internal static class PinEntry
{
    /// <summary>The longest PIN the box takes.</summary>
    public const int MaximumDigits = 16;

    /// <summary>The length of a newly chosen PIN.</summary>
    public const int ChooseDigits = 5;

    /// <summary>
    /// Only the Choose prompt limits input to the five-digit new-PIN length; every other kind
    /// allows up to 16 digits.
    /// </summary>
    public static int DigitsFor(PinPromptKind kind) => kind is PinPromptKind.Choose
        ? ChooseDigits : MaximumDigits;

    /// <summary>
    /// Whether the box takes what was typed: digits only, so a key refused here never reaches the field.
    /// </summary>
    public static bool Takes(string? typed)
    {
        if (string.IsNullOrEmpty(typed))
            return false;
        foreach (char c in typed)
        {
            // Only ASCII 0 to 9 are accepted, so other Unicode digits such as full-width or
            // Arabic-Indic ones are refused.
            if (c is < '0' or > '9')
                return false;
        }
        return true;
    }

    /// <summary>
    /// What the check says while the user is still typing, once the second box is as long as the
    /// first: the check's refusal, else a mismatch of the two boxes. null when nothing more can be
    /// said yet, or what is there is right.
    /// </summary>
    public static string? WhileTyping(ReadOnlySpan<char> first, ReadOnlySpan<char> second, PinCheck? check)
    {
        // Nothing is reported until the second box has at least as many characters as the first.
        // For example, with "12345" in the first box and "123" in the second, this returns null.
        if (first.IsEmpty || second.Length < first.Length)
            return null;
        string? checkFailure = check?.Invoke(first);
        if (checkFailure is { Length: > 0 })
            return checkFailure;
        // Different lengths count as a mismatch here, so a second box longer than the first also
        // reports that the PINs do not match.
        return Same(first, second) ? null : "The two PINs do not match.";
    }

    /// <summary>
    /// What the prompt makes of pressing Accept. An empty first box is asked for; a sign-in prompt
    /// takes the first box alone. Otherwise the check speaks first, then an empty second box is asked
    /// for, then the two boxes are compared in constant time, and finally both are turned into secrets.
    /// </summary>
    public static PinEntryVerdict Decide(
        PinPromptKind kind,
        ReadOnlySpan<char> first,
        ReadOnlySpan<char> second,
        PinCheck? check)
    {
        if (first.IsEmpty)
            return PinEntryVerdict.Stays(kind is PinPromptKind.Choose ? "Type the new PIN." : "Type your PIN.", PinField.First);
        // A sign-in prompt has no confirmation box and skips the check, so the answer carries a
        // null confirmation.
        if (kind is PinPromptKind.Sign)
        {
            PinSecret first2;
            if (!PinSecret.TryCreate(first, out first2))
                return PinEntryVerdict.Stays(PinRules.SentenceFor(PinRefusal.IsUnsafe), PinField.First);
            return PinEntryVerdict.Accepted(new PinPromptAnswer(first2, null));
        }
        string? checkFailure = check?.Invoke(first);
        if (checkFailure is { Length: > 0 })
            return PinEntryVerdict.Stays(checkFailure, PinField.First, true);
        if (second.IsEmpty)
            return PinEntryVerdict.Stays("Type the PIN again in the second box.", PinField.Second);
        if (!Same(first, second))
            return PinEntryVerdict.Stays("The two PINs do not match.", PinField.Second, true);
        PinSecret secret;
        if (!PinSecret.TryCreate(first, out secret))
            return PinEntryVerdict.Stays(PinRules.SentenceFor(PinRefusal.IsUnsafe), PinField.First);
        PinSecret confirmation;
        if (!PinSecret.TryCreate(second, out confirmation))
        {
            // If the second secret can't be created, the first is disposed so its digits don't
            // outlive the refused attempt.
            secret.Dispose();
            return PinEntryVerdict.Stays(PinRules.SentenceFor(PinRefusal.IsUnsafe), PinField.Second, true);
        }
        return PinEntryVerdict.Accepted(new PinPromptAnswer(secret, confirmation));
    }

    private static bool Same(ReadOnlySpan<char> first, ReadOnlySpan<char> second)
    {
        // Comparing lengths first lets FixedTimeEquals see spans of equal size; its running time
        // still depends on the length.
        if (first.Length != second.Length)
            return false;
        return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
            MemoryMarshal.AsBytes(first), MemoryMarshal.AsBytes(second));
    }
}
