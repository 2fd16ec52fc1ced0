/*
 * Builds the figures shown on manager cards for the approvals inbox and the People area. Each
 * reader fetches data through the API client and shapes it into an AreaFigure: a headline number,
 * a one-line detail, optional labelled counts, and rows. Most requests go through Shared under a
 * key made from the card's purpose, and usually TeamKey, while the team filter is read from
 * TeamIdsNow. ReadPeople maps a card key to its reader and returns null for any key it does not
 * know.
 */
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Training;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.People;
using System.Globalization;

namespace EvtaRel.UI.Manager;

/// <summary>The read side of the card panel: one method per card, one switch per area.</summary>
public sealed partial class AreaCardReads
{
    // ============================ Manage ============================

    /// <summary>What is waiting on the signed-in role - the approvals inbox, taken at its
    /// active state: <c>approve_pay_q</c>/<c>approve_expense</c>.</summary>
    private async Task<AreaFigure> FormsToApproveAsync(IRaldalioApiClient api, string typeKey)
    {
        // Any typeKey other than "expense" takes the pay-query path, which affects both the status
        // filter and the empty message.
        var expense = typeKey == "expense";
        var all = await PayFormsListAsync(api);
        // Sorting descending on a bool puts overdue forms first. Within each group the
        // longest-waiting form comes first, and forms with no WaitingSince go last because they
        // sort as DateTime.MaxValue.
        var mine = all
            .Where(f => f.TypeKey == typeKey && (expense ? f.Status == "approve_expense" : f.Status == "approve_pay_q"))
            .OrderByDescending(f => f.Overdue).ThenBy(f => f.WaitingSince ?? DateTime.MaxValue).ToList();

        var overdue = mine.Count(f => f.Overdue);
        var empty = expense ? "No expense claims are waiting for you." : "No pay queries are waiting for you.";
        // Min over a nullable selector returns null for an empty sequence rather than throwing, so
        // this is safe when nothing is overdue.
        var oldest = mine.Where(f => f.Overdue).Min(f => f.WaitingSince);
        string detail;
        // The first matching case wins. For example, three waiting forms with one overdue give the
        // detail "1 overdue." (as formatted by N), and zero forms give the empty message.
        if (mine.Count == 0) detail = empty;
        else if (overdue > 0) detail = $"{N(overdue)} overdue.";
        else if (oldest is { } o) detail = $"Due {Day(o)}.";
        else if (mine[0].WaitingSince is { } w) detail = $"Oldest waiting since {Day(w)}.";
        else detail = "Waiting for you to approve.";

        // The headline counts every waiting form, and the card is flagged only when at least one
        // is overdue. Each row shows the author and status, the submission day or "no date", and a
        // due marker for overdue forms.
        return new AreaFigure(N(mine.Count), detail, overdue > 0)
        {
            Counts =
            [
                new("waiting", N(mine.Count), false),
                new("overdue", N(overdue), overdue > 0)
            ],
            Rows = mine.Select(f => new AreaRow(
                $"{f.AuthorName} · {f.Status}",
                $"{f.SubmittedAt?.ToString("d MMM", CultureInfo.CurrentCulture) ?? "no date"}" +
                $"{(f.Overdue ? "  ·  due" : string.Empty)}",
                f.Overdue)).ToList(),
            Empty = empty
        };
    }

    // ============================ People ============================

    private Task<AreaFigure>? ReadPeople(string card, IRaldalioApiClient api) => card switch
    {
        "people-headcount" => PeopleHeadcountAsync(api),
        "people-coming-up" => PeopleComingUpAsync(api),
        "people-new-starters" => PeopleNewStartersAsync(api),
        "people-missing-records" => PeopleMissingRecordsAsync(api),
        "training-required-gaps" => PeopleTrainingRequiredAsync(api),
        "visas-right-to-work" => PeopleRightToWorkAsync(api),
        "training-first-aid-expiring" => PeopleFirstAidAsync(api),
        "training-in-progress" => PeopleCoursesAsync(api),
        "training-levels" => TrainingLevelsAsync(api),
        "training-required-complete" => TrainingRequiredCompleteAsync(api),
        "training-tidy-up" => PeopleTrainingTidyAsync(api),
        "supervisions-upcoming" => PeopleSupervisionsComingAsync(api),
        "supervisions-unfinished" => PeopleSupervisionsOpenAsync(api),
        "me-my-induction" => PeopleMyInductionAsync(api),
        "me-my-credentials" => PeopleMyCredentialsAsync(api),
        "me-my-manager" => ManagerReadAsync(api),
        "team-requests-waiting" => PeopleTeamRequestsAsync(api),
        "teams-health" => PeopleTeamsAttentionAsync(api),
        "people-history-recent" => PeopleHistoryAsync(api),
        "staff-notes-recent" => PeopleStaffNotesAsync(api),
        "staff-journals-written" => PeopleStaffJournalsAsync(api),
        "people-offboarding" => PeopleOffboardingAsync(api),
        _ => null
    };

    /// <summary>Everyone the signed-in user can see, split into staff and clients, with a row
    /// per position.</summary>
    private async Task<AreaFigure> PeopleHeadcountAsync(IRaldalioApiClient api)
    {
        // The lambda captures this local, so the facet call uses the team set as it stood when
        // this reader began.
        var teams = TeamIdsNow;
        // Apart from the false flag and the team ids, every filter is passed as null, so the
        // facets cover everyone visible within those teams.
        var facets = await Shared("user-facets" + TeamKey, () => api.GetUserFacetsAsync(
            null, null, null, null, null, null, null, false, teams,
            null, null, null, null, null, null,
            null, null, null, null, null, null, null, null, null));

        // The headline is the current count. The detail chooses the singular or plural word for
        // staff and clients according to each count, and the "ended" count reports terminated
        // users alongside.
        return new AreaFigure(
            N(facets.Current),
            facets.Current == 0
                ? "You cannot see anyone here."
                : $"{Plural(facets.Staff, "staff member", "staff")} and {Plural(facets.Clients, "client", "clients")}.",
            false)
        {
            Counts =
            [
                new("staff", N(facets.Staff), false),
                new("clients", N(facets.Clients), false),
                new("ended", N(facets.Terminated), false)
            ],
            Rows = facets.Positions
                .OrderByDescending(p => p.Count).ThenBy(p => p.Value)
                .Select(p => new AreaRow(p.Value, Plural(p.Count, "person", "people"), false))
                .ToList(),
            Empty = "You cannot see anyone here."
        };
    }

    /// <summary>Birthdays and work anniversaries coming up, soonest first.</summary>
    private async Task<AreaFigure> PeopleComingUpAsync(IRaldalioApiClient api)
    {
        // The kind keys are used twice: as the server-side filter and again to keep only matching
        // entries from each user's ComingUp list.
        var birthday = ComingUpRules.Key(ComingUpKind.Birthday);
        var anniversary = ComingUpRules.Key(ComingUpKind.Anniversary);
        var teams = TeamIdsNow;

        // Both requests are started before either is awaited, so they can be in flight together.
        // Each asks for page 1 of 50.
        var birthdaysRead = Shared("coming-birthday" + TeamKey, () => api.GetUsersAsync(
            null, null, null, null, null, null, null, null, null, null, null, false,
            null, null, null, teams, "coming", false, 1, 50,
            null, null, null, null, null, null, null, birthday, null, null, null));
        var anniversariesRead = Shared("coming-anniversary" + TeamKey, () => api.GetUsersAsync(
            null, null, null, null, null, null, null, null, null, null, null, false,
            null, null, null, teams, "coming", false, 1, 50,
            null, null, null, null, null, null, null, anniversary, null, null, null));

        var birthdays = await birthdaysRead;
        var anniversaries = await anniversariesRead;

        // A null ComingUp list counts as empty. The merged list is ordered by days until the
        // event, then by name, so a birthday in 2 days comes before an anniversary in 5.
        var events = birthdays.Items
            .SelectMany(u => (u.ComingUp ?? Array.Empty<ComingUpEventDto>())
                .Where(e => e.Kind == birthday)
                .Select(e => (Name: u.FullName, Event: e)))
            .Concat(anniversaries.Items
                .SelectMany(u => (u.ComingUp ?? Array.Empty<ComingUpEventDto>())
                    .Where(e => e.Kind == anniversary)
                    .Select(e => (Name: u.FullName, Event: e))))
            .OrderBy(x => x.Event.Days).ThenBy(x => x.Name)
            .ToList();

        // The total comes from the servers' TotalCount. It can exceed the number of rows, because
        // only the first 50 users of each kind are fetched.
        var total = birthdays.TotalCount + anniversaries.TotalCount;
        return new AreaFigure(
            N(total),
            total == 0
                ? "No birthdays or anniversaries coming up."
                : $"{Plural(birthdays.TotalCount, "birthday", "birthdays")} and {Plural(anniversaries.TotalCount, "work anniversary", "work anniversaries")} coming up.",
            false)
        {
            Counts =
            [
                new("birthdays", N(birthdays.TotalCount), false),
                new("anniversaries", N(anniversaries.TotalCount), false)
            ],
            Rows = events.Select(x =>
            {
                // An event with 0 days to go reads "today", and later events show their date.
                var when = x.Event.Days == 0 ? "today" : Day(x.Event.Date);
                // An anniversary with a known Years value shows the length of service, for example
                // "5 years" (as worded by Plural). Without it, the row falls back to a generic
                // label.
                var detail = x.Event.Kind == birthday
                    ? $"Birthday · {when}"
                    : x.Event.Years is { } years
                        ? $"{Plural(years, "year", "years")} · {when}"
                        : $"Work anniversary · {when}";
                return new AreaRow(x.Name, detail, false);
            }).ToList(),
            Empty = "No birthdays or anniversaries coming up."
        };
    }

    /// <summary>Staff hired in the last 30 days, newest first.</summary>
    private async Task<AreaFigure> PeopleNewStartersAsync(IRaldalioApiClient api)
    {
        // The window runs from 30 days before Today up to Today, and both ends are passed to the
        // user query.
        var from = Today.AddDays(-30);
        var teams = TeamIdsNow;
        // The key includes today's date as well as TeamKey, so the shared key changes each day.
        // Only staff are requested, up to 100 on the first page.
        var starters = await Shared($"new-starters-{Today:yyyyMMdd}{TeamKey}", () => api.GetUsersAsync(
            [UserType.Staff], null, true, null, null, null, null, null, null, null, null, false,
            null, from, Today, teams, null, false, 1, 100,
            null, null, null, null, null, null, null, null, null, null, null));

        // Users without a hire date sort as DateTime.MinValue and so appear last. Ties are broken
        // by name.
        var rows = starters.Items
            .OrderByDescending(u => u.HireDate ?? DateTime.MinValue)
            .ThenBy(u => u.FullName)
            .ToList();

        return new AreaFigure(
            N(starters.TotalCount),
            starters.TotalCount == 0
                ? "Nobody has started in the last 30 days."
                : $"{Plural(starters.TotalCount, "staff member", "staff")} started in the last 30 days.",
            false)
        {
            Rows = rows.Select(u => new AreaRow(
                u.FullName,
                string.Join(" · ", new[]
                {
                    u.Position ?? u.RoleName,
                    u.PrimaryTeamName,
                    u.HireDate is { } hired ? $"started {Day(hired)}" : null
                }.Where(x => !string.IsNullOrWhiteSpace(x))),
                false)).ToList(),
            Empty = "Nobody has started in the last 30 days."
        };
    }

    /// <summary>
    /// A missing-record row is treated as training when its requirement key starts with "train_",
    /// compared ordinally, so the match is case-sensitive.
    /// </summary>
    private static bool PeopleIsTraining(MissingRecordRowDto r) =>
        r.RequirementKey.StartsWith("train_", StringComparison.Ordinal);

    /// <summary>
    /// The training centre is shared under a fixed key that has no TeamKey suffix.
    /// </summary>
    private Task<TrainingCentreDto> PeopleTrainingAsync(IRaldalioApiClient api) =>
        Shared<TrainingCentreDto>("training-centre", api.GetTrainingCentreAsync);
}
