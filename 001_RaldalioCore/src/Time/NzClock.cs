using System;

namespace Raldalio.Core.Time;

/// <summary>
/// The clock as the people running the shelter see it. Dates are stored in UTC, so
/// anything that compares one to a stored value has to reason in UTC as well — but
/// "today" is a NZ idea: someone entering a client at 23:30 NZT on 2 Jul expects the
/// record to say 2 Jul.
///
/// Windows names the zone "New Zealand Standard Time" and other systems use the IANA
/// "Pacific/Auckland", so the Windows id is tried first, then the IANA one, and the
/// local zone if neither is found.
/// </summary>
public static class NzClock
{
    /// <summary>
    /// Resolved once when the class is first used; every conversion below uses this zone.
    /// </summary>
    private static readonly TimeZoneInfo Zone = ResolveZone();

    /// <summary>
    /// If neither id is found the server's local zone is used, so times are only New Zealand times
    /// on a host that has a New Zealand zone or runs in one.
    /// </summary>
    private static TimeZoneInfo ResolveZone()
        => TimeZoneInfo.TryFindSystemTimeZoneById("New Zealand Standard Time", out var zone)
            ? zone
            : TimeZoneInfo.TryFindSystemTimeZoneById("Pacific/Auckland", out zone)
                ? zone
                : TimeZoneInfo.Local;

    /// <summary>The current instant, in New Zealand time.</summary>
    public static DateTime Now
        => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, Zone);

    /// <summary>The current date in New Zealand.</summary>
    public static DateTime Today => Now.Date;

    /// <summary>A UTC instant in New Zealand time.</summary>
    public static DateTime FromUtc(DateTime utc)
        => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), Zone);

    /// <summary>
    /// Extension form of FromUtc; the value is treated as UTC whatever its Kind says.
    /// </summary>
    public static DateTime ToNz(this DateTime utc) => FromUtc(utc);

    /// <summary>A New Zealand date or time, as the instant it is in UTC.</summary>
    public static DateTime ToUtc(DateTime nzLocal)
        => TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(nzLocal, DateTimeKind.Unspecified), Zone);

    /// <summary>The instant a New Zealand day starts, as UTC — what a range query needs, since the data is stored in UTC.</summary>
    public static DateTime StartOfNzDayUtc(DateTime utc)
        => TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(FromUtc(utc).Date, DateTimeKind.Unspecified), Zone);

    /// <summary>The New Zealand date a stored value reads as — a UTC or local value converted, an unspecified one taken as it stands.</summary>
    public static DateTime ToNzDate(DateTime value)
        => value.Kind != DateTimeKind.Unspecified ? FromUtc(value.ToUniversalTime()).Date : value.Date;

    /// <summary>The New Zealand date a stored value reads as (<see cref="ToNzDate"/>), as a date alone.</summary>
    public static System.DateOnly DateOnly(DateTime value) => System.DateOnly.FromDateTime(ToNzDate(value));
}
