using Raldalio.Application.DTOs.Maintenance;
using Raldalio.Core.Enums;
using EvtaRel.UI.Maintenance;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// A planned outage in force, with its end when one is known.
/// </summary>
public sealed record PlannedWindow(DateTime? EndUtc);

/// <summary>
/// Tells a planned outage apart from any other outage, and finds when it ends, from what Raldalio said.
/// </summary>
public static class PlannedOutageRules
{
    /// <summary>The notice's caption words, before the end is added.</summary>
    public const string CaptionWords = "Planned maintenance";

    /// <summary>The notice's lead, before the end is added.</summary>
    public const string BandWords = "Raldalio is down for planned maintenance";

    /// <summary>What is said about signing in while Raldalio cannot be reached.</summary>
    public const string SignInRest = "Leave Raldalio open: you cannot sign in again until it is back.";

    /// <summary>What a room that keeps typing on this computer says.</summary>
    public const string KeptRest = "A note you add is kept on this computer and will be sent when it is back. Save anything else again once it is back. Leave Raldalio open: you cannot sign in again until it is back.";

    /// <summary>What a room that keeps nothing says.</summary>
    public const string SaveAgainRest = "Save again once it is back. Leave Raldalio open: you cannot sign in again until it is back.";

    /// <summary>The outage in force now, or <see langword="null"/> when there is none.</summary>
    public static PlannedWindow? Covering(MaintenanceStatusDto? last, DateTime nowUtc)
    {
        // Only a planned status counts; any other mode, or no status at all, is never read as a
        // planned outage.
        if (last is null || last.Mode != MaintenanceMode.Hard) return null;
        // In force either because Raldalio says it is in maintenance now, or because the scheduled
        // start has passed.
        if (!(last.IsInMaintenance || last.ScheduledStartUtc is { } start && Utc(start) <= nowUtc)) return null;
        // An end at or before now means the window is over, even when the status still says it is
        // in maintenance.
        if (last.ScheduledEndUtc is { } e && Utc(e) <= nowUtc) return null;
        // A missing end stays null, so the notice carries no "until" part rather than a made-up
        // time.
        return new PlannedWindow(last.ScheduledEndUtc is { } end ? Utc(end) : null);
    }

    /// <summary>The outage Raldalio said itself, with its end only while that end is still ahead.</summary>
    public static PlannedWindow FromRaldalio(DateTime? endsUtc, DateTime nowUtc)
        => new(endsUtc is { } end && Utc(end) > nowUtc ? Utc(end) : null);

    /// <summary>
    /// What Raldalio said itself, as a planned maintenance status, so one place reads it.
    /// </summary>
    public static MaintenanceStatusDto SaidByRaldalio(DateTime? endsUtc)
        => new(true, MaintenanceMode.Hard, null, null,
            endsUtc is { } end ? Utc(end) : null, null, false, null, null);

    /// <summary>How the end reads on the page: today's time, tomorrow's time, or a day and a time.</summary>
    public static string Until(PlannedWindow window, DateTime nowUtc)
        => window.EndUtc is not { } endUtc ? string.Empty
            : NoticeTime.Local(endUtc).Date switch
            {
                var day when day == NoticeTime.Local(nowUtc).Date => "until " + NoticeTime.Clock(endUtc),
                var day when day == NoticeTime.Local(nowUtc).Date.AddDays(1) => "until tomorrow at " + NoticeTime.Clock(endUtc),
                _ => "until " + NoticeTime.DayAndClock(endUtc),
            };

    /// <summary>The notice's caption: the caption words plus the end.</summary>
    public static string Caption(PlannedWindow window, DateTime nowUtc) => Join(CaptionWords, Until(window, nowUtc));

    /// <summary>The notice's lead sentence, full stop included.</summary>
    public static string Lead(PlannedWindow window, DateTime nowUtc)
        => Join(BandWords, Until(window, nowUtc)) + ".";

    /// <summary>What the room's refusal says, depending on whether it keeps typing on this computer.</summary>
    public static string Rest(bool keepsTyping) => keepsTyping ? KeptRest : SaveAgainRest;

    /// <summary>
    /// An empty end leaves the words alone, so no trailing space appears before the full stop.
    /// </summary>
    static string Join(string words, string until)
        => until.Length == 0 ? words : words + " " + until;

    /// <summary>
    /// Unspecified times are taken as already UTC, not converted; only a local time is shifted.
    /// </summary>
    static DateTime Utc(DateTime value)
        => value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
}
