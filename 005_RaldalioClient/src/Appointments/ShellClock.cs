using System;

namespace Raldalio.Client.Appointments;

/// <summary>The shell's clock: the offset between the server's time and this machine's, and the minute-granular test of whether the shown time is out of date.</summary>
public static class ShellClock
{
    /// <summary>The difference between the server's clock and this machine's, from the same moment.</summary>
    public static TimeSpan Offset(DateTime serverNow, DateTime localNow) => serverNow - localNow;

    /// <summary>Now, by the server's clock: local time plus the offset.</summary>
    public static DateTime Now(DateTime localNow, TimeSpan offset) => localNow + offset;

    /// <summary>Whether <paramref name="now"/> has moved past the minute already shown.</summary>
    public static bool Moved(DateTime shown, DateTime now) => Minute(now) > Minute(shown);

    /// <summary>
    /// Whole minutes since tick zero, so seconds are ignored. 10:00:59 to 10:01:00 counts as moved,
    /// while 10:00:00 to 10:00:59 does not.
    /// </summary>
    private static long Minute(DateTime t) => t.Ticks / TimeSpan.TicksPerMinute;
}
