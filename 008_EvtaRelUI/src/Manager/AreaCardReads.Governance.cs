/*
 * Turns the shared governance read into the figures for the executive governance panels, plus
 * small helpers for the administration panel. Each Gov*Async method awaits GovReadAsync, then
 * filters and orders one register from it. It returns an AreaFigure holding a headline number, a
 * sentence, an alert flag, summary counts and detail rows. The static helpers supply sort ranks
 * for incident severities and access channels, and the wording for ages.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core.Governance;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Manager;

// The Executive Operating Picture's Governance and Administration panels.
//
// Every governance figure is read through the same GovIndex the rest of
// the governance pages share.
public sealed partial class AreaCardReads
{
    // ── Governance ──────────────────────────────────────────────────────

    private async Task<AreaFigure> GovComplianceAsync(IRaldalioApiClient api)
    {
        var g = await this.GovReadAsync(api);

        // Requirements in the Current state are dropped. Overdue ones come first, because ordering
        // descending on a bool puts true first, then the rest by earliest NextDue. With 2 overdue
        // and 3 due, the headline is 5 and the sentence reads "2 overdue, 3 due in the next 90
        // days."
        var due = g.Centre.Compliance
            .Select(c => (Req: c, State: g.State(c)))
            .Where(x => x.State != ComplianceState.Current)
            .OrderByDescending(x => x.State == ComplianceState.Overdue)
            .ThenBy(x => x.Req.NextDue)
            .ToList();
        // Only overdue items raise the alert. The "due" count is the remainder after subtracting
        // them from the total.
        var overdue = due.Count(x => x.State == ComplianceState.Overdue);

        return new AreaFigure(
            N(due.Count),
            due.Count == 0 ? "No compliance requirement is due in the next 90 days."
                : N(overdue) + " overdue, " + N(due.Count - overdue) + " due in the next 90 days.",
            overdue > 0)
        {
            Counts = new[]
            {
                new AreaCount("overdue", N(overdue), overdue > 0),
                new AreaCount("due in 90 days", N(due.Count - overdue), false)
            },
            Rows = due.Select(x => new AreaRow(
                x.Req.Requirement,
                (x.State == ComplianceState.Overdue ? "Overdue since " + Day(x.Req.NextDue) : "Due " + Day(x.Req.NextDue))
                    + " · " + g.Names(x.Req.OwnerIds),
                x.State == ComplianceState.Overdue)).ToList(),
            Empty = "No compliance requirement is due in the next 90 days."
        };
    }

    /// <summary>
    /// The pattern "Major" or "Critical" applies to Severity alone. An incident counts only while
    /// it has no Closed value and has one of those two severities.
    /// </summary>
    private static bool GovMajorOpen(GovIncidentDto i) => i.Closed is null && i.Severity is "Major" or "Critical";

    /// <summary>
    /// Gives ascending sort ranks with Critical first. An unrecognised severity string ranks 4,
    /// ahead of a missing severity at 5.
    /// </summary>
    private static int GovSeverityOrder(string severity) => severity switch
    {
        "Critical" => 0, "Major" => 1, "Moderate" => 2, "Minor" => 3, null => 5, _ => 4
    };

    private async Task<AreaFigure> GovPlanAsync(IRaldalioApiClient api)
    {
        var g = await this.GovReadAsync(api);
        var rows = g.PlanActions;
        // With no plan actions, the headline is "None" rather than "0 of 0", and no counts or rows
        // are built.
        if (rows.Count == 0)
        {
            return new AreaFigure("None", "There is no plan for this year yet.", false) { Empty = "There is no plan for this year yet." };
        }
        // The headline reads completed out of total, such as "3 of 10". The alert is driven by
        // at-risk actions, not by how many remain unfinished.
        var done = rows.Count(x => x.Action.Progress == PlanProgress.Complete);
        var slipping = rows.Count(x => x.Action.Progress == PlanProgress.AtRisk);

        // Detail rows list only unfinished actions, at-risk first, then by due date. Undated
        // actions sort last through DateTime.MaxValue, and their detail shows the cadence, or "no
        // due date" when there is none.
        return new AreaFigure(
            N(done) + " of " + N(rows.Count),
            $"Plan for {GovernanceRules.YearLabel(g.Centre.YearStart)}: {N(slipping)} at risk.",
            slipping > 0)
        {
            Counts = new[]
            {
                new AreaCount("complete", N(done), false),
                new AreaCount("on track", N(rows.Count(x => x.Action.Progress == PlanProgress.OnTrack)), false),
                new AreaCount("underway", N(rows.Count(x => x.Action.Progress == PlanProgress.Underway)), false),
                new AreaCount("not started", N(rows.Count(x => x.Action.Progress == PlanProgress.NotStarted)), false),
                new AreaCount("at risk", N(slipping), slipping > 0)
            },
            Rows = rows.Where(x => x.Action.Progress != PlanProgress.Complete)
                .OrderByDescending(x => x.Action.Progress == PlanProgress.AtRisk)
                .ThenBy(x => x.Action.Due ?? DateTime.MaxValue)
                .Select(x => new AreaRow(x.Action.What, x.Area.Name + " · " + GovernanceRules.Word(x.Action.Progress) + " · "
                    + (x.Action.Due is { } d ? "due " + Day(d) : x.Action.Cadence ?? "no due date") + " · " + g.Names(x.Action.OwnerIds),
                    x.Action.Progress == PlanProgress.AtRisk))
                .ToList(),
            Empty = "Every action in the plan is complete."
        };
    }

    private async Task<AreaFigure> GovContractsEndingAsync(IRaldalioApiClient api)
    {
        var g = await this.GovReadAsync(api);
        // GovernanceCentreRules.ContractState decides which contracts are Ending and their
        // DaysToEnd. Rows are listed soonest-ending first.
        var ending = g.Centre.Contracts.Select(c => (Row: c, State: GovernanceCentreRules.ContractState(g, c))).Where(x => x.State.Ending)
            .OrderBy(x => x.State.DaysToEnd).ToList();
        // Both bounds are inclusive and compared by date only, so a contract that starts or ends
        // today counts as in force.
        var current = g.Centre.Contracts.Count(c => c.Start.Date <= g.Today && c.End.Date >= g.Today);

        return new AreaFigure(
            N(ending.Count),
            ending.Count == 0 ? "No contract ends in the next 90 days without one to follow it."
                : Plural(ending.Count, "contract ends", "contracts end") + " within 90 days with none to follow.",
            ending.Count > 0)
        {
            Counts = new[]
            {
                new AreaCount("ending", N(ending.Count), ending.Count > 0),
                new AreaCount("in force", N(current), false)
            },
            Rows = ending.Select(x => new AreaRow(x.Row.Number + " · " + x.Row.Name,
                x.Row.Funder + " · ends " + Day(x.Row.End) + " · no contract follows", true)).ToList(),
            Empty = "No contract ends in the next 90 days without one to follow it."
        };
    }

    private async Task<AreaFigure> GovResolutionsAsync(IRaldalioApiClient api)
    {
        var g = await this.GovReadAsync(api);
        var directors = g.Directors.Count();
        // The director count is the number of signatures needed, with a floor of one. With 3
        // directors, a resolution holding 2 signatures waits and shows "Signed 2 of 3". With no
        // directors, an unsigned resolution still waits.
        var waiting = g.Centre.Resolutions.Where(r => r.Signed.Count < Math.Max(1, directors)).OrderBy(r => r.Date).ToList();

        return new AreaFigure(N(waiting.Count),
            waiting.Count == 0 ? "Every written resolution is signed." : Plural(waiting.Count, "resolution is", "resolutions are") + " waiting for directors to sign.",
            waiting.Count > 0)
        {
            Counts = new[]
            {
                new AreaCount("waiting", N(waiting.Count), waiting.Count > 0),
                new AreaCount("directors", N(directors), false)
            },
            Rows = waiting.Select(r => new AreaRow(r.Ref + " · " + r.Subject,
                $"Signed {N(r.Signed.Count)} of {N(Math.Max(r.Signed.Count, directors))} · prepared {Day(r.Date)}", true)).ToList(),
            Empty = "Every written resolution is signed."
        };
    }

    private async Task<AreaFigure> GovHistoryAsync(IRaldalioApiClient api)
    {
        var g = await this.GovReadAsync(api);
        // Rows show the newest 12 changes whatever their age, while the headline counts only the
        // last 7 days.
        var all = g.Centre.History.OrderByDescending(h => h.At).ToList();
        // The cutoff uses UtcNow, so At is compared in UTC and converted with ToNz only for the
        // displayed day.
        var since = DateTime.UtcNow.AddDays(-7);
        var recent = all.Where(h => h.At >= since).ToList();

        // The counts show the three registers with the most recent changes, labelled in lower
        // case. When nothing changed recently there are no counts.
        return new AreaFigure(N(recent.Count),
            recent.Count == 0 ? "Nothing changed in the last 7 days." : "Changes in the last 7 days.",
            false)
        {
            Counts = recent.GroupBy(h => GovernanceCentreRules.RegisterWord(h.Register)).OrderByDescending(x => x.Count()).Take(3)
                .Select(x => new AreaCount(x.Key.ToLowerInvariant(), N(x.Count()), false)).ToList(),
            Rows = all.Take(12).Select(h => new AreaRow(h.Event + " · " + (h.Ref ?? h.Record),
                $"{GovernanceCentreRules.RegisterWord(h.Register)} · {h.By} · {Day(h.At.ToNz())}", false)).ToList(),
            Empty = "Nothing has changed in governance yet."
        };
    }

    // ── Administration ──────────────────────────────────────────────────

    private static string AdminAge(TimeSpan t) =>
        t.TotalHours < 48 ? Plural((int)Math.Max(0, t.TotalHours), "hour", "hours") : Plural((int)t.TotalDays, "day", "days");

    /// <summary>
    /// Sessions are loaded through Shared under the key "access-sessions", with the client's
    /// session call passed as the loader.
    /// </summary>
    private Task<List<AccessMobileSessionDto>> AdminSessionsAsync(IRaldalioApiClient api) =>
        this.Shared<List<AccessMobileSessionDto>>("access-sessions", api.GetAccessMobileSessionsAsync);

    private static int AdminChannelOrder(string channel)
    {
        // A channel missing from AdminChannels gets the array length as its rank. Unknown channels
        // therefore sort after every known one, and keep their relative order under a stable sort.
        var i = Array.IndexOf(AdminChannels, channel);
        return i < 0 ? AdminChannels.Length : i;
    }
}
