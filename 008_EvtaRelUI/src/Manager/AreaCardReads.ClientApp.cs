/*
 * Builds the figure, sub-line and optional rows for one client dashboard card, chosen by a card
 * key. ClientAsync resolves the caller with MeAsync, then gets the client dashboard through
 * Shared, keyed by that identity, and uses an empty dashboard when the API returns null. Every
 * card reads from that one dashboard object. Any key other than the four named ones falls through
 * to the plan card.
 */
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    // ===================================================== the client app ===

    // Client dashboard cards. Every figure comes from the one shared
    // client dashboard read.
    public async Task<AreaFigure> ClientAsync(IRaldalioApiClient api, string card)
    {
        var me      = await MeAsync(api);
        var dashTask = Shared($"client-dashboard-{me}", async () => await api.GetClientDashboardAsync(me) ?? new Raldalio.Application.DTOs.Plan.ClientDashboardDto());
        var dash    = await dashTask;

        // The note is null unless the roster is unread. When it is unread, OnlyYouNote is used if
        // the roster is withheld and RosterNote otherwise. The visits, week and team cards show
        // this note in place of their own sub-line and empty text; the journals and plan cards
        // ignore it.
        var unread  = dash.RosterIsUnread
            ? dash.RosterWithheld ? OnlyYouNote : RosterNote : null;

        switch (card)
        {
            // What is yours next:
            case "client-visits":
                // Keeps visits with no end or an end after now, so a visit under way stays in.
                // They are sorted by start for both ClientNextVisit.Of and the rows.
                var shifts  = dash.NextVisits.Where(v => v.End == null || v.End > Raldalio.Core.Time.NzClock.Now)
                                             .OrderBy(v => v.Start).ToList();
                var next    = Raldalio.Client.Appointments.ClientNextVisit.Of(shifts, Raldalio.Core.Time.NzClock.Now);
                // The ddd h:mmtt format gives a short weekday and a 12-hour time, so a Tuesday
                // 9:30 start reads like "Tue 9:30AM".
                var figure  = next is not null && next.IsNow ? "Now" : next is not null ? $"{next.Start:ddd h:mmtt}" : "None";
                // If Of finds no next visit but shifts remain, the line describes the earliest
                // remaining shift. With no shifts at all it shows NoShiftNote.
                var sub     = unread ?? (next is not null ? NextVisitLine(next) : shifts.FirstOrDefault() is { } first ? NextVisitLine(first) : NoShiftNote);

                return new AreaFigure(figure, sub, false)
                {
                    Rows  = shifts.Select(ShiftRow).ToList(),
                    Empty = unread ?? NoShiftNote,
                };

            // This week:
            case "client-week":
                // The 0.# format drops a zero decimal: 8.0 hours shows as "8h" and 7.5 hours as
                // "7.5h".
                var hours   = $"{dash.ThisWeek.Hours:0.#}h";
                // The authorised-hours clause is appended only when AuthorisedHours has a value.
                var weekLine = unread ??
                    $"{Plural(dash.ThisWeek.Visits, "shift", "shifts")} from {Plural(dash.ThisWeek.StaffCount, "person", "people")} this week" +
                    (dash.ThisWeek.AuthorisedHours is { } authorised ? $", of {authorised:0.#}h a week" : "") +
                    ".";
                return new AreaFigure(hours, weekLine, false);

            // Your team:
            case "client-team":
                var figureTeam = N(dash.SupportStaff.Count);
                var lineTeam   = unread ?? $"{Plural(dash.SupportStaff.Count, "person supports", "people support")} you.";
                // Team rows are ordered by shift count, most first.
                return new AreaFigure(figureTeam, lineTeam, false)
                {
                    Rows  = dash.SupportStaff.OrderByDescending(s => s.Shifts).Select(TeamMemberRow).ToList(),
                    Empty = unread ?? "Nobody is rostered to you yet.",
                };

            // Journals:
            case "client-journals":
                return new AreaFigure(
                    N(dash.JournalsLast30),
                    "Written about your days in the last 30 days.",
                    false)
                {
                    Rows  = dash.Journals.OrderByDescending(j => j.Date).Select(JournalRow).ToList(),
                    Empty = "Nothing written yet.",
                };

            // Plan:
            default:
                // The sub-line names the next plan review day when one is set and falls back to a
                // generic line otherwise.
                return new AreaFigure(
                    N(dash.Domains.Count),
                    dash.NextPlanReview is { } review ? $"Your next plan review is {Day(review)}." : "Your plan's parts of life.",
                    false)
                {
                    Rows  = dash.Domains.OrderBy(d => d.SortOrder).Select(DomainRow).ToList(),
                    Empty = "Your plan has no goals yet.",
                };
        }
    }

    /// <summary>
    /// These notes stand in for a card's sub-line or empty text when no shift can be shown.
    /// </summary>
    private const string RosterNote   = "Your shifts are not shown here yet.";
    private const string OnlyYouNote  = "Your shifts are not open to you on this sign-in. Ask your service manager.";
    private const string NoShiftNote  = "No shift is booked.";
}
