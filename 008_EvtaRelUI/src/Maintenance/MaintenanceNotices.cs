using Raldalio.Application.DTOs.Maintenance;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using static Raldalio.Core.NzCulture;

namespace EvtaRel.UI.Maintenance;

/// <summary>
/// The system's voice, turned into what a person reads.
///
/// <para>
/// Every page that shows the server's maintenance state reads it through here,
/// so they cannot disagree about whether the system is down; each page renders
/// what it says.
/// </para>
///
/// <para>
/// It returns what to say, never how it looks.
/// </para>
///
/// <para>
/// One call, <see cref="For"/>, reads the whole of the server's intent — the
/// resting notice and any update-in-progress the status carries. Kept separate so
/// the end-time rule is testable without a server.
/// </para>
/// </summary>
public static class MaintenanceNotices
{
    /// <summary>The notice for what the server is doing right now, or <see langword="null"/> when there is nothing to say.</summary>
    public static SystemNotice? For(MaintenanceStatusDto? status, DateTime nowUtc, bool hasDrafts = false)
    {
        // No status means nothing is known, so nothing is said.
        if (status is null) return null;

        // The owner's written reason for why there is any maintenance at all — carried
        // on whatever notice is plainly said.
        var reason = string.IsNullOrWhiteSpace(status.Reason) ? null : status.Reason.Trim();

        // A window whose end has passed is spoken as over even while the flag still says in
        // maintenance, so nothing is shown, not even an update in progress.
        if (status.IsInMaintenance && IsOverByItsEnd(status, nowUtc)) return null;

        var updating = Updating(status, nowUtc, hasDrafts);
        // In maintenance, App mode always shows the locked notice, even over an update in
        // progress; any other mode lets an update-in-progress notice take precedence over the soft
        // notice.
        if (status.IsInMaintenance) return status.Mode == MaintenanceMode.Hard ? Locked(status, nowUtc, reason) : updating ?? SoftNow(status, nowUtc, reason);

        // Without both a start and a mode there is no window to announce; only an update in
        // progress can still be said.
        if (status.ScheduledStartUtc is not { } start || status.Mode is not { } mode) return updating;

        // A window that is not announceable yet has no notice of its own.
        if (!MaintenanceLeadTime.IsAnnounceable(status.UrgencyLevel ?? MaintenanceUrgency.Medium, start, nowUtc)) return updating;

        // The window's start is past without the system ever going into
        // maintenance: say nothing of it.
        if (start <= nowUtc) return updating;

        // Near enough, and the change drops every session: the notice is a
        // countdown to the moment, ahead of any update-in-progress notice.
        if (mode == MaintenanceMode.Hard && status.ForceDisconnect &&
            start - nowUtc <= CountdownLength)
            return Countdown(start, nowUtc, reason);

        // Outside the countdown, an update in progress outranks any notice about a window still
        // ahead.
        if (updating is not null) return updating;

        // Any mode other than App is treated as soft here.
        return mode == MaintenanceMode.Hard
            ? HardAhead(status, start, nowUtc, reason)
            : SoftAhead(status, start, reason);
    }

    /// <summary>
    /// <see langword="true"/> when the status is in maintenance and names a
    /// window whose end has already passed.
    /// </summary>
    public static bool IsOverByItsEnd(MaintenanceStatusDto? status, DateTime nowUtc) =>
        status is { IsInMaintenance: true, ScheduledEndUtc: { } end } &&
        System.DateTime.SpecifyKind(end, DateTimeKind.Utc) <= System.DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc);

    /// <summary>
    /// The same status, with an already-ended window spoken as over — so
    /// every page reading <c>IsInMaintenance</c> agrees, not just this one.
    /// The update-in-progress information it carries survives.
    /// </summary>
    public static MaintenanceStatusDto? AsOf(MaintenanceStatusDto? status, DateTime nowUtc) =>
        IsOverByItsEnd(status, nowUtc)
            ? new MaintenanceStatusDto(false, null, null, null, null, null, false, status!.RestartAtUtc, status.RestartBackInSeconds)
            : status;

    /// <summary>
    /// The notice for an update restart in progress, or <see langword="null"/>
    /// when there is none or it ended more than <see cref="UpdatingSaidFor"/> ago.
    /// The expected wait is the server's number of seconds, or a minute when it
    /// gives none.
    /// </summary>
    public static SystemNotice? Updating(MaintenanceStatusDto status, DateTime nowUtc, bool hasDrafts = false)
    {
        // No restart time means no update is in progress.
        if (status.RestartAtUtc is not { } at) return null;
        const int unknownSeconds = 60;
        // Zero, negative or missing seconds fall back to the one-minute guess, so a restart always
        // has an expected end. For example, a restart at 2:00:00 with no seconds given is expected
        // back at 2:01:00 and spoken of until 2:04:00.
        var back = TimeSpan.FromSeconds(status.RestartBackInSeconds is > 0 ? status.RestartBackInSeconds.Value : unknownSeconds);
        // Both sides are marked UTC so that the comparison with the current time is not thrown off
        // by a Local or Unspecified kind.
        var backAtUtc = System.DateTime.SpecifyKind(at, DateTimeKind.Utc) + back;

        // Say it for a little while after the restart is over, no longer.
        if (System.DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc) > backAtUtc + UpdatingSaidFor) return null;

        // Up to 90 seconds reads as about a minute; beyond that the minutes are rounded, so 150
        // seconds gives 2.5, which rounds to even as "about 2 minutes", and 210 seconds gives
        // "about 4 minutes".
        var plainBack = back <= TimeSpan.FromSeconds(90)
            ? "about a minute"
            : $"about {(int)Math.Round(back.TotalMinutes)} minutes";

        // With drafts in hand, also say that part-written work is kept.
        var verb = hasDrafts
            ? "It will be back in " + plainBack + ". Anything you have part-written is kept."
            : "It will be back in " + plainBack + ".";
        // The restart notice carries no reason and no action; the owner's reason belongs to the
        // maintenance window, not to the update.
        return new SystemNotice(SystemNoticeKind.Updating, NoticeTone.Warning,
            "Updating", "Raldalio is updating.", verb, null, null);
    }

    /// <summary>
    /// The one past tense the whole system shares — what is said once the
    /// maintenance has ended: a success notice to dismiss
    /// (<see cref="SystemNoticeKind.BackUp"/>).
    /// </summary>
    public static SystemNotice BackUp(DateTime finishedUtc, bool hasDrafts) => new(
        SystemNoticeKind.BackUp, NoticeTone.Success,
        "Finished", "Maintenance finished at " + NoticeTime.Clock(finishedUtc) + ".",
        hasDrafts ? "Everything is back. Anything you had part-written was kept and is in Drafts."
                  : "Everything is back. Nothing further is needed from you.",
        null, "Dismiss");

    // — Soft, ahead. Work continues through it.
    private static SystemNotice SoftAhead(MaintenanceStatusDto s, DateTime start, string? reason) => new(
        SystemNoticeKind.SoftAhead, NoticeTone.Info, "Scheduled",
        s.ScheduledEndUtc is { } end ? NoticeTime.Window(start, end) + "." : NoticeTime.DayAndClock(start) + ".",
        "You can keep working through it. Anything you have not saved will be kept.",
        reason, "What happens");

    // — Soft, already on. Say plainly what happens.
    private static SystemNotice SoftNow(MaintenanceStatusDto s, DateTime nowUtc, string? reason) => new(
        SystemNoticeKind.SoftNow, NoticeTone.Warning, "In progress",
        s.ScheduledEndUtc is { } end ? $"Until {NoticeTime.Clock(end)}, about {NoticeTime.Remaining(end, nowUtc)} from now." : "Running now.",
        "Keep working. Saving may take longer than usual and a save may need a second try.",
        reason, "What happens");

    // — App: hard, ahead.
    private static SystemNotice HardAhead(MaintenanceStatusDto s, DateTime start, DateTime nowUtc, string? reason) => new(
        SystemNoticeKind.HardAhead, NoticeTone.Error, "Going offline",
        $"{NoticeTime.DayAndClock(start)}, in {NoticeTime.Remaining(start, nowUtc)}.",
        s.ScheduledEndUtc is { } end ? "The app will be unavailable until about " + NoticeTime.Clock(end) + ". Finish and save what you are doing before then."
                                     : "The app will be unavailable. Finish and save what you are doing before then.",
        reason, "What happens");

    /// <summary>
    /// Inside <see cref="CountdownLength"/> of a forced disconnect — the notice
    /// counts down to the sign-out.
    /// </summary>
    private static SystemNotice Countdown(DateTime start, DateTime nowUtc, string? reason) => new(
        SystemNoticeKind.Countdown, NoticeTone.Error,
        "Signing you out", NoticeTime.Countdown(start - nowUtc),
        "Maintenance starts and every session ends.",
        reason, "Sign out now");

    /// How near a forced disconnect must be before its notice becomes a countdown.
    public static readonly TimeSpan CountdownLength = TimeSpan.FromSeconds(30);

    /// How long the update-in-progress notice outruns the end of the restart it
    /// names; past it the notice would be naming an update that is over.
    public static readonly TimeSpan UpdatingSaidFor = TimeSpan.FromMinutes(3);

    // — App: on. This is when a session ends.
    private static SystemNotice Locked(MaintenanceStatusDto s, DateTime nowUtc, string? reason) => new(
        SystemNoticeKind.Locked, NoticeTone.Error, "Unavailable",
        s.ScheduledEndUtc is { } end ? $"Expected back at about {NoticeTime.Clock(end)}, around {NoticeTime.Remaining(end, nowUtc)} from now." : "There is no expected-back time on this window yet.",
        "This page checks by itself every minute — you do not need to reload it.",
        reason, "Check again");
}

/// How a time is spoken to a person.
///
/// Times are converted to NZ local wall clock on the display path, here.
public static class NoticeTime
{
    /// <summary>The NZ wall time a UTC instant falls at — the server's own zone.</summary>
    public static DateTime Local(DateTime utc) => NzClock.ToNz(utc);

    /// <summary>'3:00pm'.</summary>
    public static string Clock(DateTime utc) => Local(utc).ToString("h:mmtt", Nz).ToLowerInvariant();

    /// <summary>'Today at 3:00pm', 'Tomorrow at 3:00pm', 'Yesterday at 3:00pm', or 'Saturday 31 October, 3:00pm'.</summary>
    public static string DayAndClock(DateTime utc)
    {
        // The difference is taken between NZ calendar dates, not instants, so 11pm tonight and 1am
        // tomorrow are one day apart even though only two hours pass.
        var local = Local(utc);
        // NzClock.Now is read here rather than passed in, so the day words follow the real clock
        // even when the caller gives another "now".
        return (local.Date - NzClock.Now.Date) switch
        {
            var d when d.Days == 0 => "Today at " + Clock(utc),
            var d when d.Days == 1 => "Tomorrow at " + Clock(utc),
            var d when d.Days == -1 => "Yesterday at " + Clock(utc),
            _ => local.ToString("dddd d MMMM", Nz) + ", " + Clock(utc)
        };
    }

    /// <summary>'Today at 12:00am to 3:00am' for a window that stays on one day, and the two days spoken otherwise.</summary>
    public static string Window(DateTime startUtc, DateTime endUtc)
    {
        // Windows that cross local midnight name both days, so the end is never read against the
        // start's day.
        if (Local(startUtc).Date != Local(endUtc).Date) return DayAndClock(startUtc) + " to " + DayAndClock(endUtc);
        return DayAndClock(startUtc) + " to " + Clock(endUtc);
    }

    /// <summary>'40 minutes' / '3h 05m' / '2 days'.</summary>
    public static string Remaining(DateTime untilUtc, DateTime nowUtc)
    {
        // Both sides are marked UTC so that a Local or Unspecified kind does not shift the
        // difference.
        var span = System.DateTime.SpecifyKind(untilUtc, DateTimeKind.Utc) - System.DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc);
        // A time already reached or passed still reads as imminent rather than negative.
        if (span <= TimeSpan.Zero) return "any moment now";
        if (span < TimeSpan.FromMinutes(1)) return "under a minute";
        // Whole minutes are truncated, so 59 minutes 59 seconds reads "59 minutes".
        if (span < TimeSpan.FromHours(1)) return $"{(int)span.TotalMinutes} minutes";
        // For example, 3 hours 5 minutes 40 seconds reads "3h 05m"; the minutes are always two
        // digits.
        if (span < TimeSpan.FromDays(1)) return $"{(int)span.TotalHours}h {span.Minutes:00}m";
        // Days are truncated, so 1 day 23 hours reads "1 day".
        var days = (int)span.TotalDays;
        return days == 1 ? "1 day" : $"{days} days";
    }

    /// The time left before a forced disconnect, read down — <c>0:30</c>, <c>0:07</c> — never below <c>0:00</c>.
    public static string Countdown(TimeSpan left)
    {
        // A start already passed shows 0:00 rather than a negative count.
        if (left < TimeSpan.Zero) left = TimeSpan.Zero;
        // Whole minutes come first, so 90 seconds shows "1:30"; within the 30-second countdown it
        // is always "0:ss".
        return $"{(int)left.TotalMinutes}:{left.Seconds:00}";
    }
}
/// <summary>
/// What to say, and how it looks.
///
/// <para>
/// The parts are kept apart; <see cref="AutomationName"/> is the read-aloud
/// line and is the only one that joins them.
/// </para>
/// </summary>
public sealed record SystemNotice(
    SystemNoticeKind Kind,
    NoticeTone Tone,
    string Word,
    string Lead,
    string Verb,
    string? Detail,
    string? ActionText)
{
    /// <summary>
    /// Everything a person should hear as one thought, in order — the
    /// word, the lead, what to do, then the why — skipping empty parts.
    /// </summary>
    public string AutomationName => string.Join(' ', new[] { Word + ".", Lead, Verb, Detail }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// Every notice except the update-in-progress and the locked one.
    public bool IsBand => Kind is not SystemNoticeKind.Updating and not SystemNoticeKind.Locked;
}
