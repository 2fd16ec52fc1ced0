using System;
using System.Linq;

namespace Raldalio.Core.Funding;

/// <summary>
/// The IRD number's check digit, and what is said while it is being typed.
/// </summary>
public static class IrdNumberRules
{
    /// <summary>Modulus-11 weights, applied after padding on the left to nine digits.</summary>
    private static readonly int[] Primary = { 3, 2, 7, 6, 5, 4, 3, 2 };

    /// <summary>
    /// Used only when the primary weights produce a check of 10.
    /// </summary>
    private static readonly int[] Secondary = { 7, 4, 3, 2, 5, 2, 7, 6 };

    /// <summary>The smallest number accepted.</summary>
    public const int Lowest = 10_000_000;

    /// <summary>The largest number accepted.</summary>
    public const int Highest = 150_000_000;

    public const string EnterLine = "Enter their IRD or GST number. It is on every invoice they send.";

    public const string KeepGoingLine = "Keep going — an IRD number is 8 or 9 digits.";

    public const string InvalidLine = "Not a valid IRD number — the check digit does not match. Read it back from their invoice or their IRD letter.";

    /// <summary>
    /// Keeps only digits, so spaces and dashes typed between groups are dropped; null gives an
    /// empty string.
    /// </summary>
    public static string Digits(string? text)
        => string.IsNullOrEmpty(text) ? string.Empty : new string(text.Where(char.IsDigit).ToArray());

    /// <summary>8-digit numbers print <c>12-345-678</c>; 9-digit <c>123-456-789</c>.</summary>
    public static string Formatted(string? text)
    {
        string digits = Digits(text);
        return digits.Length switch
        {
            8 => $"{digits[..2]}-{digits.Substring(2, 3)}-{digits[5..]}",
            9 => $"{digits[..3]}-{digits.Substring(3, 3)}-{digits[6..]}",
            _ => digits
        };
    }

    /// <summary>
    /// The number padded into the same nine-digit slot and printed as <c>123-456-789</c>.
    /// Empty for anything that is not eight or nine digits.
    /// </summary>
    public static string AsIrdPrints(string? text)
    {
        string digits = Digits(text);
        if (digits.Length is not (8 or 9))
        {
            return string.Empty;
        }
        // Eight digits such as 12345678 become 012345678 and print 012-345-678.
        string nine = digits.PadLeft(9, '0');
        return $"{nine[..3]}-{nine.Substring(3, 3)}-{nine[6..]}";
    }

    /// <summary>
    /// The income-tax code for the tax year ending 31 March: from April on it carries
    /// next year's number.
    /// </summary>
    public static string IncomeTaxCode(DateTime today)
        => "INC 3103" + (today.Month >= 4 ? today.Year + 1 : today.Year);

    /// <summary>
    /// What the number's state says, given the text in the field right now. Empty until
    /// something is typed; <see cref="IrdEntry.Incomplete"/> while there are fewer than eight
    /// digits.
    /// </summary>
    public static IrdEntry Entry(string? text)
    {
        string digits = Digits(text);
        if (digits.Length == 0)
        {
            return IrdEntry.Empty;
        }
        // Eight or more digits are judged in full, so a ten-digit entry reports Invalid rather
        // than Incomplete.
        return digits.Length < 8 ? IrdEntry.Incomplete : IsValid(text) ? IrdEntry.Valid : IrdEntry.Invalid;
    }

    /// <summary>
    /// True when the number is in range and passes the modulus-11 check digit.
    /// </summary>
    public static bool IsValid(string? text)
    {
        string digits = Digits(text);
        if (digits.Length is not (8 or 9))
        {
            return false;
        }
        // Nine digits always fit in an int, so the parse fails only on a non-ASCII digit that
        // char.IsDigit let through; the range check then refuses anything below 10,000,000 or
        // above 150,000,000.
        if (!int.TryParse(digits, out int value) || value < Lowest || value > Highest)
        {
            return false;
        }
        // Each digit becomes its value, padded on the left so an eight-digit number lines up with
        // the nine weights' slots; the ninth digit is the check digit and is never weighted.
        int[] padded = digits.PadLeft(9, '0').Select(c => c - '0').ToArray();
        int check = CheckDigit(padded, Primary);
        // Only a 10 from the primary weights moves to the secondary set; any other result is
        // final.
        if (check == 10)
        {
            check = CheckDigit(padded, Secondary);
        }
        // 10 is not a digit — it says try the other weights, or the number is refused.
        return check != 10 && check == padded[8];
    }

    private static int CheckDigit(int[] padded, int[] weights)
    {
        int sum = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            sum += padded[i] * weights[i];
        }
        // A remainder of 0 gives 11, which maps to 0; a remainder of 1 gives 10, which no single
        // digit can hold.
        int check = 11 - (sum % 11);
        return check == 11 ? 0 : check;
    }

    /// <summary>
    /// What is said about the number typed, given who already holds it: null when nothing
    /// needs saying.
    /// </summary>
    public static string? Refusal(string? text, string? holder)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        // A number already held by someone is refused before its check digit is tested.
        if (!string.IsNullOrEmpty(holder))
        {
            return "This IRD number belongs to " + holder + ". Change the payee above and link them instead.";
        }
        return IsValid(text) ? null : "Not a valid IRD number — the check digit does not match. Read it back from the source.";
    }
}
