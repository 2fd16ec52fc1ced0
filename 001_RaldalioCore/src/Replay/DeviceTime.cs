using System;

namespace Raldalio.Core.Replay;

/// <summary>
/// Keeps the times a device reports within what the server can believe.
/// </summary>
public static class DeviceTime
{
    /// <summary>How far back a queued item's time may reach when nothing earlier is known.</summary>
    public static readonly TimeSpan ItemLife = TimeSpan.FromDays(90);

    /// <summary>
    /// The earliest a device's time may be: when the device was last seen, if that is not after
    /// the arrival, or else <see cref="ItemLife"/> before the arrival.
    /// </summary>
    public static DateTime Floor(DateTime? seenUtc, DateTime arrivedUtc) =>
        seenUtc is { } seen && seen <= arrivedUtc ? seen : arrivedUtc - ItemLife;

    /// <summary>
    /// A written time held between <see cref="Floor"/> and the arrival; null when none was
    /// written.
    /// </summary>
    public static DateTime? Clamp(DateTime? writtenUtc, DateTime? seenUtc, DateTime arrivedUtc)
    {
        if (writtenUtc is not { } written) return null;
        // A last-seen time later than the arrival is ignored, and the floor falls back to 90 days
        // before the arrival.
        var floor = Floor(seenUtc, arrivedUtc);
        // With an arrival of 12:00 and last seen at 10:00, a time of 09:00 becomes 10:00 and 13:00
        // becomes 12:00.
        return written < floor ? floor : written > arrivedUtc ? arrivedUtc : written;
    }
}
