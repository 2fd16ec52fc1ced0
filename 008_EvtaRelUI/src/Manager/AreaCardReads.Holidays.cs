using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Entities.Tenant.Roster;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    /// <summary>Clients who must be covered but are short of care on the public holidays of the
    /// next six weeks.</summary>
    public async Task<AreaFigure> HolidaysAsync(IRaldalioApiClient api)
    {
        var roster = await Shared("holiday-roster", () => api.GetHolidayRosterAsync(null));
        // 42 days is six weeks, with the end day included. Sorting matters because Take(4) and the
        // first short day must be the earliest holidays.
        var days = roster.Days.Where(d => d.Date.Date <= Today.AddDays(42)).OrderBy(d => d.Date).ToList();
        var soon = Today.AddDays(14);
        // Totals every holiday in the window. The summary subtracts the next short day's count
        // from this to give the number on later holidays.
        var shortClients = days.Sum(d => d.ShortClients);
        // Uses the roster's own date when it has one, otherwise the earliest listed day. When both
        // are missing it is null, so the comparisons below are false: nothing is flagged soon and
        // no client rows are listed.
        var firstDate = roster.Date?.Date ?? days.FirstOrDefault()?.Date.Date;
        var firstSoon = firstDate <= soon;
        var shortDays = days.Where(d => d.ShortClients > 0).ToList();
        var next = shortDays.FirstOrDefault();

        // The clients listed are those of the first holiday, once it falls inside the six weeks.
        List<ApptHolidayClientDto> clients = firstDate <= Today.AddDays(42)
            ? roster.Clients.Where(c => c.MustCover && c.ShortHours > 0).OrderByDescending(c => c.ShortHours).ToList()
            : [];

        // The card is flagged only when a short holiday falls within 14 days.
        return new AreaFigure(N(shortClients),
            days.Count == 0 ? "No public holiday in the next six weeks."
            : next is null ? "Every client who must be covered is covered on the next public holidays."
            : $"{Plural(next.ShortClients, "client", "clients")} short on {next.Name}, {Day(next.Date)}."
                + (shortClients > next.ShortClients ? $" {N(shortClients - next.ShortClients)} more on later holidays." : ""),
            shortDays.Any(d => d.Date.Date <= soon))
        {
            Counts = days.Take(4).Select(d => new AreaCount(Day(d.Date), N(d.ShortClients), d.ShortClients > 0 && d.Date.Date <= soon)).ToList(),
            Rows =
            [
                .. clients.Select(c => new AreaRow(c.Name, $"{c.ShortHours:0.#} h short", firstSoon)),
                .. shortDays.Where(d => d.Date.Date != firstDate)
                    .Select(d => new AreaRow(d.Name, $"{Plural(d.ShortClients, "client", "clients")} short, {Day(d.Date)}", d.Date.Date <= soon))
            ],
            Empty = "No public holiday in the next six weeks is short."
        };
    }

    /// <summary>The signed-in person's roster for this week, with who they are.</summary>
    private async Task<(ApptRosterDto Roster, int Me)> MyRosterAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        var monday = RosterBits.Monday(Today);
        // Two weeks from this Monday, as the next shifts card lists them. The cache key includes
        // today's date, so a new day fetches a fresh grid rather than reusing yesterday's.
        var roster = await Shared($"roster-mine-{Today:yyyyMMdd}", () => api.GetRosterAsync(monday, monday.AddDays(13), ApptRosterScope.Mine));
        return (roster, me);
    }

    /// <summary>The signed-in person's own requests to change their availability.</summary>
    public async Task<AreaFigure> MyRequestsAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        // Keyed by person so two people never share a cached availability list.
        var availability = await Shared($"my-availability-{me}", () => api.GetRosterAvailabilityAsync(me));

        // Oldest first, so the longest-waiting requests head the rows, followed by decided ones
        // newest first.
        var waiting = availability.Requests
            .Where(r => r.State == AvailabilityAskState.Pending)
            .OrderBy(r => r.RequestedAt)
            .ToList();
        // Rows go back 90 days and fall back to the request time when there is no decision time.
        // The counts below come from DecidedLately instead, so they can differ from the number
        // of rows.
        var decided = availability.Requests
            .Where(r => r.State != AvailabilityAskState.Pending && (r.DecidedAt ?? r.RequestedAt) >= Today.AddDays(-90))
            .OrderByDescending(r => r.DecidedAt ?? r.RequestedAt)
            .ToList();
        var approved = availability.Requests.Count(r => DecidedLately(r, AvailabilityAskState.Approved));
        var declined = availability.Requests.Count(r => DecidedLately(r, AvailabilityAskState.Declined));

        return new AreaFigure(N(waiting.Count),
            availability.Requests.Count == 0 ? "You have not asked for any change."
            : $"{N(waiting.Count)} waiting, {N(approved + declined)} decided in the last 30 days.",
            false)
        {
            Counts =
            [
                new AreaCount("waiting", N(waiting.Count), false),
                new AreaCount("approved", N(approved), false),
                new AreaCount("declined", N(declined), false)
            ],
            Rows = [.. waiting.Concat(decided).Select(r => new AreaRow(r.Summary, AskLine(r), false))],
            Empty = "You have not asked for any change."
        };
    }
}
