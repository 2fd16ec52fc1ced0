using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;

namespace Raldalio.Client.Residential;

/// <summary>
/// Decides what the centres show — the maths, the wording, the grouping — kept apart from
/// rendering so none of it needs a database or a screen to check.
/// </summary>
public static partial class ResidentialCentreRules
{
    // ── Property centre ───────────────────────────────────────────────────────────────────────

    /// <summary>
    /// The Property centre's summary bar: assets, belongings, maintenance, damage, utilities and trades.
    /// Until the house's property has loaded, every cell reads "Loading".
    /// </summary>
    public static IReadOnlyList<PaneCell> PropertyBar(HousePropertyDto? p)
    {
        // Five "Loading" cells keep the bar the same length as the loaded bar, so cells do not
        // shift when the property arrives.
        if (p is null)
            return new[]
            {
                new PaneCell(PaneAssets, "", "Loading", null), new PaneCell(PaneBelongings, "", "Loading", null),
                new PaneCell(PaneMaintenance, "", "Loading", null), new PaneCell(PaneDamage, "", "Loading", null),
                new PaneCell(PaneUtilities, "", "Loading", null),
            };

        // Removed assets drop out of every asset figure, including the repairing count.
        var assets = p.Assets.Where(a => !a.Removed).ToList();
        var repairing = assets.Count(a => a.LatestEvent == AssetEventType.Damaged);
        var belongings = p.Belongings.Where(b => !b.Removed).ToList();
        // Owners are distinct client ids among the belongings still held, so one person with
        // several items counts once.
        var owners = belongings.Select(b => b.ClientId).Distinct().Count();
        // Only open and in-progress tasks count, so done or cancelled tasks never raise the
        // overdue or due-soon colours.
        var tasks = p.Tasks.Where(t => t.Status is MaintenanceStatus.Open or MaintenanceStatus.InProgress).ToList();
        var overdue = tasks.Count(t => t.State == MaintenanceState.Overdue);
        var soon = tasks.Count(t => t.State == MaintenanceState.DueSoon);
        // Only the non-zero parts are joined, for example "2 overdue · 1 due soon" or just "1 due
        // soon". When both are zero the string is empty, and the detail below falls back to other
        // wording.
        var maintenanceDetail = string.Join(" · ", new[] { overdue > 0 ? $"{overdue} overdue" : null, soon > 0 ? $"{soon} due soon" : null }.Where(x => x is not null));
        // The headline adds utilities and trades together. The detail still names each, and a zero
        // part shows too, for example "2 utilities · 0 trades".
        var services = p.Utilities.Count + p.Trades.Count;

        return new[]
        {
            new PaneCell(PaneAssets, assets.Count.ToString(Nz), assets.Count == 0 ? "None recorded" : repairing > 0 ? $"{repairing} repairing" : "All in use", repairing > 0 ? "warn" : null),
            new PaneCell(PaneBelongings, belongings.Count.ToString(Nz), belongings.Count == 0 ? "None recorded" : Plural(owners, "person", "people"), null),
            new PaneCell(PaneMaintenance, tasks.Count.ToString(Nz), maintenanceDetail.Length > 0 ? maintenanceDetail : tasks.Count == 0 ? "Nothing scheduled" : "Nothing due", overdue > 0 ? "error" : soon > 0 ? "warn" : null),
            DamageCell(p),
            new PaneCell(PaneUtilities, services.ToString(Nz), services == 0 ? "None recorded" : Plural(p.Utilities.Count, "utility", "utilities") + " · " + Plural(p.Trades.Count, "trade", "trades"), null),
        };
    }

    /// <summary>Open damage reports, how many of them are booked, and the worst colour among them.</summary>
    static PaneCell DamageCell(HousePropertyDto p)
    {
        // Fixing and colour are judged only among open reports, so closed damage never colours the
        // cell.
        var open = p.Damage.Where(d => Raldalio.Core.Houses.DamageRules.IsOpen(d.Status)).ToList();
        var fixing = open.Count(d => d.BookedOn is not null);
        var yellow = open.Any(d => Raldalio.Core.Houses.DamageRules.SeverityTone(d.Severity) == "warn");
        // Red beats amber: any red report makes the cell "error", whether or not yellow ones
        // exist.
        return new PaneCell(PaneDamage, open.Count.ToString(Nz), open.Count == 0 ? "Nothing open" : fixing > 0 ? $"{fixing} booked" : "None booked", open.Any(d => Raldalio.Core.Houses.DamageRules.SeverityTone(d.Severity) == "error") ? "error" : yellow ? "warn" : null);
    }

    // ── Safety centre ─────────────────────────────────────────────────────────────────────────

    /// <summary>The Safety centre's summary bar — hazards, fire safety, and the house's codes for a viewer allowed to see them.</summary>
    /// <remarks>Until the safety facts have loaded, every cell reads "Loading".</remarks>
    public static IReadOnlyList<PaneCell> SafetyBar(HouseSafetyDto? s, HouseDto h)
    {
        // The codes cell appears in both the loading and the loaded bar only for a viewer allowed
        // to see codes, so the bar keeps one length for that viewer.
        var viewer = h.Viewer.CanSeeCodes;
        if (s is null)
        {
            var loading = new List<PaneCell>
            {
                new(PaneHazards, "", "Loading", null),
                new(PaneFire, "", "Loading", null),
            };
            if (viewer)
                loading.Add(new PaneCell(PaneCodes, "", "Loading", null));
            return loading;
        }

        // Only hazards in the Open status are counted; the High figure is a subset of them.
        var open = s.Hazards.Where(x => x.Status == HazardStatus.Open).ToList();
        var high = open.Count(x => x.Rating == RiskLevel.High);
        var make = new List<PaneCell>
        {
            new(PaneHazards, open.Count.ToString(Nz), open.Count == 0 ? "None open" : high > 0 ? $"{high} High" : "None High", high > 0 ? "error" : null),
            FireCell(s),
        };
        if (viewer)
        {
            // The house's own codes: how many are set, and how many are still missing.
            var set = s.Codes.Count(c => c.Set);
            var missing = s.Codes.Count - set;
            // For example, 3 of 5 codes set reads "3 of 5" and "2 not set" in amber. A house with
            // no codes reads "0 of 0" and "All set".
            make.Add(new(PaneCodes, $"{set} of {s.Codes.Count}", missing > 0 ? $"{missing} not set" : "All set", missing > 0 ? "warn" : null));
        }
        return make;
    }

    /// <summary>The date the fire cell carries — the plan's own next review, or a logged inspection's, whichever falls due first.</summary>
    static PaneCell FireCell(HouseSafetyDto s)
    {
        var planDue = s.Plan.NextReviewDue;
        // LatestFireLog takes the first match in list order, so the order of FireLogs decides
        // which inspection counts as the latest.
        var inspectionDue = LatestFireLog(s, FireLogKind.Inspection)?.NextDueOn;
        // With neither date there is nothing to count down to, so the cell is always amber. The
        // wording tells a plan with no review apart from no plan at all.
        if (planDue is null && inspectionDue is null)
            return new(PaneFire, "None", s.Plan.Exists ? "No review recorded" : "No plan recorded", "warn");

        // The inspection wins only when its day is strictly earlier; on the same day, or with no
        // plan date, the plan review is shown. For example, an inspection due 3 May and a plan
        // review due 3 May show "plan review".
        var inspectionFirst = inspectionDue is { } i && (planDue is null || i.Date < planDue.Value.Date);
        // At least one date is non-null here, because the both-null case returned above, and
        // inspectionFirst is true only when the inspection date is set.
        var due = inspectionFirst ? inspectionDue!.Value : planDue!.Value;
        var what = inspectionFirst ? "inspection" : "plan review";
        // The 30-day test also catches past dates, and the inner test then marks those red. Ten
        // days late gives -10, which is "error"; exactly 30 days ahead is "warn"; 31 days ahead
        // gets no colour.
        return new(PaneFire, ShortOrYear(due, s.Today), $"Next due · {what}", (due.Date - s.Today.Date).TotalDays <= 30 ? due.Date < s.Today.Date ? "error" : "warn" : null);
    }

    /// <summary>The Fire safety pane's three tiles — the evacuation plan's review, the last drill, the last inspection.</summary>
    public static IReadOnlyList<SafetyTile> FireTiles(HouseSafetyDto s)
    {
        var plan = s.Plan;
        var drill = LatestFireLog(s, FireLogKind.Drill);
        var inspection = LatestFireLog(s, FireLogKind.Inspection);

        return new[]
        {
            new SafetyTile("Evacuation plan reviewed",
                plan.LastReviewedOn is { } reviewed ? Day(reviewed) : plan.Exists ? "Not reviewed" : "No plan recorded",
                plan.NextReviewDue is { } next ? "Next " + Day(next) + " · " + RelativeDays(next, s.Today) : "No review due set",
                DueTone(plan.NextReviewDue, s.Today), true),
            drill is not null
                ? new SafetyTile("Last drill", Day(drill.OccurredOn),
                    string.Join(" · ", new[]
                    {
                        RelativeDays(drill.OccurredOn, s.Today),
                        drill.ParticipantCount is { } people ? Plural(people, "person", "people") : null,
                        drill.EvacuationMinutes is { } minutes ? FireLogRules.MinutesWord(minutes) : null,
                    }.Where(x => x is not null)),
                    null, false)
                : new SafetyTile("Last drill", "None recorded", "No fire drill recorded", null, false),
            inspection is not null
                ? new SafetyTile("Last inspection", Day(inspection.OccurredOn),
                    (inspection.Result is { } result ? FireLogRules.ResultWord(result) : "No result") + " · "
                        + (inspection.NextDueOn is { } nextDue ? "Next " + Day(nextDue) + " · " + RelativeDays(nextDue, s.Today) : "No next due set"),
                    FireLogRules.ResultTone(inspection.Result) ?? DueTone(inspection.NextDueOn, s.Today), false)
                : new SafetyTile("Last inspection", "None recorded", "No fire inspection recorded", null, false),
        };
    }

    /// <summary>The first fire log of the given kind, or null when none is logged.</summary>
    public static FireLogDto? LatestFireLog(HouseSafetyDto s, FireLogKind kind) =>
        s.FireLogs.FirstOrDefault(x => x.Kind == kind);

    /// <summary>Red once a due date has passed, amber within 30 days of it, nothing otherwise or when no date is set.</summary>
    static string? DueTone(DateTime? due, DateTime today) =>
        due is not { } d ? null
        : d.Date < today.Date ? "error"
        : (d.Date - today.Date).TotalDays <= 30 ? "warn"
        : null;

    /// <summary>A fire log's one-line summary, built from whichever of its parts are filled in.</summary>
    public static string FireLogSummary(FireLogDto x) => x.Kind switch
    {
        FireLogKind.Inspection => string.Join(" · ", new[]
        {
            x.Result is { } result ? FireLogRules.ResultWord(result) : null,
            x.IssuesFound ?? x.ItemsChecked,
        }.Where(v => !string.IsNullOrWhiteSpace(v))),
        FireLogKind.Drill => string.Join(" · ", new[]
        {
            x.ParticipantCount is { } people ? Plural(people, "person", "people") : null,
            x.EvacuationMinutes is { } minutes ? FireLogRules.MinutesWord(minutes) : null,
            x.Observations,
        }.Where(v => !string.IsNullOrWhiteSpace(v))),
        _ => string.Join(" · ", new[] { x.Reason, x.Outcome }.Where(v => !string.IsNullOrWhiteSpace(v))),
    };

    /// <summary>A house's property summary figures — maintenance when the viewer may see the property, hazards and the plan review when they may see safety.</summary>
    public static IReadOnlyList<PropertyFigure> PropertyFigures(HouseDto h)
    {
        var p = h.Property;
        var figures = new List<PropertyFigure>();
        // The two permissions are checked separately, so a viewer may get either group, both, or
        // an empty list.
        if (p.CanSeeProperty)
        {
            figures.Add(new PropertyFigure(p.MaintenanceOverdue.ToString(Nz), "maintenance overdue", p.MaintenanceOverdue > 0 ? "error" : null, PropertyTab, PaneMaintenance));
            figures.Add(new PropertyFigure(p.MaintenanceDueSoon.ToString(Nz), "due in the next 7 days", p.MaintenanceDueSoon > 0 ? "warn" : null, PropertyTab, PaneMaintenance));
        }
        if (p.CanSeeSafety)
        {
            // High hazards colour this figure amber, not red, and the High count is added to the
            // label only when there is at least one.
            figures.Add(new PropertyFigure(p.OpenHazards.ToString(Nz), "open hazards" + (p.HighHazards > 0 ? $", {p.HighHazards} High" : ""), p.HighHazards > 0 ? "warn" : null, SafetyTab, PaneHazards));
            figures.Add(new PropertyFigure(
                p.PlanReviewDue is { } due ? ShortOrYear(due, h.Today) : "None",
                "evacuation plan review",
                p.PlanReviewDue is { } d && d.Date < h.Today.Date ? "error" : null,
                SafetyTab, PaneFire));
        }
        return figures;
    }

    /// <summary>A short day and month, and the year only when it is not this one.</summary>
    public static string ShortOrYear(DateTime d, DateTime today) =>
        d.Year != today.Year ? Day(d) : Short(d);

    /// <summary>The colour of a rating word, the same way the hazard rows show it.</summary>
    public static string RiskTone(RiskLevel r) => r switch
    {
        RiskLevel.Medium => "warn",
        RiskLevel.High => "error",
        _ => "",
    };

    /// <summary>The colour of a maintenance state — overdue and due soon are the ones that matter.</summary>
    /// <remarks>Cancelled is muted rather than error red: it is gone, not failed.</remarks>
    public static string MaintenanceTone(MaintenanceState s) => s switch
    {
        MaintenanceState.Overdue => "error",
        MaintenanceState.DueSoon => "warn",
        MaintenanceState.Done or MaintenanceState.Cancelled => "muted",
        _ => "",
    };

    /// <summary>The group a booking sits under in the list — overdue, due soon, upcoming, or done or cancelled.</summary>
    /// <remarks>It reads the same <see cref="MaintenanceState"/> the dates already give — nothing stored, so nothing to drift.</remarks>
    public static string MaintenanceGroup(MaintenanceTaskDto t) => t.State switch
    {
        MaintenanceState.Overdue => "Overdue",
        MaintenanceState.DueSoon => "Due soon",
        MaintenanceState.Done or MaintenanceState.Cancelled => "Done or cancelled",
        _ => "Upcoming",
    };

    /// <summary>One booking's day and hours, each part only when set.</summary>
    public static string Booking(MaintenanceTaskDto t) =>
        t.BookedDate is { } d
            ? Day(d) + (t.BookedStart is { } s ? ", " + Time(s) + (t.BookedEnd is { } e ? " to " + Time(e) : "") : "")
            : "Not booked";

    /// <summary>
    /// The centres list's rows — one per site and one per house outside any site, in name order.
    /// A site with a single house carries that house's id as well.
    /// </summary>
    public static IReadOnlyList<SiteListRow> SiteList(HousesCentreDto c) =>
        c.Sites.Select(s => new SiteListRow("s" + s.Id, s.Id, s.Houses.Count == 1 ? s.Houses[0].Id : null,
                s.Name, s.ShortCode, s.Suburb, string.Join(", ", s.Houses.Select(h => h.Name)), s.Houses.Count, s.Current, s.MovingIn, s.Capacity, s.AwayNow, s.StaffCount,
                s.Managers.Count == 0 ? null : string.Join(", ", s.Managers)))
            .Concat(c.Houses.Where(h => h.SiteId is null).Select(h => new SiteListRow(
                "h" + h.Id, null, h.Id, h.Name, h.ShortCode, h.Suburb, h.ShortCode ?? h.Name, 1, h.Current, h.MovingIn, h.Capacity, h.AwayNow, h.StaffCount, h.HouseManager)))
            .OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>The briefing items for a site and its houses — those posted to the site, and those posted to any of the houses.</summary>
    public static List<BriefingItemDto> BriefingFor(int? siteId, IReadOnlyCollection<int> houseIds, IEnumerable<BriefingItemDto> items) =>
        items.Where(i => (siteId is { } s && i.SiteId == s) || (i.HouseId is { } h && houseIds.Contains(h))).ToList();
}
