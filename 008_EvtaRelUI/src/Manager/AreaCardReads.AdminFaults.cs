/*
 * Builds the admin and fault cards for AreaCardReads. Each method awaits one API read through
 * Shared under a named key. It then filters and orders the records and packs them into an
 * AreaFigure: a headline number, a sentence, a few AreaCount tallies, a list of AreaRow lines and
 * an Empty text. The admin reads keep only records whose teams pass InTeams. The fault reads set
 * Warn on the figure, the counts and the rows when something needs attention. N and Plural format
 * the numbers, and NzClock.ToNz shifts stored times for display.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.Interfaces;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using EvtaRel.UI.Platform;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    // Who is signed in right now, from the live sessions rather than the
    // ones that lapsed a minute or two ago. Grouped by where someone signed
    // in, because that is what an admin wants beside the bare head count.
    private async Task<AreaFigure> AdminSignedInNowAsync(IRaldalioApiClient api)
    {
        // A session counts only when it is online and its Status equals the enum's default value.
        // Sessions are ordered by the rank AdminChannelOrder gives their channel, then by name.
        var rows = (await AdminSessionsAsync(api))
            .Where(s => s.IsOnline && s.Status == default && InTeams(s.TeamIds))
            .OrderBy(s => AdminChannelOrder(s.Channel)).ThenBy(s => s.UserFullName).ToList();
        // One person can hold several sessions, so people and sessions are counted apart. Three
        // sessions held by two people read "2 people on 3 sessions."
        int users = rows.Select(s => s.UserId).Distinct().Count();
        // Sessions with no channel are grouped under "Unknown", and the group names are
        // lower-cased for the counts.
        return new AreaFigure(N(rows.Count),
            rows.Count == 0 ? "Nobody is signed in now." : $"{Plural(users, "person", "people")} on {Plural(rows.Count, "session", "sessions")}.")
        {
            Counts = rows.GroupBy(s => s.Channel ?? "Unknown").OrderBy(x => AdminChannelOrder(x.Key))
                .Select(x => new AreaCount(x.Key.ToLowerInvariant(), N(x.Count()))).ToList(),
            Rows = rows.Select(s => new AreaRow(
                $"{(string.IsNullOrWhiteSpace(s.UserFullName) ? "Unknown person" : s.UserFullName)} · {s.Channel ?? "Unknown"}",
                $"{(string.IsNullOrWhiteSpace(s.DeviceName) ? s.DeviceIdentifier : s.DeviceName)} · {Since(s.ActivatedAt)}")).ToList(),
            Empty = "Nobody is signed in now."
        };
    }

    /// <summary>
    /// The headline and counts cover only the last 7 days. The rows show the newest 12 records of
    /// any age, so the list can fill while the headline is zero.
    /// </summary>
    private async Task<AreaFigure> AdminHistoryAsync(IRaldalioApiClient api)
    {
        // At most 500 activity records are requested. Filtering by team happens after the fetch,
        // so fewer may remain.
        var rows = (await Shared("admin-activity", () => api.GetAdminActivityAsync(500)))
            .Where(r => InTeams(r.TeamIds)).OrderByDescending(r => r.OccurredAt).ToList();
        // A week.
        var since = DateTime.UtcNow.AddDays(-7);
        // The week is measured from UtcNow against OccurredAt as stored, with no NZ conversion.
        var week = rows.Where(r => r.OccurredAt >= since).ToList();
        return new AreaFigure(N(week.Count), week.Count == 0 ? "Nothing changed in the last 7 days." : "Changes in the last 7 days.")
        {
            Counts =
            [
                new AreaCount("access", N(week.Count(r => r.Area == "Access"))),
                new AreaCount("settings", N(week.Count(r => r.Area == "Configuration")))
            ],
            Rows = rows.Take(12).Select(r => new AreaRow($"{r.Event} · {r.Subject}",
                $"{r.By} · {NzClock.ToNz(r.OccurredAt):ddd d MMM h:mmtt}", false)).ToList(),
            Empty = "Nothing has been recorded yet."
        };
    }

    // Counted off the user audit: an export is the audit "snapshot" with the
    // caller as both people.
    private async Task<AreaFigure> AdminExportsAsync(IRaldalioApiClient api)
    {
        // The key names the 2000-record request, so another read passing this same key to Shared
        // gets the same request.
        var audit = await Shared("user-audit-2000", () => api.GetUserAuditHistoryAsync(2000));
        var mine = audit.Where(a => a.AuditType == UserAuditType.DataExported
                                    && a.UserId == a.PerformedByUserId && InTeams(a.TeamIds))
                        .OrderByDescending(a => a.OccurredAt).ToList();
        // The month starts at midnight on the 1st of Today's month. Each record is shifted with
        // NzClock.ToNz before comparing, while the 7-day count below compares raw times with
        // UtcNow.
        var monthStart = new DateTime(Today.Year, Today.Month, 1);
        var thisMonth = mine.Where(a => NzClock.ToNz(a.OccurredAt) >= monthStart).ToList();
        int week = mine.Count(a => a.OccurredAt >= DateTime.UtcNow.AddDays(-7));
        // When the audit comes back with 2000 or more records, older exports may have fallen off
        // the list. The sentence then says the month is counted only over the records kept.
        return new AreaFigure(N(thisMonth.Count),
            audit.Count >= 2000
                ? $"Exported this month, of the latest {N(2000)} records kept."
                : "Lists exported to a file this month.")
        {
            Counts =
            [
                new AreaCount("this month", N(thisMonth.Count)),
                new AreaCount("last 7 days", N(week)),
                new AreaCount("people", N(thisMonth.Select(a => a.PerformedByUserId).Distinct().Count()))
            ],
            Rows = mine.Take(12).Select(a => new AreaRow(a.PerformedByName ?? "Someone",
                $"{a.Description ?? "Exported a list"} · {NzClock.ToNz(a.OccurredAt):ddd d MMM h:mmtt}", false)).ToList(),
            Empty = "No export has been recorded."
        };
    }

    private async Task<AreaFigure> FaultsUnreadAsync(IRaldalioApiClient api)
    {
        // The arguments 30 and 100 are passed through as given. The results are filtered again
        // below by FaultRules.IsAppSource.
        var queue = await Shared("fault-issues", () => api.GetFaultIssuesAsync(30, FaultRules.AppSources, 100));
        // Owned by this app and function only - never a system roll-up.
        var issues = queue.Issues.Where(i => i.Unreviewed > 0 && i.Sources.Any(FaultRules.IsAppSource))
                                 .OrderByDescending(i => i.IsNew || i.BackOn != null)
                                 .ThenByDescending(i => i.LastSeen).ToList();
        // The headline is the sum of unreviewed occurrences across issues, not the number of
        // issues. Two issues with 3 and 4 unread give 7.
        int unread = issues.Sum(i => i.Unreviewed);
        int fresh = issues.Count(i => i.IsNew);
        return new AreaFigure(N(unread),
            issues.Count == 0 ? "Every failure from this app is reviewed." : $"Not yet reviewed, in {Plural(issues.Count, "issue", "issues")}, from this app.",
            Warn: issues.Any(i => i.IsNew || i.BackOn != null))
        {
            Counts =
            [
                new AreaCount("unread", N(unread), Warn: unread > 0),
                new AreaCount("issues", N(issues.Count)),
                new AreaCount("people", N(issues.Sum(i => i.People))),
                new AreaCount("new", N(fresh), Warn: fresh > 0)
            ],
            Rows = issues.Select(i => new AreaRow(i.ExceptionType ?? i.Signature,
                $"{N(i.Unreviewed)} unread · {Plural(i.People, "person", "people")} · last {NzClock.ToNz(i.LastSeen):ddd h:mmtt}"
                + (i.BackOn != null ? " · back after a fix in " + i.BackOn : ""),
                Warn: i.IsNew || i.BackOn != null)).ToList(),
            Empty = "Every failure from this app is reviewed."
        };
    }

    private async Task<AreaFigure> FaultsSlowRoutesAsync(IRaldalioApiClient api)
    {
        var reading = await Shared("faults-requests-7", () => api.GetRequestSpeedAsync(7));
        if (reading == null)
            return new AreaFigure("–", "The server gave no reading.") { Empty = "The server gave no reading." };
        // Only routes with enough calls to mean anything, slowest first by
        // the number a person actually waits: the 95th percentile, not the
        // average, which a handful of quick calls can drag down.
        var routes = reading.Routes.Where(r => r.Calls >= 20)
                                   .OrderByDescending(r => r.P95Ms).ToList();
        // The threshold is 30000 ms at the 95th percentile. It drives the "past Very slow" count,
        // the figure's Warn and each row's Warn.
        int overTen = routes.Count(r => r.P95Ms >= 30000);
        var worst = routes.FirstOrDefault();
        // P95Ms is shown in seconds to one decimal place, so 12500 ms shows as "12.5 s".
        return new AreaFigure(worst == null ? "–" : $"{worst.P95Ms / 1000.0:0.0} s",
            worst == null ? "No route has had enough calls to measure yet." : "The slowest at the 95th percentile over 7 days: " + worst.Route + ".",
            Warn: overTen > 0)
        {
            Counts =
            [
                new AreaCount("past Very slow", N(overTen), Warn: overTen > 0),
                new AreaCount("calls", N(reading.Routes.Sum(r => r.Calls)))
            ],
            Rows = routes.Take(12).Select(r => new AreaRow(r.Route,
                $"p95 {N(r.P95Ms)} ms · {Plural(r.Calls, "call", "calls")} · {Plural(r.Errors, "error", "errors")}",
                Warn: r.P95Ms >= 30000)).ToList(),
            Empty = "No route has had enough calls to measure yet."
        };
    }

    private async Task<AreaFigure> FaultsFreezesAsync(IRaldalioApiClient api)
    {
        var reading = await Shared("faults-lag-7", () => api.GetScreenLagsAsync(7));
        // A reading that is not Ready is treated like a missing one: a dash and "Not enough
        // readings yet."
        if (reading == null || !reading.Ready)
            return new AreaFigure("–", "Not enough readings yet.") { Empty = "Not enough readings yet." };
        // Only screens with at least one freeze are listed, most freezes first. The slow-press
        // count below still sums over every screen.
        var screens = reading.Screens.Where(s => s.Freezes > 0).OrderByDescending(s => s.Freezes).ToList();
        int freezes = screens.Sum(s => s.Freezes);
        return new AreaFigure(N(freezes), screens.Count == 0 ? "No screen froze in the last 7 days." : $"Freezes on {Plural(screens.Count, "screen", "screens")} in the last 7 days.")
        {
            Counts =
            [
                new AreaCount("freezes", N(freezes)),
                new AreaCount("screens", N(screens.Count)),
                new AreaCount("slow presses", N(reading.Screens.Sum(s => s.SlowPresses)))
            ],
            Rows = screens.Select(s => new AreaRow(s.Screen,
                $"{Plural(s.Freezes, "freeze", "freezes")} · longest {s.FreezeLongestMs / 1000.0:0.0} s · opened {Plural(s.Visits, "time", "times")}",
                Warn: s.FreezeLongestMs >= 2000)).ToList(),
            Empty = "No screen froze in the last 7 days."
        };
    }

    /// <summary>
    /// Returns the Shared task directly, with no team filter or ordering applied.
    /// </summary>
    private Task<System.Collections.Generic.List<Raldalio.Application.DTOs.Management.FeedbackReportDto>> FeedbackReportsAsync(IRaldalioApiClient api)
        => Shared("feedback-reports", () => api.GetFeedbackReportsAsync());

    /// <summary>
    /// Text over 80 characters is cut to 79, trailing whitespace is trimmed and an ellipsis is
    /// added, so the result is at most 80 characters. Text of exactly 80 characters is left as it
    /// is.
    /// </summary>
    private static string FeedbackClip(string text) => text.Length > 80 ? text[..79].TrimEnd() + "…" : text;
}
