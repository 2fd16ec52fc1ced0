/*
 * Builds two manager dashboard cards, today's roster for the home team and the people currently on
 * site, each as an AreaFigure with a headline number, a summary sentence, labelled counts and
 * rows. The roster card filters today's shifts, separates cancelled ones and counts the rest
 * against NzClock.Now. The visitor card gets its list through Shared, so callers within Keep reuse
 * one read per key.
 */
using Raldalio.Client;
using Raldalio.Client.Visitors;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    /// <summary>The home team's shifts for today — how many are done, under way, missed, open for
    /// cover and cancelled, with today's shifts as the rows.</summary>
    public async Task<AreaFigure?> RosterAreaAsync(IRaldalioApiClient api)
    {
        var central = await RosterHomeTeamAsync(api);
        // Without a home team it returns a figure showing a dash, not null.
        if(central is null)
            return new AreaFigure("–", RosterNoTeam) { Empty = RosterNoTeam };
        var (teamIds, teamName) = central.Value;

        var roster = await RosterTeamAsync(api, teamIds);
        var now    = NzClock.Now;

        // Only shifts starting today with no Leave, not in the Added state and not Cleared are
        // kept, and every count below comes from this list.
        var shifts = roster.Shifts.Where(s => s.Start.Date == Today && s.Leave is null
                                           && s.State != ShiftState.Added && !s.Cleared).ToList();
        var cancelled = shifts.Where(s => RosterBits.Cancelled(s.Outcome)).ToList();
        var active    = shifts.Except(cancelled).ToList();
        // Missed and open shifts are kept out of done and under way, and shifts starting later
        // today fall in neither.
        var counted   = active.Where(s => !s.Missed && !IsOpen(s)).ToList();

        int done    = counted.Count(s => s.End < now);
        // For a 9:00–17:00 shift, it is under way at 12:00 and done from just after 17:00. At
        // exactly 17:00 it is in neither count.
        int under   = counted.Count(s => s.Start <= now && s.End > now);
        int missed  = active.Count(s => s.Missed);
        int open    = active.Count(IsOpen);
        bool urgent = active.Any(s => IsOpen(s) && s.CoverPriority is CoverPriority.Urgent);

        // The headline counts active shifts, so cancelled ones are excluded. The empty sentence
        // checks the full list, and the alert is raised by an urgent open shift or any missed one.
        return new AreaFigure(N(active.Count), shifts.Count == 0
                 ? "No shifts on the roster today."
                 : $"{N(done)} done, {N(under)} under way, {N(missed)} missed, {N(open)} open in {teamName}.",
             urgent || missed > 0)
        {
            Counts = new[] { new AreaCount("done", N(done)),
                             new AreaCount("under way", N(under)),
                             new AreaCount("missed", N(missed), missed > 0),
                             new AreaCount("open", N(open), urgent) }
                .Concat(cancelled.Count > 0
                    ? new[] { new AreaCount("cancelled", N(cancelled.Count)) }
                    : Array.Empty<AreaCount>()).ToList(),
            Rows = shifts.OrderBy(RowOrder).ThenBy(s => s.Start).Select(s => RosterBits.Row(s, now)).ToList(),
            Empty = "No shifts on the roster today."
        };
    }

    /// <summary>One read per key, shared by every card that asks for it within <see cref="Keep"/>;
    /// a read that faulted or was cancelled is started again.</summary>
    private async Task<T> Shared<T>(string key, Func<Task<T>> read)
    {
        // Wrapping the read lets tasks of every T share one dictionary as Task<object>, and the
        // result is cast back on return.
        async Task<object> Start() => await read();

        Task<object> task;
        lock(_reads)
        {
            // An entry is replaced when it is absent, older than Keep, faulted or cancelled. A
            // task that is still running is handed to later callers too.
            if(!_reads.TryGetValue(key, out var entry) || DateTime.UtcNow - entry.Item1 > Keep
               || entry.Item2.IsFaulted || entry.Item2.IsCanceled)
            {
                // Start runs inside the lock, so the read's synchronous part runs before the lock
                // is released.
                entry = (DateTime.UtcNow, Start());
                _reads[key] = entry;
            }
            task = entry.Item2;
        }
        return (T)await task;
    }

    // ── Visitors ─────────────────────────────────────────────────────────────

    /// <summary>Everyone currently signed in and not yet signed out, earliest first.</summary>
    public async Task<AreaFigure?> VisitorsOnSiteAreaAsync(IRaldalioApiClient api)
    {
        var onSite = await Shared("visitors-on-site", () => VisitorLogApi.GetVisitorsOnSiteAsync(api));
        // Entries that already carry a sign-out time are dropped.
        var here = onSite
            .Where(v => v.SignedOutAt is null)
            .OrderBy(v => v.SignedInAt)
            .ToList();
        var help = here.Count(v => v.NeedsAssistance);
        return new AreaFigure(N(here.Count),
            here.Count == 0 ? "Nobody is signed in." : $"{Plural(here.Count, "person", "people")} signed in now.",
            help > 0)
        {
            Counts = new[]
                {
                    new AreaCount("visitors",  N(here.Count(v => !v.IsStaff && !v.IsClient))),
                    new AreaCount("staff",     N(here.Count(v => v.IsStaff))),
                    new AreaCount("clients",   N(here.Count(v => v.IsClient)))
                }
                .Concat(help > 0
                    ? new[] { new AreaCount("need help", N(help), true) }
                    : Array.Empty<AreaCount>()).ToList(),
            Rows = here.Select(v => new AreaRow(
                v.FullName + (v.Company is { Length: > 0 } company ? $" · {company}" : ""),
                $"{(v.NeedsAssistance ? "Needs help · " : "")}Seeing {v.HostName} · since {v.SignedInAt:h:mmtt}",
                v.NeedsAssistance)).ToList(),
            Empty = "Nobody is signed in."
        };
    }
}
