using System.Globalization;

namespace Raldalio.Core.Time;

/// <summary>
/// How the time-only fields are read and written, so every page writes an arrival time
/// the same way.
/// </summary>
/// <remarks>
/// Only the hour and minute are kept; seconds are dropped.
/// </remarks>
public static class TimeFieldText
{
    /// <summary>
    /// Hours may be one or two digits, and seconds are accepted only to be dropped.
    /// </summary>
    private static readonly string[] Shapes = ["hh\\:mm", "h\\:mm", "hh\\:mm\\:ss", "h\\:mm\\:ss"];

    /// <summary>Reads 11:30, 11:30:00 or 9:15.</summary>
    public static bool TryParse(string? value, out TimeSpan time)
    {
        time = default;
        // Surrounding spaces are trimmed first. Null, blank or unmatched text fails, and so does
        // anything outside one day.
        if (!TimeSpan.TryParseExact(value?.Trim(), Shapes, CultureInfo.InvariantCulture, out var parsed)
            || parsed < TimeSpan.Zero
            || parsed >= TimeSpan.FromDays(1))
        {
            return false;
        }

        // Seconds and any fraction are discarded, so 11:30:45 is kept as 11:30.
        time = new TimeSpan(parsed.Hours, parsed.Minutes, 0);
        return true;
    }

    /// <summary>The value written to a stored row, <c>hh:mm</c>, or null when it does not parse.</summary>
    public static string? HourMinute(string? value)
        => TryParse(value, out var time)
            ? time.ToString("hh\\:mm", CultureInfo.InvariantCulture)
            : null;
}
