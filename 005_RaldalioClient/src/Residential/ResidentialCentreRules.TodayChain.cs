using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Houses;
using Raldalio.Core.Medications;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Residential;

/// <summary>The decisions of the Houses front door — Houses, Residents, Staff,
/// Roster and Sites — held where a test can reach them.</summary>
/// <remarks>No UI type and no HTTP call is in this file, so everything here can be
/// checked without rendering a page or standing up a server. The page is where the
/// layout lives; the arithmetic it lays out lives here.</remarks>
public static partial class ResidentialCentreRules
{
    public static readonly CultureInfo Nz = NzCulture.Nz;

    /// <summary>One tab of the tab bar, as its label reads there: the subject and,
    /// when it is worth a number, how many belong to it.</summary>
    /// <param name="Glyph">A status dot's colour token. `null` is no dot.</param>
    public sealed record Tab(string Key, string Label, string? Count = null, bool Warn = false,
        string? Glyph = null);

    /// <summary>How many briefing entries and how many of them still owe an
    /// acknowledgement, for one row of the Sites table — so the column reads, and
    /// the dot beside it, off the same items as the chip on the house's page.</summary>
    public static (int Count, int Pending) SiteBriefingCount(HousesCentreDto c, SiteListRow row,
        IEnumerable<BriefingItemDto> items)
    {
        var site = row.SiteId;
        var ids = site is null
            ? new List<int>()
            : c.Sites.FirstOrDefault(s => s.Id == site)?.Houses.Select(h => h.Id).ToList() ?? new List<int>();
        // The row's own house is counted even when the row has no site. A site id not found among
        // the sites contributes no houses.
        if (row.HouseId is { } house) ids.Add(house);
        var list = BriefingFor(row.SiteId, ids, items);
        return (list.Count, list.Count(i => i.Pending));
    }

    /// <summary>What a house reads as where the page is about more than one house —
    /// its site's name when the site holds more than one house, `OwnSiteWord`
    /// when it does not.</summary>
    public static string SiteWord(HouseRowDto h) =>
        h.SiteHouseCount > 1 ? h.SiteName ?? OwnSiteWord : OwnSiteWord;

    /// <summary>The active houses that share no site with another, as choices —
    /// their short code ahead of the name where it differs from it.</summary>
    public static IReadOnlyList<HouseChoiceDto> LooseHouses(HousesCentreDto c) =>
        c.Houses
            .Where(h => h.SiteHouseCount <= 1 && h.Status == HouseStatus.Active)
            .Select(h => new HouseChoiceDto
            {
                Id = h.Id,
                Name = h.ShortCode is { } code && code != h.Name ? $"{code} · {h.Name}" : h.Name
            })
            .ToList();

    /// <summary>The site's standing description on its Sites row — its address, its houses,
    /// the residents across it, the team, who is away, the cover it needs, its weekly
    /// pool and its manager. Empty pieces drop out.</summary>
    public static string SiteMeta(SiteDto s)
    {
        var residents = s.Houses.Sum(h => h.Current);
        var away = s.Houses.Sum(h => h.AwayNow);
        const string Sep = " · ";
        var parts = new[]
        {
            s.Address.Line1,
            Plural(s.Houses.Count, "house", Houses),
            Plural(residents, "resident", Residents),
            Plural(s.Staff.Count, "staff member", Staff),
            away > 0 ? $"{away} away now" : null,
            s.MinOnSite > 1 ? $"{s.MinOnSite} on the site at all times" : null,
            s.WeeklyBudgetHours is { } b ? $"{b}h of the site's own a week" : null,
            s.ManagerName is { } m ? $"Residential manager {m}" : null
        };
        // Blank pieces drop too, so an empty address line leaves no stray separator.
        return string.Join(Sep, parts.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// <summary>The house's day — weekday and date, NZ.</summary>
    public static string TodayDate(HouseDto h) => h.Today.ToString("ddd d MMM", Nz);

    /// <summary>What a house has for the day, as one clock-ordered chain of
    /// entries — the things due carry their name and a clock time, and between
    /// any two of them how long nothing is due.</summary>
    /// <remarks>Entries with no time sit ahead of every entry with one, in the order
    /// they were gathered. The now marker sits between what has happened today and
    /// what still waits; with nothing still to come it goes last.</remarks>
    public static IReadOnlyList<TodayEntry> TodayChain(HouseDto h, PlaceBoardDto? board,
        ApptHouseRosterDto? roster = null, IEnumerable<TaxiBookingDto>? taxis = null)
    {
        // Minute of the day, with seconds dropped. 09:15:40 gives 555.
        var now = (int)h.Now.TimeOfDay.TotalMinutes;
        var events = new List<Event>();

        // The medicine rounds come off the board.
        if (board is not null) events.AddRange(DueRoundsNow(board));

        if (roster is not null) events.AddRange(HandoverEvents(h, roster, now));

        // The house's own bookings for today.
        foreach (var b in h.Property.BookingsToday)
        {
            // A booking with no start gets a null minute, so it joins the untimed entries. `null <
            // now` is false, so such an entry never reads as past.
            var at = Minutes(b.Start);
            events.Add(new(at, false, new TodayItem(
                b.Start is { } s ? Time(s) : "Today", b.What, b.Who, at < now, false)));
        }

        // The roster's resident times for today; away times and anyone not
        // living here are left off.
        var living = h.Residents.Select(r => r.Id).ToHashSet();
        foreach (var r in roster?.ResidentTimes ?? [])
        {
            // Away times, times on another date and clients not living in the house are all
            // skipped.
            if (r.Away || r.Start.Date != h.Today.Date || !living.Contains(r.ClientId)) continue;
            var at = (int)r.Start.TimeOfDay.TotalMinutes;
            events.Add(new(at, false, new TodayItem(
                Time(r.Start.TimeOfDay),
                string.IsNullOrWhiteSpace(r.Label) ? $"{r.Name}'s appointment" : $"{r.Name}: {r.Label}",
                SeriesRules.Span(r.Start, r.End), at < now, false)));
        }

        // Today's taxis, one entry per booking that carries one of the house's
        // residents; cancelled ones are left off.
        foreach (var t in taxis ?? [])
        {
            // Pickups on another date are skipped as well as cancelled bookings.
            if (t.State == TaxiBookingState.Cancelled || t.PickupAt.Date != h.Today.Date) continue;
            if (h.Residents.FirstOrDefault(r => t.Names.Any(
                    n => t.ClientId == r.Id || n.Equals(r.Name, StringComparison.OrdinalIgnoreCase)))
                is not { } r) continue;
            var at = (int)t.PickupAt.TimeOfDay.TotalMinutes;
            events.Add(new(at, false, new TodayItem(
                Time(t.PickupAt.TimeOfDay),
                $"Taxi for {r.Name}",
                $"{t.CompanyName}{(string.IsNullOrWhiteSpace(t.GoingTo) ? "" : $" · to {t.GoingTo}")}{(t.IsReturn ? " · return booked" : "")}",
                at < now, false)));
        }

        // Absences of people no longer living here are left off. A leave and a return on the same
        // day give two entries.
        foreach (var a in h.Absences.Where(a => living.Contains(a.ClientId)))
        {
            if (a.StartDate.Date == h.Today.Date && a.State != Raldalio.Core.Houses.AbsenceState.Cancelled)
            {
                var time = Minutes(a.StartTime);
                events.Add(new(time, false, new TodayItem(
                    a.StartTime is { } leaves ? Time(leaves) : "Today",
                    $"{a.Resident} leaves",
                    a.Reason,
                    time < now, false)));
            }

            // A return due today is drawn too.
            if (a.ReturnDate?.Date == h.Today.Date && a.State != Raldalio.Core.Houses.AbsenceState.Cancelled)
            {
                // A return with no time falls in with the untimed entries and reads `Today`.
                var back = Minutes(a.ReturnTime);
                events.Add(new(back, false, new TodayItem(
                    a.ReturnTime is { } comes ? Time(comes) : "Today",
                    $"{a.Resident} is back",
                    a.Reason,
                    back < now, false)));
            }
        }

        var due = new List<TodayEntry>();
        // Untimed entries lead the chain in gathering order, with no gap or marker among them.
        due.AddRange(events.Where(e => e.Minute is null).Select(e => e.Entry));

        int? from = null;
        var marked = false;
        // Entries with the same minute go by `Order`. LINQ's ordering is stable, so full ties keep
        // the order they were gathered in.
        foreach (var e in events.Where(e => e.Minute is not null).OrderBy(e => e.Minute).ThenBy(e => e.Order))
        {
            var at = e.Minute!.Value;
            // The marker goes ahead of the first timed entry at or after now. An entry due exactly
            // now counts as still to come.
            if (!marked && at >= now)
            {
                // The now marker goes between what has happened today and what is
                // still to come.
                Gap(due, from, (int)now);
                due.Add(new TodayNow(Time(TimeSpan.FromMinutes(now))));
                from = (int)now;
                marked = true;
            }

            Gap(due, from, at);
            due.Add(e.Entry);
            // Keeps `from` at the latest minute placed so far. After the marker it stays at least
            // `now`, so the next gap is never measured backwards.
            from = Math.Max(from ?? at, at);
        }

        // A day with nothing past the marker is all past it: the marker goes last.
        if (!marked) due.Add(new TodayNow(Time(TimeSpan.FromMinutes(now))));
        return due;
    }

    /// <summary>The roster's shift starts and ends that fall today, bunched into
    /// handovers where each turn comes within an hour of the one before.</summary>
    static IEnumerable<Event> HandoverEvents(
        HouseDto h, ApptHouseRosterDto roster, int now)
    {
        var turns = new List<(int Minute, string Said)>();
        foreach (var s in roster.Shifts.Where(HouseRosterRules.Covers))
        {
            var person = ShortName(s.WorkerName);
            if (s.Start.Date == h.Today.Date)
                turns.Add(((int)s.Start.TimeOfDay.TotalMinutes, $"{person} on {SeriesRules.Clock(s.Start)}"));
            // A zero-length or backwards shift gives no "off" turn. An end on another day gives
            // none either.
            if (s.End.Date == h.Today.Date && s.End > s.Start)
                turns.Add(((int)s.End.TimeOfDay.TotalMinutes, $"{person} off {SeriesRules.Clock(s.End)}"));
        }

        var bunches = new List<List<(int Minute, string Said)>>();
        foreach (var t in turns.OrderBy(x => x.Minute))
        {
            // Each turn is compared with the last turn already in the bunch, not the first, so a
            // bunch can run past an hour. For example, 14:00, 14:50 and 15:40 make one handover. A
            // gap of exactly 60 minutes still joins.
            if (bunches.Count > 0 && t.Minute - bunches[^1][^1].Minute <= 60) bunches[^1].Add(t);
            else bunches.Add([t]);
        }

        // A handover is shown at its first turn's time but reads as past only once its last turn
        // is before now.
        foreach (var b in bunches)
            yield return new(b[0].Minute, false, new TodayItem(
                Time(TimeSpan.FromMinutes(b[0].Minute)), "Handover",
                string.Join(" · ", b.Select(x => x.Said)), b[^1].Minute < now, true));
    }

    /// <summary>The first word of a name and the last word's initial. One word is
    /// that word; none is `Someone`.</summary>
    static string ShortName(string name)
    {
        var parts = (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // "Ana Maria Lopez" reads "Ana L". Extra spaces are ignored by the split.
        return parts.Length switch { 0 => "Someone", 1 => parts[0], _ => $"{parts[0]} {parts[^1][0]}" };
    }

    private static int? Minutes(TimeSpan? t) => t is { } x ? (int)x.TotalMinutes : null;

    /// <summary>Put a gap on the day wherever time passes between two entries — and
    /// say which size it is, with its length spelled out from an hour up.</summary>
    private static void Gap(List<TodayEntry> chain, int? from, int to)
    {
        // No gap is drawn before the first timed entry, while `from` is still null. None is drawn
        // between entries at the same minute.
        if (from is not { } f || to - f <= 0) return;
        var span = to - f;
        chain.Add(new TodayGap(
            span < 45 ? 1 : span < 90 ? 2 : span < 180 ? 3 : 4,
            span < 60 ? null : Duration(span)));
    }

    /// <summary>How long a stretch with nothing on it is — `2 h 30 min`, with either
    /// half left off when it would read `2 h 0 min` or `0 h 30 min`.</summary>
    public static string Duration(int minutes)
    {
        var h = minutes / 60;
        var m = minutes % 60;
        // 45 reads `45 min`, 120 reads `2 h`, and 0 reads `0 min`.
        return h == 0 ? $"{m} min" : m == 0 ? $"{h} h" : $"{h} h {m} min";
    }

    /// <summary>What the day's rounds came to, counted off their doses.</summary>
    /// <param name="now">Whether a refusal can still be offered again.</param>
    public static string RoundTally(IEnumerable<BoardDoseDto> lastDoses, int due, bool now)
    {
        List<BoardDoseDto> list = lastDoses.ToList();
        int Of(DoseStatus s) => list.Count(d => d.Status == s);
        var refused = Of(DoseStatus.Refused);
        // `due` is taken as given. The given count comes only from the doses passed in.
        var parts = new List<string> { $"{Of(DoseStatus.Given)} of {due} given" };
        // Once `now` is false a refusal reads plainly as `refused`.
        if (refused > 0) parts.Add($"{refused}{(now ? " refused, can be offered again" : " refused")}");
        if (Of(DoseStatus.Withheld) > 0) parts.Add($"{Of(DoseStatus.Withheld)} withheld");
        if (Of(DoseStatus.NotAvailable) > 0) parts.Add($"{Of(DoseStatus.NotAvailable)} not available");
        return string.Join(" · ", parts);
    }

    /// <summary>One pane of the widgets grid: the pane the cell sits in, the figure
    /// that heads it, the fact under it, and the colour word of the cell's tone.</summary>
    public sealed partial record PaneCell(string Pane, string Value, string? Fact, string? Tone = null);
}
