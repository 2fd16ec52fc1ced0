using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// When the copy may act, and how long to back off. Display time (Europe/Oslo) is
/// never consulted here: timing is referenced against UTC and the persisted
/// copy_meta markers only, so a clock change can't contract or expand it.
/// </summary>
public static class CopyTiming
{
    /// <summary>
    /// No adopt, full refresh, or delta autowork in minutes 0-10 of the UTC hour.
    /// </summary>
    public const int QuietBandLastMinute = 10;

    /// <summary>
    /// Minute 10 itself is quiet, so 10:59 is still inside the band and 11:00 is the first allowed
    /// minute.
    /// </summary>
    public static bool InQuietBand(DateTime utc) => utc.Minute <= QuietBandLastMinute;

    /// <summary>
    /// The first minute >= 11 of <paramref name="utc"/>'s hour.
    /// </summary>
    public static DateTime AfterQuietBand(DateTime utc) =>
        InQuietBand(utc)
            ? new DateTime(utc.Year, utc.Month, utc.Day, utc.Hour, 0, 0, DateTimeKind.Utc)
                .AddMinutes(QuietBandLastMinute + 1)
            : utc;

    /// <summary>
    /// The instance's regular full-refresh minute in [11, 59]. One hash per account,
    /// never persisted, so restarts neither move nor replicate it: a fleet restarting
    /// together in the same hour still spreads over the other 49 minutes instead of
    /// firing together.
    /// </summary>
    public static int MinuteFor(OfflineAccount account)
    {
        Span<byte> hash = stackalloc byte[32];
        SHA256.HashData(
            Encoding.ASCII.GetBytes($"Raldalio copy minute 1\n{account.TenantId:D}\n{account.AccountId:D}"),
            hash);
        // spread is 49, so the modulo yields 0..48 and the minute lands in 11..59 without touching
        // the quiet band.
        var spread = 60 - QuietBandLastMinute - 1;
        // The first four hash bytes are read big-endian, so the minute stays the same across
        // platforms of either byte order.
        return QuietBandLastMinute + 1 + (int)(BinaryPrimitives.ReadUInt32BigEndian(hash) % (uint)spread);
    }

    /// <summary>
    /// The next instant the full-refresh schedule puts the snapshot due, from
    /// <paramref name="baseUtc"/> (the moment the committed generation was written):
    /// 24 h on, at the instance's MinuteFor. But never less than 24 h on: a minute
    /// below base's on the same hour bumps an hour.
    /// </summary>
    public static DateTime NextRegular(DateTime baseUtc, OfflineAccount account)
    {
        // With a built time of 09:40 and MinuteFor 25, floor is 09:40 next day, 09:25 falls before
        // it, so the result is 10:25.
        var floor = baseUtc + CopyLimits.FullRefreshAfter;
        var due = new DateTime(
            floor.Year, floor.Month, floor.Day, floor.Hour, MinuteFor(account), 0, DateTimeKind.Utc);
        return due < floor ? due.AddHours(1) : due;
    }

    /// <summary>
    /// 2min, 4min, ..., 4 h cap, then every 4 h: a temporarily broken account is on
    /// its own exponential clock, never the host timer.
    /// </summary>
    public static TimeSpan BackOff(int failures)
    {
        // Zero or a negative count still gets the first delay rather than a zero or fractional
        // wait.
        if (failures < 1)
        {
            return FirstBackOff;
        }

        // The exponent stops at 16 so Math.Pow stays finite, while the cap applies from the eighth
        // failure on: 2 * 2^7 = 256 minutes, which is over 240.
        var minutes = FirstBackOff.TotalMinutes * Math.Pow(2, Math.Min(failures - 1, 16));
        return minutes >= MaxBackOff.TotalMinutes ? MaxBackOff : TimeSpan.FromMinutes(minutes);
    }

    /// <summary>
    /// Due a full refresh: nothing committed yet, or the snapshot reached its 24 h
    /// by built window.
    /// </summary>
    public static bool FullDue(CopyMeta? meta, DateTime nowUtc) =>
        meta is not { CommittedGeneration: > 0, BuiltAtUtc: { } built }
        || nowUtc - built >= CopyLimits.FullRefreshAfter;

    /// <summary>
    /// The committed snapshot's usable horizon is within <see cref="DepartureWithin"/>
    /// of now.
    /// </summary>
    public static bool OffersDeparture(CopyMeta? meta, DateTime nowUtc) =>
        meta is { CommittedGeneration: > 0, UsableUntilUtc: { } horizon }
        && horizon - nowUtc <= DepartureWithin;

    /// <summary>
    /// The first retry delay after a failed attempt.
    /// </summary>
    public static readonly TimeSpan FirstBackOff = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Back-off cap.
    /// </summary>
    public static readonly TimeSpan MaxBackOff = TimeSpan.FromHours(4);

    /// <summary>How close the horizon must be to force an immediate refresh.</summary>
    public static readonly TimeSpan DepartureWithin = TimeSpan.FromHours(48);

    /// <summary>
    /// How long after its view ends a cached ride is still kept before it counts as
    /// departed.
    /// </summary>
    public static readonly TimeSpan AfterViewEnds = TimeSpan.FromMinutes(1);
}
