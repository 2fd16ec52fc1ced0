namespace Raldalio.Core.Time;

/// <summary>
/// How a New Zealand calendar day and a clock time are written on screen.
/// </summary>
public static class NzStamp
{
    /// <summary>The day: 22 May 2026.</summary>
    public const string DateFormat = "d MMM yyyy";

    /// <summary>The clock: 11:09am, down to the minute.</summary>
    public const string TimeFormat = "h:mmtt";

    /// <summary>
    /// The last second of a day, read as a date with no clock.
    /// </summary>
    private static readonly TimeSpan EndOfDay = new(23, 59, 59);

    /// <summary>
    /// Whether a value carries a clock time.
    /// </summary>
    /// <remarks>
    /// Midnight itself and the last second of a day both mean a date with no clock.
    /// </remarks>
    public static bool HasTime(DateTime value)
    {
        var time = value.TimeOfDay;

        // A value at exactly midnight, or from 23:59:59 on, counts as a date with no clock, so it
        // prints without a time.
        return time > TimeSpan.Zero && time < EndOfDay;
    }

    /// <summary>The clock on its own, 11:09pm style.</summary>
    public static string Clock(DateTime value)
        => value.ToString(TimeFormat, NzCulture.Nz).ToLowerInvariant();

    /// <summary>
    /// The stamp for one value, clock or no clock: 22 May 2026, or 22 May 2026, 11:09am.
    /// </summary>
    public static string ToStamp(this DateTime value, string dateFormat = DateFormat)
    {
        var written = value.ToString(dateFormat, NzCulture.Nz);

        // The culture's AM/PM marker is lower-cased, so 11:09AM is shown as 11:09am.
        return HasTime(value) ? written + ", " + Clock(value) : written;
    }

    /// <summary>
    /// A null value gives the none text, which is empty unless a caller passes its own.
    /// </summary>
    public static string ToStamp(this DateTime? value, string dateFormat = DateFormat, string none = "")
        => value?.ToStamp(dateFormat) ?? none;
}
