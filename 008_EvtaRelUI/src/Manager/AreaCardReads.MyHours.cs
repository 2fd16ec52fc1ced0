/*
 * Builds three Area dashboard cards: the viewer's own hours for the fortnight, governance
 * documents past or near review, and the viewer's own expense claims. Each method loads its data
 * through the class's helpers, turns it into AreaRow lines, and returns an AreaFigure with a
 * headline, a sentence, counts, rows and an empty-state message. Counts that apply only in some
 * cases are spliced into the collection expressions by spreading either a one-element array or an
 * empty one.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Governance;
using Raldalio.Core.Dashboards;
using Raldalio.Core.Forms;
using Raldalio.Core.Governance;
using EvtaRel.UI.Forms;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The reads only, for the Area dashboard's cards.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>The person's own hours in the current period.</summary>
    public async Task<AreaFigure> MyHoursAsync(IRaldalioApiClient api)
    {
        int me = await MeAsync(api);
        // The key carries Today as yyyyMMdd, so each day uses a distinct key.
        ApptStaffHoursDto hours = await Shared(
            $"my-hours-{Today:yyyyMMdd}",
            () => api.GetApptStaffHoursAsync(me, Today, ApptStaffHoursRange.Fortnight));
        // Rows from every staff card are flattened into one list. Sub and Figure are joined with "
        // · " after empty or null parts are dropped, so a row with Sub "Late" and no Figure shows
        // just "Late".
        List<AreaRow> rows = PanelHours.StaffCards(hours, rail: false)
            .SelectMany(card => card.Rows)
            .Select(r => new AreaRow(r.Label, string.Join(" · ", new[] { r.Sub, r.Figure }.Where(x => !string.IsNullOrEmpty(x))), r.Warn))
            .ToList();
        // This warning total feeds the "needs action" count, which is added only when it is above
        // zero.
        int warnings = rows.Count(r => r.Warn);
        // The 0.# format keeps at most one decimal, so 37.25 worked hours shows as "37.3h" and 40
        // as "40h". The target clause appears only when TargetHours has a value.
        return new AreaFigure($"{hours.WorkedHours:0.#}h",
            $"Worked so far in {hours.PeriodLabel}, {hours.RosteredHours:0.#}h rostered{(hours.TargetHours is { } target ? $", against {target:0.#}h" : "")}.")
        {
            Counts =
            [
                new AreaCount("worked", $"{hours.WorkedHours:0.#}h"),
                new AreaCount("rostered", $"{hours.RosteredHours:0.#}h"),
                .. (hours.TargetHours is { } t ? new AreaCount[] { new("target", $"{t:0.#}h") } : Array.Empty<AreaCount>()),
                .. (warnings > 0 ? new AreaCount[] { new("needs action", N(warnings), Warn: true) } : Array.Empty<AreaCount>()),
            ],
            Rows = rows,
            Empty = "Nothing to see to in your hours this fortnight.",
        };
    }

    /// <summary>The governance documents past or due for review, and those imported but not yet checked.</summary>
    public async Task<AreaFigure> GovernanceAsync(IRaldalioApiClient api)
    {
        GovIndex g = await GovReadAsync(api);
        // Overdue documents are ordered by NextReview ascending, so the longest-overdue comes
        // first.
        List<GovDocumentDto> overdue = g.Centre.Documents.Where(g.ReviewOverdue).OrderBy(d => d.NextReview).ToList();
        // Overdue documents are excluded first, so each document lands in only one of the two
        // lists even when the review also falls within 60 days.
        List<GovDocumentDto> due = g.Centre.Documents.Where(d => !g.ReviewOverdue(d) && d.NextReview is { } n && n.Date <= g.Today.AddDays(60)).OrderBy(d => d.NextReview).ToList();
        // Unchecked imports that already appear as overdue or due are skipped, so no document gets
        // a second row.
        HashSet<int> listed = overdue.Concat(due).Select(d => d.Id).ToHashSet();
        List<GovDocumentDto> imported = g.Unchecked.Where(d => !listed.Contains(d.Id)).ToList();
        AreaFigure figure = new(
            N(overdue.Count),
            overdue.Count == 0 && due.Count == 0
                ? "No policy is due for review."
                : $"{N(overdue.Count)} past review, {N(due.Count)} due in the next 60 days.",
            overdue.Count > 0);
        // The imported count uses the full Unchecked total rather than the filtered list and is
        // shown only when the viewer CanChange. The imported rows below are added either way.
        figure.Counts = [
            new AreaCount("review overdue", N(overdue.Count), overdue.Count > 0),
            new AreaCount("due in 60 days", N(due.Count)),
            .. (g.Viewer.CanChange ? new AreaCount[] { new("imported, not checked", N(g.Unchecked.Count)) } : Array.Empty<AreaCount>()),
        ];
        figure.Rows = [
            .. overdue.Select(d => new AreaRow(d.Title, $"{g.OwnerOf(d)} · Review overdue since {d.NextReview:d MMM yyyy}", Warn: true)),
            .. due.Select(d => new AreaRow(d.Title, $"{g.OwnerOf(d)} · Review due {d.NextReview:d MMM yyyy}")),
            .. imported.Select(d => new AreaRow(d.Title, $"{Raldalio.Core.Governance.GovernanceRules.Word(d.Kind)} · Imported, not yet checked")),
        ];
        figure.Empty = "No policy is due for review.";
        return figure;
    }

    /// <summary>The person's own expense claims: the open ones first, then the closed ones, latest first.</summary>
    public async Task<AreaFigure> ExpenseClaimsAsync(IRaldalioApiClient api)
    {
        // Only the viewer's own expense forms are kept, and drafts are left out.
        List<FormListRowDto> mine = (await PayFormsListAsync(api))
            .Where(r => r.TypeKey == "expense" && r.IsMine && r.State != FormRecordState.Draft)
            .ToList();
        // Open claims run oldest submission first. A claim with no SubmittedAt gets
        // DateTime.MaxValue and sorts last.
        List<FormListRowDto> open = mine.Where(PayFormOpen).OrderBy(r => r.SubmittedAt ?? DateTime.MaxValue).ToList();
        // Closed claims run latest close first. A missing ClosedAt becomes DateTime.MinValue and
        // sorts last.
        List<FormListRowDto> closed = mine.Where(r => !PayFormOpen(r)).OrderByDescending(r => r.ClosedAt ?? DateTime.MinValue).ToList();
        // Only claims that are Closed with an Approved result count as paid, so rejected or
        // withdrawn claims are not counted.
        int paid = closed.Count(r => r.State == FormRecordState.Closed && r.Result == FormResult.Approved);
        // The card lists at most 12 rows, taking open claims first and then closed ones.
        return new AreaFigure(N(open.Count),
            mine.Count == 0 ? "You have no expense claims." : $"{Plural(open.Count, "claim", "claims")} on the way to being paid.")
        {
            Counts = [new("open", N(open.Count)), new("paid", N(paid))],
            Rows =
            [
                .. open.Concat(closed).Take(12).Select(r => new AreaRow(
                    r.SubmittedAt is { } sent ? $"Expense claim · {Day(sent)}" : "Expense claim",
                    string.Join(" · ", new[] { r.Status, PayFormWith(r) }.Where(x => !string.IsNullOrEmpty(x))))),
            ],
            Empty = "You have no expense claims.",
        };
    }
}
