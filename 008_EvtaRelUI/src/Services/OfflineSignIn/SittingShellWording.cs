using Raldalio.Core.Time;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The shell's sentences for an offline sitting: the caption, the band, the moment a copy was
/// made, and why the sitting ended. Times are New Zealand times.
/// </summary>
public static class SittingShellWording
{
    /// <summary>When something happened: 11:09am today, 11:09am yesterday, or 22 May 2026, 11:09am.</summary>
    public static string Stamp(DateTime utc, DateTimeOffset now)
    {
        var at = NzClock.FromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc));
        var today = NzClock.FromUtc(now.UtcDateTime).Date;
        if (at.Date == today) return NzStamp.Clock(at) + " today";
        if (at.Date == today.AddDays(-1)) return NzStamp.Clock(at) + " yesterday";
        return at.Date.ToStamp() + ", " + NzStamp.Clock(at);
    }

    /// <summary>The caption's words while offline: how old the copy shown is.</summary>
    public static string Caption(DateTime? builtAtUtc, DateTimeOffset now)
        => builtAtUtc is { } built
            ? "Offline: showing your copy from " + Stamp(built, now)
            : "Offline: showing your offline copy";

    /// <summary>The band's sentence while offline: what is shown, and until when it may be used.</summary>
    public static string Band(DateTime? builtAtUtc, DateTime? usableUntilUtc, DateTimeOffset now)
    {
        var shown = builtAtUtc is { } built
            ? "You are working from your offline copy made at " + Stamp(built, now) + "."
            : "You are working from your offline copy.";
        var until = usableUntilUtc is { } usable
            ? " It can be used until " + Stamp(usable, now) + "."
            : string.Empty;
        return shown + until + " Notes you write are kept on this computer and sent when Raldalio answers.";
    }

    /// <summary>Why this computer let go of the offline sitting; nothing when the reason is not known.</summary>
    public static string? Ended(SittingCloseReason? reason) => reason switch
    {
        SittingCloseReason.Ended => "Your offline session ended.",
        SittingCloseReason.ReturnedOnline => "Raldalio is answering again, so your offline session ended. Sign in to carry on.",
        SittingCloseReason.Expired => "Your offline copy is too old to use, so your offline session ended.",
        SittingCloseReason.Revoked => "Offline use was withdrawn for this computer, so your offline session ended.",
        SittingCloseReason.NeedsUpdate => "Raldalio needs updating before it can be used offline again, so your offline session ended.",
        _ => null,
    };
}
