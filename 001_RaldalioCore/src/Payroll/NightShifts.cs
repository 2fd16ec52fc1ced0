namespace Raldalio.Core.Payroll;

/// <summary>
/// Recognises the "one to one" shift kinds — awake overnights — and measures the
/// part of a booking that falls in the night window.
///
/// Name-based on purpose: nothing uses a special id.
///
/// Night is 22:00–06:00.
/// </summary>
public static class NightShifts
{
    /// <summary>
    /// The window crosses midnight, so To is read against the following day. A span is never tested
    /// as From &lt;= t &lt; To on a single day.
    /// </summary>
    public static readonly TimeSpan From = TimeSpan.FromHours(22);
    public static readonly TimeSpan To   = TimeSpan.FromHours(6);

    public static bool OneToOne(string? kindName)
    {
        if (string.IsNullOrWhiteSpace(kindName)) return false;
        // Hyphens become spaces so that "one-to-one" and "One to one" both match. Only the word
        // form ignores case.
        var n = kindName.Replace("-", " ").Trim();
        return n.Contains("one to one", StringComparison.OrdinalIgnoreCase)
            || n.Contains("1:1", StringComparison.Ordinal);
    }

    /// <summary>
    /// Night hours are counted on the wall-clock values as given.
    /// A span can only begin once, so each window must stop where the next begins.
    /// Window n is n's 22:00 to n+1's 06:00. An overnight from 22:00 to 06:00 is
    /// therefore 8 hours — not 16.
    /// </summary>
    public static double NightHours(DateTime start, DateTime end)
    {
        if (end <= start) return 0;
        double total = 0;
        // This starts a day early so a booking that begins after midnight still meets the window
        // opened the evening before. For example, 01:00–07:00 counts 5 hours from the previous
        // day's window.
        for (var d = start.Date.AddDays(-1); d < end; d = d.AddDays(1))
        {
            var winStart = d + From;
            var winEnd   = d.AddDays(1) + To;
            var s = start > winStart ? start : winStart;
            // Clamps to 06:00 within the visit, so the span can never outlive
            // the window that contains it.
            var e = end   < winEnd   ? end   : winEnd;
            // Windows that do not overlap give e <= s and add nothing, so the extra days the loop
            // visits cost no hours.
            if (e > s) total += (e - s).TotalHours;
        }
        return total;
    }

    public static bool AtNight(DateTime start, DateTime end) => NightHours(start, end) > 0;
}
