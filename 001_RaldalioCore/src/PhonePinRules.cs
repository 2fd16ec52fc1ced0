namespace Raldalio.Core;

/// <summary>
/// The rules a PIN has to pass, and the plain words that say why one fails.
/// </summary>
public static class PhonePinRules
{
    /// <summary>How many numbers a PIN is.</summary>
    public const int Length = 5;

    /// <summary>
    /// The PINs people pick first. Each one passes every other rule, which is
    /// why they are listed here.
    /// </summary>
    public static readonly IReadOnlyList<string> Common =
    [
        // Skipping rather than a staircase - refused by no other rule.
        "13579", "97531", "02468", "86420",

        // Palindromes.
        "12321",

        // Short repeating patterns.
        "11211", "10101", "01010", "12121", "21212", "11122", "11223",
    ];

    /// <summary>
    /// Check a PIN against every rule, in order.
    /// </summary>
    /// <param name="pin">exactly what was typed</param>
    /// <param name="simple">
    /// True to ask only that the PIN is five digits, and nothing else about it.
    /// </param>
    public static PhonePinVerdict Check(string? pin, bool simple = false)
    {
        // Null, wrong length and any non-digit all fail here first, so every later rule may index
        // pin[0] and assume exactly five ASCII digits.
        if (pin is null || pin.Length != Length || !pin.All(IsDigit))
        {
            return PhonePinVerdict.NotFiveDigits;
        }

        if (simple)
        {
            return PhonePinVerdict.Acceptable;
        }

        // Same-digit PINs also step by zero, so this rule must run before Steps to give them their
        // own, clearer verdict.
        if (pin.All(c => c == pin[0]))
        {
            return PhonePinVerdict.OneDigitRepeated;
        }

        // Wrapping counts as a staircase: "89012" steps up by one through 9 to 0, and "21098"
        // steps down, so both are refused here.
        if (Steps(pin, 1) || Steps(pin, -1))
        {
            return PhonePinVerdict.CountsUpOrDown;
        }

        // Reached only by PINs that passed every earlier rule, so an entry in Common that some
        // earlier rule refuses would never be reported as Common.
        if (Common.Contains(pin, StringComparer.Ordinal))
        {
            return PhonePinVerdict.Common;
        }

        return PhonePinVerdict.Acceptable;
    }

    /// <summary>"Is it good enough", for an <c>if</c> of its own.</summary>
    public static bool IsAcceptable(string? pin, bool simple = false)
    {
        return Check(pin, simple) is PhonePinVerdict.Acceptable;
    }

    /// <summary>
    /// Whether this is a PIN at all: that it is five digits, and nothing else
    /// about it.
    /// </summary>
    /// <remarks>
    /// The same answer as <see cref="Check"/> with <c>simple</c> on, under a
    /// name that says which question it is asking.
    /// </remarks>
    public static bool IsFiveDigits(string? pin)
    {
        return pin is not null
            && pin.Length == Length
            && pin.All(IsDigit);
    }

    /// <summary>The sentence a person reads to be told their PIN is no good.</summary>
    public static string? Says(PhonePinVerdict verdict)
    {
        // Acceptable has no sentence. A verdict not named here throws, so each new verdict needs a
        // sentence added.
        return verdict switch
        {
            PhonePinVerdict.Acceptable       => null,
            PhonePinVerdict.NotFiveDigits    => "A PIN is 5 digits.",
            PhonePinVerdict.OneDigitRepeated => "Choose a PIN that is not the same digit five times.",
            PhonePinVerdict.CountsUpOrDown   => "Choose a PIN that does not count up or down.",
            PhonePinVerdict.Common           => "That PIN is one of the most common. Choose another.",
            _ => throw new ArgumentOutOfRangeException(nameof(verdict), verdict, null),
        };
    }

    private static bool IsDigit(char c) => c is >= '0' and <= '9';

    /// <summary>True if each digit is the one before it plus <paramref name="step"/>, wrapping between 9 and 0.</summary>
    private static bool Steps(string pin, int step)
    {
        for (var i = 1; i < pin.Length; i++)
        {
            // Adding 10 keeps the remainder non-negative when step is -1: '0' then '9' gives (0 -
            // 1 + 10) % 10 = 9.
            if ((pin[i - 1] - '0' + step + 10) % 10 != pin[i] - '0')
            {
                return false;
            }
        }

        return true;
    }
}

/// <summary>What <see cref="PhonePinRules.Check"/> makes of a PIN.</summary>
public enum PhonePinVerdict
{
    Acceptable,

    /// <summary>Not exactly five digits, including a PIN that is missing.</summary>
    NotFiveDigits,

    OneDigitRepeated,
    CountsUpOrDown,
    Common,
}
