/*
 * Builds the five governance area cards for actions, complaints, incidents, interests and
 * meetings. Each method awaits GovReadAsync for a GovIndex, filters and orders one register under
 * index.Centre, and returns an AreaFigure with a headline figure, a sentence, a flag, Counts, Rows
 * and Empty text. N, Plural and Day format the numbers and dates. The index supplies Today, the
 * overdue and quarter tests, and names and titles. Complaints and incidents return a "–" figure
 * when their list is null; the other three read their lists as they are.
 */
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core.Governance;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The figures read for the area cards: each reads its register and shapes the figure,
/// counts and rows its card shows.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>
    /// The open actions, overdue ones first then by due date. The count is those open;
    /// the detail is those overdue.
    /// </summary>
    public async Task<AreaFigure> GovActionsAsync(IRaldalioApiClient api)
    {
        GovIndex index = await GovReadAsync(api);
        // Booleans sort false before true, so ordering descending by index.Overdue puts overdue
        // actions first. Ties then go by earliest due date.
        List<GovActionDto> open = index.Centre.Actions.Where(a => a.Status == GovActionStatus.Open)
            .OrderByDescending(index.Overdue)
            .ThenBy(a => a.Due)
            .ToList();
        // Overdue is counted only among open actions, so a closed action past its due date never
        // raises the card's flag.
        int overdue = open.Count(index.Overdue);

        return new AreaFigure(
            N(open.Count),
            open.Count == 0
                ? "The Board has no open actions."
                : $"{Plural(open.Count, "action is", "actions are")} open, {N(overdue)} overdue.",
            overdue > 0)
        {
            Counts = [new("open", N(open.Count)), new("overdue", N(overdue), overdue > 0)],
            Rows = [.. open.Select(a => new AreaRow(
                $"{a.Number} · {a.What}",
                $"{a.Status} · {(a.OwnerIds.Count == 0 ? "Unassigned" : index.Names(a.OwnerIds))} · due {Day(a.Due)}",
                index.Overdue(a)))],
            Empty = "The Board has no open actions."
        };
    }

    /// <summary>
    /// The complaints still open, oldest first. The oldest is flagged once it has been
    /// open more than 30 days.
    /// </summary>
    public async Task<AreaFigure> GovComplaintsAsync(IRaldalioApiClient api)
    {
        GovIndex index = await GovReadAsync(api);
        // A null list means the register did not load and gives the "–" figure. An empty list is a
        // real zero.
        List<GovComplaintDto>? complaints = index.Centre.Complaints;
        if (complaints is null)
            return new("–", "The complaints did not load.", false);

        // Ordered oldest first, so open[0] is the longest-open complaint that the next line
        // measures.
        List<GovComplaintDto> open = [.. complaints.Where(c => !c.Resolved).OrderBy(c => c.Received)];
        // Whole days from the received date to Today, clamped at zero if a complaint is dated in
        // the future. For example, received 10 March and read on 15 April gives 36 days, which
        // passes 30 and flags the "oldest" count. The card's own flag is always false.
        int longest = open.Count == 0 ? 0 : Math.Max(0, (int)(index.Today - open[0].Received.Date).TotalDays);

        return new AreaFigure(
            N(open.Count),
            open.Count == 0 ? "No complaint is open." : $"The oldest has been open {Plural(longest, "day", "days")}.",
            false)
        {
            Counts = [new("open", N(open.Count)), .. (open.Count > 0 ? new[] { new AreaCount("oldest", Plural(longest, "day", "days"), longest > 30) } : [])],
            Rows = [.. open.Select(GovComplaintRow)],
            Empty = "No complaint is open."
        };

        // A complaint with no owner shows "No owner given" rather than a blank.
        static AreaRow GovComplaintRow(GovComplaintDto c) => new(
            $"{c.Reference} · {c.Issue}",
            $"{c.Status} · {c.Owner ?? "No owner given"} · received {Day(c.Received)}");
    }

    /// <summary>
    /// The incidents filed in the quarter, by severity, and how many major or critical
    /// incidents are still open.
    /// </summary>
    public async Task<AreaFigure> GovIncidentsAsync(IRaldalioApiClient api)
    {
        GovIndex index = await GovReadAsync(api);
        List<GovIncidentDto>? incidents = index.Centre.Incidents;
        if (incidents is null)
            return new("–", "The incident reports did not load.", false);

        List<GovIncidentDto> quarter = [.. incidents.Where(i => index.InQuarter(i.Date))];
        // Counted over all incidents, not only this quarter's. A major or critical incident from
        // an earlier quarter that is still open still flags the card.
        int majorOpen = incidents.Count(GovMajorOpen);
        string period = GovernanceRules.QuarterLabel(index.Today);

        // Severity counts follow GovSeverityOrder, and a null severity is labelled "no severity".
        // Rows put open major or critical incidents first, then the newest. The " · " join drops
        // blank parts such as a missing support service.
        return new AreaFigure(
            N(quarter.Count),
            $"{Plural(quarter.Count, "incident", "incidents")} filed in {period}. {N(majorOpen)} major or critical still open.",
            majorOpen > 0)
        {
            Counts = [
                new AreaCount("major or critical open", N(majorOpen), majorOpen > 0),
                .. quarter.GroupBy(i => i.Severity)
                    .OrderBy(group => GovSeverityOrder(group.Key))
                    .Select(group => new AreaCount((group.Key ?? "no severity").ToLowerInvariant(), N(group.Count())))],
            Rows = [.. incidents.Where(i => index.InQuarter(i.Date))
                .OrderByDescending(GovMajorOpen)
                .ThenByDescending(i => i.Date)
                .Select(i => new AreaRow(
                    $"{i.Reference} · {i.Type}",
                    string.Join(" · ", new[] { $"{i.Severity ?? "No severity"}, {(i.Closed.HasValue ? "closed" : "open")}", i.SupportService, Day(i.Date) }
                        .Where(x => !string.IsNullOrWhiteSpace(x))),
                    GovMajorOpen(i)))],
            Empty = $"No incident has been filed in {GovernanceRules.QuarterLabel(index.Today)}."
        };
    }

    /// <summary>
    /// The interests in force, newest first, and how many were declared since the last
    /// meeting held.
    /// </summary>
    public async Task<AreaFigure> GovInterestsAsync(IRaldalioApiClient api)
    {
        GovIndex index = await GovReadAsync(api);
        // Only interests without a ceased date are in force, newest declaration first.
        List<GovInterestDto> current = [.. index.Centre.Interests.Where(i => !i.CeasedOn.HasValue).OrderByDescending(i => i.Declared)];
        // Uses a strict "before Today", so a meeting held today counts as the next meeting and not
        // the last one.
        GovMeetingDto? last = index.Centre.Meetings.Where(m => m.Date < index.Today).OrderByDescending(m => m.Date).FirstOrDefault();
        // An interest counts only if it was declared after the last meeting's date. With no past
        // meeting this is zero, and the "new since" count is left out.
        int sinceLast = current.Count(i => last is not null && i.Declared > last.Date);

        return new AreaFigure(
            N(current.Count),
            current.Count == 0
                ? "No interest is declared."
                : last is null
                    ? $"{Plural(current.Count, "interest", "interests")} in force."
                    : $"{N(sinceLast)} declared since the meeting on {Day(last.Date)}.",
            false)
        {
            Counts = [new("in force", N(current.Count)), .. (last is not null ? new[] { new AreaCount($"new since {Day(last.Date)}", N(sinceLast)) } : [])],
            Rows = [.. current.Select(i => new AreaRow(
                index.Name(i.PersonId),
                $"{i.What} · declared {Day(i.Declared)}" + (string.IsNullOrEmpty(i.Managed) ? "" : $" · {i.Managed}")))],
            Empty = "No interest is declared."
        };
    }

    /// <summary>
    /// The next Board meeting and its agenda, and the earlier meetings whose minutes
    /// are still draft.
    /// </summary>
    public async Task<AreaFigure> GovMeetingAsync(IRaldalioApiClient api)
    {
        GovIndex index = await GovReadAsync(api);
        // Uses "on or after Today", so today's meeting is still shown as next.
        GovMeetingDto? next = index.Centre.Meetings.Where(m => m.Date >= index.Today).OrderBy(m => m.Date).FirstOrDefault();
        GovMeetingDto? draft = index.DraftBefore(index.Today);
        // Counts every past meeting without an approval date, while draft names a single one, so
        // the count can exceed one.
        int meetings = index.Centre.Meetings.Count(m => m.Date < index.Today && m.ApprovedOn is null);
        // When there is no draft this is empty, and TrimEnd below removes the trailing space it
        // would leave in the sentence.
        string minutes = draft is null ? ""
            : $"The minutes of {GovIndex.Title(draft)} are still draft.";

        // The card is flagged only when draft minutes exist, whether or not a meeting is set.
        return new AreaFigure(
            next is null ? "None" : Day(next.Date),
            next is not null
                ? $"{GovIndex.Title(next)}, {Plural(next.Items.Count, "item", "items")} on the agenda. {minutes}".TrimEnd()
                : draft is not null ? $"No meeting is set. {minutes}" : "No Board meeting is set.",
            draft is not null)
        {
            Counts = [.. (next is not null ? new[] { new AreaCount("items", N(next.Items.Count)) } : []), new("minutes in draft", N(meetings), meetings > 0)],
            Rows = [
                .. (draft is not null ? new[] { new AreaRow($"Minutes of {GovIndex.Title(draft)} · {Day(draft.Date)}", "Still draft: confirm at the next meeting", true) } : []),
                .. (next is not null ? next.Items.OrderBy(i => i.Number).Select(i => new AreaRow($"{i.Number}. {i.Topic}", null)) : [])],
            Empty = next is null ? "No Board meeting is set." : "The next meeting has no agenda yet."
        };
    }
}
