using EvtaRel.UI.Manager;

namespace EvtaRel.UI.Services;

/// When the desktop alerts a row's visit, and how often a "Check out" alert repeats.
public static class DesktopAttendanceRules
{
    public static readonly TimeSpan RepeatEvery = TimeSpan.FromMinutes(5);

    public const int MaxRepeats = 12;

    /// <summary>The remembered state of one row: when its alert last posted, and how many
    /// times it has.</summary>
    public sealed record Told(DateTime LastNz, int Times);

    /// <summary>
    /// The alert key for a visit — *"attendance:"* plus its visit key.
    /// </summary>
    public static string KeyOf(string visitKey) => "attendance:" + visitKey;

    /// <summary>
    /// The alerts to post now, and the alert keys whose rows are no longer live.
    /// </summary>
    public static (List<DesktopAlert> Alerts, List<string> Retired) Due(
        IEnumerable<ToDoListRow> rows, Dictionary<string, Told> told, DateTime nowNz)
    {
        var alerts = new List<DesktopAlert>();
        var live = rows.Where(r => r.VisitKey is { Length: > 0 } && ToDoListRows.Live(r, nowNz)).ToList();
        foreach (var row in live)
        {
            var alert = KeyOf(row.VisitKey!);
            told.TryGetValue(row.Key, out var prior);
            if (row.What == "Check out")
            {
                // Check-out alerts wait for the scheduled end, so rows without a VisitEnd never
                // alert. Repeats come at least 5 minutes apart and stop after 12, so the last one
                // is about 55 minutes after the first.
                if (row.VisitEnd is not { } scheduledEnd || nowNz < scheduledEnd
                    || (prior is not null && (prior.Times >= MaxRepeats
                                              || nowNz - prior.LastNz < RepeatEvery)))
                    continue;
                // The told dictionary is updated in place. The caller must keep it between calls,
                // or repeats and one-time alerts start over.
                told[row.Key] = new Told(nowNz, (prior?.Times ?? 0) + 1);
                alerts.Add(new(alert, "Time to check out",
                    "Your shift has ended. Open Raldalio to check out", row.Route));
            }
            else if (prior is null)
            {
                told[row.Key] = new Told(nowNz, 1);
                var (title, text) = DeviceAlertWords.ToDoList(row);
                alerts.Add(new(alert, title, text, row.Route));
            }
        }
        var liveKeys = live.Select(r => r.Key).ToHashSet(StringComparer.Ordinal);
        var liveVisitAlerts = live.Select(r => KeyOf(r.VisitKey!)).ToHashSet(StringComparer.Ordinal);
        var retired = new List<string>();
        foreach (var gone in told.Keys.Where(k => !liveKeys.Contains(k)).ToList())
        {
            told.Remove(gone);
            // The alert key is rebuilt from the text after the first ':' of the remembered row
            // key.
            var alert = KeyOf(gone[(gone.IndexOf(':') + 1)..]);
            // An alert is retired only when no live row still posts under it. Each alert is listed
            // once.
            if (!liveVisitAlerts.Contains(alert) && !retired.Contains(alert))
                retired.Add(alert);
        }
        return (alerts, retired);
    }
}
