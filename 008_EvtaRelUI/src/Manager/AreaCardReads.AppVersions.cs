/*
 * Builds two manager card figures from Raldalio API data. AppVersionsAsync compares each session's
 * parsed app version with the newest on its channel and reports those behind, with counts and
 * rows. WhatsBeenWrittenAsync reads the caseload feed, switching to the All scope when the caller
 * has no caseload, and lists items newest first.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    /// <summary>Signed-in sessions whose app version is older than the newest in use on the same channel.</summary>
    public async Task<AreaFigure> AppVersionsAsync(IRaldalioApiClient api)
    {
        List<AccessMobileSessionDto> all = await AdminSessionsAsync(api);
        // Only Desktop and Phone sessions whose Status is its default value are kept. Versions
        // that Version.TryParse rejects, such as a bare "5", are dropped and never count as
        // behind.
        var sessions = all
.Where(s => s.Status == default && (s.Channel == "Desktop" || s.Channel == "Phone"))
.Select(s => (Session: s, Version: Version.TryParse(s.AppVersion, out var v) ? v : null))
.Where(x => x.Version is not null)
.ToList();
        // Version compares numerically, so on one channel "1.10" beats "1.9".
        var newest = sessions
.GroupBy(x => x.Session.Channel)
.ToDictionary(x => x.Key, x => x.Max(y => y.Version));
        // The dictionary lookup cannot miss because every key came from this same list. Sessions
        // equal to the newest are excluded, and the oldest are listed first.
        var behind = sessions
.Where(x => x.Version < newest[x.Session.Channel])
.OrderBy(x => x.Version)
.ToList();
        // Phone is computed as the remainder because only two channels survive the filter.
        int desktop = behind.Count(x => x.Session.Channel == "Desktop");
        return new AreaFigure(N(behind.Count), behind.Count == 0 ? "Everyone signed in is on the newest version." : $"{Plural(behind.Count, "session is", "sessions are")} on an older version than the newest in use.", false)
        {
            Counts = new EquatableArray<AreaCount>(
[
                new AreaCount("desktop behind", N(desktop), false),
                new AreaCount("phone behind", N(behind.Count - desktop), false),
                .. newest.TryGetValue("Desktop", out var newestDesktop) ? new[] { new AreaCount("newest desktop", newestDesktop!.ToString(), false) } : System.Array.Empty<AreaCount>(),
            ]),
            Rows = behind.Select(x => new AreaRow($"{x.Session.UserFullName} · {x.Session.Channel} {x.Session.AppVersion}", $"{(string.IsNullOrWhiteSpace(x.Session.DeviceName) ? x.Session.DeviceIdentifier : x.Session.DeviceName)} · last seen {x.Session.LastSeenAt:ddd h:mmtt}", false)).ToList(),
            Empty = "Everyone signed in is on the newest version.",
        };
    }

    public async Task<AreaFigure> WhatsBeenWrittenAsync(IRaldalioApiClient api)
    {
        var feed = await Shared("caseload-feed", () => api.GetCaseloadFeedAsync());
        // The feed is widened to every person only when it has no caseload and its scope is not
        // Mine.
        bool everyone = !feed.HasCaseload && feed.Scope != Raldalio.Application.DTOs.Plan.CaseloadFeedScope.Mine;
        var reads = everyone ? await Shared("caseload-feed-all", () => api.GetCaseloadFeedAsync(Raldalio.Application.DTOs.Plan.CaseloadFeedScope.All)) : feed;
        string about = everyone ? "the people you can open" : "your caseload";
        string empty = $"Nothing written about {about} in the last 7 days.";
        // The journals and notes counts appear only when the feed's ReadsJournals or ReadsNotes
        // flag is set. A row's label falls back from Type to Title to Kind.
        return new AreaFigure(N(reads.Items.Count), $"Written about {about} in the last 7 days.", false)
        {
            Counts = new EquatableArray<AreaCount>(
[
                .. reads.ReadsJournals ? new[] {new AreaCount("journals", N(reads.Items.Count(i => i.Kind == "Journal")), false)} : System.Array.Empty<AreaCount>(),
                .. reads.ReadsNotes ? new[] {new AreaCount("notes", N(reads.Items.Count(i => i.Kind == "Note")), false)} : System.Array.Empty<AreaCount>(),
            ]),
            Rows = [.. System.Linq.Enumerable.Select(System.Linq.Enumerable.OrderByDescending(reads.Items, i => i.When), i => new AreaRow($"{i.About} · {(string.IsNullOrEmpty(i.Type) ? (string.IsNullOrEmpty(i.Title) ? i.Kind : i.Title) : i.Type)}", $"{i.Author} · {Day(i.When)}{(string.IsNullOrEmpty(i.Goal) ? "" : $" · {i.Goal}")}", false))],
            Empty = empty,
        };
    }
}
