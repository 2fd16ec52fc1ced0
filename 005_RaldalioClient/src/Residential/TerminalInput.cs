using System.Globalization;

namespace Raldalio.Client.Residential;

/// <summary>TryDate: a date limit entry parsed (blank allowed) or rejected.</summary>
public static class TerminalInput
{
    /// <summary>
    /// Blank input is a success with a null value, so an empty box clears the limit instead of
    /// being rejected.
    /// </summary>
    public static bool TryDate(string? text, out DateTime? value)
    {
        value = null;
        if (string.IsNullOrWhiteSpace(text))
        {
            return true;
        }
        // Only the exact yyyy-MM-dd form under the invariant culture is accepted, so the machine's
        // locale cannot change how a date is read.
        if (!DateTime.TryParseExact(text.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var parsed))
        {
            return false;
        }
        value = parsed;
        return true;
    }

    /// <summary>The date in the entry's own format, ready to put back in a box — blank when unset.</summary>
    public static string DateText(DateTime? d) => d?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
}
