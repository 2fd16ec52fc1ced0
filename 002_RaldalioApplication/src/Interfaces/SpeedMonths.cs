namespace Raldalio.Application.Interfaces;

/// <summary>
/// The <see cref="SpeedMonths.Keep"/>-month prune window's month anchor.
/// </summary>
public static class SpeedMonths
{
    /// <summary>
    /// How many months the login-speed record keeps.
    /// </summary>
    public const int Keep = 24;

    /// <summary>
    /// The first day, at midnight UTC, of the calendar month <paramref name="utc"/>
    /// falls in.
    /// </summary>
    public static DateTime Of(DateTime utc)
    {
        // The Kind of the input is not checked and its fields are used as they stand, so a local
        // time yields its local month tagged as UTC. For example, 31 March 23:59 gives 1 March
        // 00:00.
        return new DateTime(utc.Year, utc.Month, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
