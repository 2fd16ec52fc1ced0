/*
 * Builds the people and staff cards for a line manager. The change-history card reads the people
 * audit log, keeps change outcomes in the manager's teams, and converts each time to NZ time. The
 * notes card and the journals card both read the caseload feed through one helper, so they share
 * the same "caseload-feed" key. ReadPlans maps a plan card name to its reader and returns null for
 * any name it does not know.
 */
using Raldalio.Core.Audit;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
// The people a line manager supervises — the same people the To-Do List's
// Staff feed shows, so each card's figure, list and section counts are the
// feed's. "Changed a person's record" reads the audit feed of changes to people.

async Task<AreaFigure> PeopleHistoryAsync(Raldalio.Client.IRaldalioApiClient api)
{
    // The log comes back capped at PeopleHistoryLimit entries, so it may not hold every change.
    var log = await Shared("people-log", () => api.GetPeopleLogAsync(PeopleHistoryLimit));
    var changes = log.Entries
        .Where(e => AuditEntryRules.IsChange(e.Outcome) && InTeams(e.TeamIds))
        .Select(e => (Entry: e, When: NzClock.ToNz(e.OccurredAt)))
        .OrderByDescending(x => x.When).ToList();
    // Only changes within 7 days of Today are counted, but the rows list every matching change in
    // the log, including older ones.
    var count = changes.Count(x => x.When >= Today.AddDays(-7));
    // When the log is full and every change in it, from any team, falls inside the week, older
    // changes in the week may have been cut off. Example: limit 100, 100 entries all inside the
    // week, 30 of them in the manager's teams, gives "30+" and "More than 30 changes".
    var more = count > 0 && log.Entries.Count >= PeopleHistoryLimit
        && log.Entries.Where(e => AuditEntryRules.IsChange(e.Outcome)).All(e => NzClock.ToNz(e.OccurredAt) >= Today.AddDays(-7));
    // The row detail joins the day with "by" and the performer's name, and leaves out the "by"
    // part when that name is null or empty.
    return new(more ? N(count) + "+" : N(count),
        count == 0 ? "No changes in the last 7 days." : (more ? "More than " : "") + Plural(count, "change", "changes") + " in the last 7 days.")
    {
        Rows = changes.Select(x => new AreaRow(
            x.Entry.UserName + " · " + (x.Entry.Description ?? "Changed the record"),
            string.Join(" · ", new[] { Day(x.When), x.Entry.PerformedByName is { Length: > 0 } by ? "by " + by : null }.Where(s => s != null)))).ToList(),
        Empty = "No changes recorded lately."
    };
}

/// <summary>
/// Both the notes and the journals readers fetch the feed through here, so both use the same
/// "caseload-feed" key.
/// </summary>
Task<Raldalio.Application.DTOs.Plan.CaseloadFeedDto> PeopleFeedAsync(Raldalio.Client.IRaldalioApiClient api)
    => Shared("caseload-feed", () => api.GetCaseloadFeedAsync());

async Task<AreaFigure> PeopleStaffNotesAsync(Raldalio.Client.IRaldalioApiClient api)
{
    // Notes about clients are left out, and the newest note comes first.
    var notes = (await PeopleFeedAsync(api)).Items
        .Where(i => i.Kind == "Note" && !i.AboutIsClient).OrderByDescending(i => i.When).ToList();
    // Distinct AboutId values give the number of people. Example: 5 notes about 3 people reads "5
    // notes about 3 staff".
    var people = notes.Select(i => i.AboutId).Distinct().Count();
    return new(N(notes.Count),
        notes.Count == 0 ? "No notes about your staff in the last 7 days."
            : Plural(notes.Count, "note", "notes") + " about " + Plural(people, "staff member", "staff") + " in the last 7 days.")
    {
        Rows = notes.Select(i => new AreaRow(i.About + " · " + (i.Title ?? i.Category ?? "Note"),
            Day(i.When) + " · by " + i.Author)).ToList(),
        Empty = "No notes about your staff in the last 7 days."
    };
}

async Task<AreaFigure> PeopleStaffJournalsAsync(Raldalio.Client.IRaldalioApiClient api)
{
    // Unlike notes, journals are not filtered on AboutIsClient.
    var journals = (await PeopleFeedAsync(api)).Items.Where(i => i.Kind == "Journal").ToList();
    // Entries with Status 1 are the ones reported as awaiting review, both in total and per
    // writer.
    var draft = journals.Count(i => i.Status == 1);
    // Writers are grouped by AuthorId, with the most entries first and ties ordered by the name on
    // the group's first entry. Example: A with 3 entries, then B and C with 2 each, in name order.
    var writers = journals.GroupBy(i => i.AuthorId).OrderByDescending(g => g.Count()).ThenBy(g => g.First().Author).ToList();
    return new(N(journals.Count),
        journals.Count == 0 ? "No journal entries in the last 7 days."
            : Plural(journals.Count, "entry", "entries") + " by " + Plural(writers.Count, "writer", "writers") + ", " + N(draft) + " awaiting review.")
    {
        Counts = [new("entries", N(journals.Count)),
                  new("writers", N(writers.Count)),
                  new("awaiting review", N(draft))],
        Rows = writers.Select(g =>
        {
            // The "awaiting review" suffix is added only when this writer has at least one entry
            // with Status 1.
            var awaiting = g.Count(i => i.Status == 1);
            return new AreaRow(g.First().Author, Plural(g.Count(), "entry", "entries") + " in the last 7 days"
                + (awaiting > 0 ? " · " + N(awaiting) + " awaiting review" : ""));
        }).ToList(),
        Empty = "No journal entries in the last 7 days."
    };
}

// Agreements and plans — the line manager's SM dashboard, over their own caseload.
Task<AreaFigure> ReadPlans(string card, Raldalio.Client.IRaldalioApiClient api) => card switch
{
    "plans-up-to-date" => PlansUpToDateAsync(api),
    "plans-routines-done" => PlanRoutinesDoneAsync(api),
    "assessments-overdue" => AssessmentsOverdueAsync(api),
    "assessments-due" => AssessmentsDueAsync(api),
    "agreements-to-chase" => AgreementsToChaseAsync(api),
    "staff-not-writing" => StaffNotWritingAsync(api),
    "journals-to-review" => JournalsToReviewAsync(api),
    "caseload-feed" => WhatsBeenWrittenAsync(api),
    "client-rate-shift" => ClientRateShiftAsync(api),
    "client-services" => ClientServicesAsync(api),
    "plans-by-manager" => PlansByManagerAsync(api),
    _ => null,
};
}
