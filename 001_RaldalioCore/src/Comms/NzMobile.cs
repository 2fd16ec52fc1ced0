using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Raldalio.Core.Comms;

/// <summary>
/// Reads the New Zealand mobile number out of whatever has been put in a profile's
/// contact details, and writes it in international form (+64 followed by the
/// subscriber number).
/// </summary>
/// <remarks>
/// This is for SMS only, so a number that cannot carry a text is rejected even though
/// it may be a perfectly good number to dial.
/// </remarks>
public static partial class NzMobile
{
    /// <summary>
    /// After the trunk zero is stripped, this accepts 8 to 10 digits starting with 2. For example,
    /// "021 123 4567" becomes 211234567, which gives +64211234567.
    /// </summary>
    [GeneratedRegex(@"^2\d{7,9}$")]
    private static partial Regex Subscriber();

    /// <summary>
    /// The number, as dialable, or <c>null</c> when there isn't one - which is the
    /// case that matters: a profile phone field is a display string, and is frequently
    /// blank, an email address, or garbage.
    /// </summary>
    public static string? ToE164(string? number)
    {
        if (string.IsNullOrWhiteSpace(number)) return null;
        // Every character that is not a digit is removed, including a leading "+". So "+64 21 ..."
        // and "64 21 ..." are read the same way.
        var digits = new string(number.Where(char.IsDigit).ToArray());

        // The country code, written as 0064 or 64, is stripped first; 0064 is checked
        // before 64 so its leading zeros are not taken for the national trunk zero.
        if (digits.StartsWith("0064", StringComparison.Ordinal)) digits = digits[4..];
        else if (digits.StartsWith("64", StringComparison.Ordinal)) digits = digits[2..];

        // The national trunk zero is dropped in international form.
        if (digits.StartsWith('0')) digits = digits[1..];

        // What is left is the bare subscriber number, which for a mobile starts with 2.
        return Subscriber().IsMatch(digits) ? $"+64{digits}" : null;
    }

    /// <summary>Whether a send would have anywhere to send it to.</summary>
    public static bool IsMobile(string? number) => ToE164(number) is not null;
}
