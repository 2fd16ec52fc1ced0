using Raldalio.Client.Offline;
using Raldalio.Core.Offline;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The timing and standing rules of an offline sitting, as functions of the copy's dates, the
/// device's status and the clock: no store, no key.
/// </summary>
public static class SittingRules
{
    /// <summary>How long a sitting may stand idle before it locks.</summary>
    public static readonly TimeSpan DefaultIdle = TimeSpan.FromMinutes(15);

    /// <summary>How long after the copy stops being usable a locked sitting may still be re-entered.</summary>
    public static readonly TimeSpan Grace = TimeSpan.FromHours(24);

    /// <summary>How long after the expired screen was first seen an expired copy is erased.</summary>
    public static readonly TimeSpan ExpiryErase = TimeSpan.FromDays(7);

    /// <summary>Without a device check for this long, the copy is erased.</summary>
    public static readonly TimeSpan NoCheckLimit = TimeSpan.FromDays(30);

    /// <summary>How far the device's clock may lag the server's last word before it counts as behind.</summary>
    public static readonly TimeSpan ClockSlack = TimeSpan.FromSeconds(OfflineDeviceRules.ClockSkewFlagSeconds);

    /// <summary>The least time between the two ready answers that offer the return online.</summary>
    public static readonly TimeSpan ChecksApart = TimeSpan.FromMinutes(1);

    /// <summary>How long the sitting stays open after the return online was offered.</summary>
    public static readonly TimeSpan ReturnNotice = TimeSpan.FromMinutes(2);

    /// <summary>Two cover asks further apart than this are two outages, not one.</summary>
    public static readonly TimeSpan CoverAskGap = TimeSpan.FromMinutes(5);

    /// <summary>How long the service must have been away before the lock cover offers the PIN.</summary>
    public static readonly TimeSpan CoverOutage = TimeSpan.FromMinutes(2);

    /// <summary>The device check's cadence: every 15 minutes, jittered by up to 3 either way.</summary>
    public static readonly TimeSpan CheckEvery = TimeSpan.FromMinutes(15);

    public static TimeSpan IdleLimit() => DefaultIdle;

    /// <summary>The copy's own horizon, or nothing while it has none.</summary>
    public static DateTime? UsableUntil(CopyMeta? meta) => meta?.UsableUntilUtc;

    /// <summary>The copy with the device check's hard stop laid over its horizon.</summary>
    public static CopyMeta WithStandingCap(CopyMeta meta, OfflineCheckRecord? check)
        => check?.UsableUntilCapUtc is { } cap && (meta.UsableUntilUtc is not { } until || cap < until)
            ? meta with { UsableUntilUtc = cap }
            : meta;

    public static bool Usable(CopyMeta meta, DateTime nowUtc) => UsableUntil(meta) is { } until && nowUtc < until;

    public static bool WithinGrace(CopyMeta meta, DateTime nowUtc) => UsableUntil(meta) is { } until && nowUtc < until + Grace;

    /// <summary>The device's clock stands before the last time the server was heard, by more than the slack.</summary>
    public static bool ClockBehind(DateTime deviceNowUtc, CopyMeta meta)
        => meta.ServerHighWaterUtc is { } seen && deviceNowUtc + ClockSlack < seen;

    public static bool StatusOpensCopy(OfflineDeviceStatus status) => status is OfflineDeviceStatus.Active;

    public static bool StatusClosesSitting(OfflineDeviceStatus? status)
        => status is OfflineDeviceStatus.Suspended or OfflineDeviceStatus.Withdrawn or OfflineDeviceStatus.Barred;

    public static TimeSpan NextCheckIn(double random)
        => CheckEvery + TimeSpan.FromMinutes((Math.Clamp(random, 0, 1) * 2 - 1) * 3);

    /// <summary>No device check for thirty days, counted from the last check, or from enrolling when there was none.</summary>
    public static bool NoCheckFor30Days(OfflineEnrolmentRecord enrolment, CopyMeta? meta, DateTime deviceNowUtc)
        => deviceNowUtc - (enrolment.CheckedAtUtc ?? enrolment.EnrolledAtUtc) >= NoCheckLimit;

    /// <summary>The held copy's own horizon has passed.</summary>
    public static bool OwnValidityPassed(CopyMeta held, DateTime deviceNowUtc)
        => UsableUntil(held) is { } until && deviceNowUtc >= until;

    /// <summary>The expired copy's grace, from the marker, has run out; an unset marker erases nothing.</summary>
    public static bool ExpiryErasesNow(CopyMeta held, DateTime deviceNowUtc)
        => held.ExpiredSeenAtUtc is { } seen && deviceNowUtc >= seen + ExpiryErase;

    /// <summary>
    /// The lock cover offers the PIN once the service has been out of reach for the outage's
    /// length, or while Raldalio has signed the session out (that outage is timed by the gate).
    /// </summary>
    public static bool CoverMayAsk(ConnectionStatus seen, DateTimeOffset since, DateTimeOffset now)
        => seen == ConnectionStatus.SignedOutByRaldalio
           || (seen == ConnectionStatus.NotConnected && CoverOutageLongEnough(now - since));

    public static bool CoverOutageLongEnough(TimeSpan outage) => outage >= CoverOutage;
}
