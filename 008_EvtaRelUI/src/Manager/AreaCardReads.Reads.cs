/*
 * Builds the dashboard's area figures: each card method reads from the API through Shared under a
 * string key, narrows the rows to the viewer's teams with InTeams or InTeam, and folds them into
 * an AreaFigure holding a headline, a line, a warn flag, Counts, Rows, an Empty text and sometimes
 * a Chart. Reads used by several cards (missing records, service lines, the payment queue, funding
 * authorisations, the houses centre) go through one key and a small helper, then each card filters
 * its own view. Keys carry the viewer, the date or the period wherever the answer depends on them.
 * TeamReach narrows the team set for the length of one read, and Worked turns a refusal into a
 * null value so a card can leave out that part.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Dashboard.Charts;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Client.Funding;
using Raldalio.Client.Governance;
using Raldalio.Client.Property;
using Raldalio.Client.Visitors;
using Raldalio.Core;
using Raldalio.Core.Comms;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using Raldalio.Core.Offline;
using Raldalio.Core.Payroll;
using Raldalio.Core.People;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Admin;

namespace EvtaRel.UI.Manager;

/// <summary>The shared reads and small rules the area cards' pieces call.</summary>
public sealed partial class AreaCardReads
{
    /// <summary>The governance centre, read once and indexed, for every governance card.</summary>
    private Task<GovIndex> GovReadAsync(IRaldalioApiClient api) =>
        Shared("governance", async () => new GovIndex(await api.GetGovernanceAsync() ?? new()));

    /// <summary>The property centre, indexed for today, for the transport, facilities and stock cards.</summary>
    private Task<PropertyIndex> PropertyAsync(IRaldalioApiClient api) =>
        Shared($"property-centre-{Today:yyyyMMdd}", async () => new PropertyIndex(await api.GetPropertyCentreAsync(), Today));

    /// <summary>The houses centre, for the residential cards.</summary>
    private Task<HousesCentreDto> ResHousesCentreAsync(IRaldalioApiClient api) =>
        Shared("houses-centre", async () => await api.GetHousesCentreAsync() ?? new HousesCentreDto());

    /// <summary>
    /// The teams the viewer leads on the roster and their names, or null when the viewer leads none.
    /// </summary>
    private async Task<(int[] TeamIds, string TeamName)?> RosterHomeTeamAsync(IRaldalioApiClient api)
    {
        // The appointment centre is shared under one key; its Viewer carries the home team ids and
        // the leader flag.
        var centre = await Shared("appointment-centre", api.GetAppointmentCentreAsync);
        // Prefers the list of home teams, then the single HomeTeamId, else nothing; HomeTeamIds
        // empty with HomeTeamId 4 gives [4].
        var ids = centre.Viewer.HomeTeamIds.Count > 0 ? centre.Viewer.HomeTeamIds
            : centre.Viewer.HomeTeamId is { } one ? [one] : [];
        // A viewer who leads nothing, or has no home team, gets null, which MyApprovalsAsync turns
        // into its no-team figure.
        if (!centre.Viewer.IsLeader || ids.Count == 0) return null;
        var names = centre.Teams.Where(t => ids.Contains(t.Id)).Select(t => t.Name).ToList();
        // Names of the matching teams are joined with " and "; when no id matches a team in the
        // centre the text falls back to "your team".
        return ([.. ids], names.Count == 0 ? "your team" : string.Join(" and ", names));
    }

    /// <summary>A shift with nobody on it, open for cover.</summary>
    private static bool IsOpen(ApptShiftCardDto s) => s.WorkerId is null && RosterBits.Live(s);

    /// <summary>Missed shifts first, then those with nobody on them, then the rest.</summary>
    private static int RowOrder(ApptShiftCardDto s) => s.Missed ? 0 : IsOpen(s) ? 1 : 2;

    /// <summary>
    /// The date a staff review row is due on: the probation end when it comes before the next
    /// review (flag set), else the review's own due date.
    /// </summary>
    private static (DateTime? Date, bool Probation) ReviewDate(StaffReviewDueRowDto r) =>
        r.ProbationEndsOn is { } p && (r.DueOn is not { } d || p < d) ? (p.Date, true) : (r.DueOn?.Date, false);

    /// <summary>
    /// A probation row always reads "Probation review"; otherwise the review's own name, or
    /// "Review" when that is blank.
    /// </summary>
    private static string ReviewState(StaffReviewDueRowDto r, bool probation) =>
        probation ? "Probation review" : string.IsNullOrWhiteSpace(r.ReviewName) ? "Review" : r.ReviewName;

    /// <summary>An expired or failed record.</summary>
    private static bool IsLapsed(MissingState s) => s is MissingState.Expired or MissingState.Failed;

    /// <summary>
    /// One shared read of missing records serves every people card; this narrows it to the rows
    /// within the viewer's teams.
    /// </summary>
    private async Task<List<MissingRecordRowDto>> PeopleGapsAsync(IRaldalioApiClient api) =>
        [.. (await Shared("missing-records", api.GetMissingRecordsAsync)).Rows.Where(r => InTeams(r.TeamIds))];

    /// <summary>Every gap in the records people must hold: missing, expired or failed, and expiring.</summary>
    private async Task<AreaFigure> PeopleMissingRecordsAsync(IRaldalioApiClient api)
    {
        // The unfiltered read is kept only for its WindowDays, which the chart needs; the same key
        // makes it the read PeopleGapsAsync filters.
        var all = await Shared("missing-records", api.GetMissingRecordsAsync);
        var gaps = await PeopleGapsAsync(api);
        int lapsed = gaps.Count(r => IsLapsed(r.State));
        // One group per person, with the most expired or failed records first, then the most gaps,
        // then by name; a person with one expired and one missing sorts ahead of one with three
        // missing.
        var people = gaps.GroupBy(r => r.UserId)
            .OrderByDescending(g => g.Count(r => IsLapsed(r.State))).ThenByDescending(g => g.Count()).ThenBy(g => g.First().Name).ToList();
        // The headline counts gaps, not people, and any expired or failed record warns; each
        // person's row lists their distinct items, using RequirementKey where the item is blank.
        return new AreaFigure(N(gaps.Count),
            gaps.Count == 0 ? "No required record is missing." : $"{Plural(gaps.Count, "gap", "gaps")} across {Plural(people.Count, "person", "people")}.",
            lapsed > 0)
        {
            Counts =
            [
                new("missing", N(gaps.Count(r => r.State == MissingState.Missing))),
                new("expired or failed", N(lapsed), lapsed > 0),
                new("expiring", N(gaps.Count(r => r.State == MissingState.Expiring))),
            ],
            Rows = people.Select(g => new AreaRow(g.First().Name,
                string.Join(", ", g.Select(r => string.IsNullOrWhiteSpace(r.Item) ? r.RequirementKey : r.Item).Distinct()),
                g.Any(r => IsLapsed(r.State)))).ToList(),
            Empty = "No required record is missing.",
            Chart = CredentialsChart(gaps, all.WindowDays),
        };
    }

    /// <summary>Records that have lapsed or are running out, the soonest first.</summary>
    private async Task<AreaFigure> CredentialsAsync(IRaldalioApiClient api)
    {
        // Only WindowDays is read from the unfiltered result, for the line's "within N days".
        var all = await Shared("missing-records", api.GetMissingRecordsAsync);
        // Missing rows have no date and are dropped; the rest sort by expiry, else the failed
        // date, else the earliest possible date, so an undated lapsed record leads.
        var dated = (await PeopleGapsAsync(api)).Where(r => r.State != MissingState.Missing)
            .OrderBy(r => r.Expires ?? r.FailedOn ?? DateTime.MinValue).ThenBy(r => r.Name).ToList();
        // The expiring count is taken as everything left after the lapsed ones; five dated rows
        // with two lapsed read "2 expired or failed, 3 expiring".
        int lapsed = dated.Count(r => IsLapsed(r.State));
        return new AreaFigure(N(dated.Count),
            dated.Count == 0 ? "No record has lapsed or runs out soon."
            : $"{N(lapsed)} expired or failed, {N(dated.Count - lapsed)} expiring within {Plural(all.WindowDays, "day", "days")}.",
            lapsed > 0)
        {
            Counts = [new("expired or failed", N(lapsed), lapsed > 0), new("expiring", N(dated.Count - lapsed))],
            Rows = dated.Select(r => new AreaRow($"{r.Name} · {(string.IsNullOrWhiteSpace(r.Item) ? r.RequirementKey : r.Item)}",
                r.State == MissingState.Expiring ? "Expires " + (r.Expires is { } e ? Day(e) : "soon")
                : r.State == MissingState.Failed ? "Failed" + (r.FailedOn is { } f ? " " + Day(f) : "")
                : "Expired" + (r.Expires is { } x ? " " + Day(x) : ""),
                IsLapsed(r.State))).ToList(),
            Empty = "No record has lapsed or runs out soon.",
        };
    }

    /// <summary>Staff reviews late or due in the next 30 days, the latest first.</summary>
    private async Task<AreaFigure> ReviewsDueAsync(IRaldalioApiClient api)
    {
        // Reviews due, narrowed to the viewer's teams; rows already with the reviewer are only
        // counted, never listed.
        var staff = (await Shared("staff-reviews-due", api.GetStaffReviewsDueAsync)).Rows.Where(r => InTeams(r.TeamIds)).ToList();
        var today = Today;
        // Each row takes its date from ReviewDate; rows with no date or due more than 30 days
        // ahead are dropped, while late rows stay however old they are.
        var dated = staff.Where(r => !r.WithReviewer).Select(r => (Row: r, When: ReviewDate(r))).Where(x => x.When.Date is { } d && d <= today.AddDays(30))
            .OrderBy(x => x.When.Date).ToList();
        // Late means strictly before today, so a review due today counts as due, not late.
        int late = dated.Count(x => x.When.Date < today);
        // The headline is the late count; the "No one has a review set" line appears only when the
        // teams have no rows at all.
        return new AreaFigure(N(late),
            staff.Count == 0 ? "No one has a review set." : $"{N(late)} late, {N(dated.Count - late)} due in the next 30 days.",
            late > 0)
        {
            Counts = [new("late", N(late), late > 0), new("due in 30 days", N(dated.Count - late)), new("with the reviewer", N(staff.Count(r => r.WithReviewer)))],
            Rows = dated.Select(x => new AreaRow(x.Row.Name, $"{ReviewState(x.Row, x.When.Probation)} · {(x.When.Date < today ? "was due" : "due")} {Day(x.When.Date!.Value)}",
                x.When.Date < today)).ToList(),
            Empty = "No review is late or due in the next 30 days.",
            Chart = staff.Count == 0 ? null : ReviewsChart(staff, today),
        };
    }

    /// <summary>People who have left with checks still open, the longest gone first.</summary>
    private async Task<AreaFigure> PeopleOffboardingAsync(IRaldalioApiClient api)
    {
        // Only people with at least one check still open, the earliest leaver first.
        var open = (await Shared("offboarding", api.GetOffboardingListAsync)).Where(r => r.Open > 0).OrderBy(r => r.LeftOn).ToList();
        // The warn flag and the warned count come from anyone still holding property, not from the
        // number of open checks.
        int property = open.Count(r => r.PropertyOut);
        return new AreaFigure(N(open.Count),
            open.Count == 0 ? "No one who left has checks open." : $"{Plural(open.Count, "person has", "people have")} left with checks open.",
            property > 0)
        {
            Counts = [new("checks open", N(open.Sum(r => r.Open))), new("holding property", N(property), property > 0)],
            Rows = open.Select(r => new AreaRow(r.Name,
                RosterBits.Join($"Left {Day(r.LeftOn)}", $"{N(r.Done)} of {N(r.Done + r.Open)} checks done", r.Holding) ?? "", r.PropertyOut)).ToList(),
            Empty = "No one who left has checks open.",
        };
    }

    /// <summary>
    /// A TeamId of 0 reaches InTeam as null rather than as a team id.
    /// </summary>
    private async Task<List<TrainingRequiredRowDto>> TrainingRequiredRowsAsync(IRaldalioApiClient api) =>
        [.. (await Shared("training-required", api.GetTrainingRequiredChartAsync)).Rows.Where(r => InTeam(r.TeamId == 0 ? null : r.TeamId))];

    /// <summary>The required courses people have not started or have let expire, the most first.</summary>
    private async Task<AreaFigure> PeopleTrainingRequiredAsync(IRaldalioApiClient api)
    {
        // Rows come per course and team, so grouping by CourseId sums them; courses with nothing
        // not started or expired are dropped, and the most gaps lead, then by name.
        var courses = (await TrainingRequiredRowsAsync(api)).GroupBy(r => r.CourseId)
            .Select(g => (Name: g.First().CourseName, NotStarted: g.Sum(r => r.NotStarted), Expired: g.Sum(r => r.Expired)))
            .Where(c => c.NotStarted + c.Expired > 0).OrderByDescending(c => c.NotStarted + c.Expired).ThenBy(c => c.Name).ToList();
        // Not started is worked out as gaps less expired: seven gaps with two expired shows five
        // not started.
        int gaps = courses.Sum(c => c.NotStarted + c.Expired), expired = courses.Sum(c => c.Expired);
        return new AreaFigure(N(gaps),
            gaps == 0 ? "Everyone has started every required course." : $"Across {Plural(courses.Count, "required course", "required courses")}.",
            expired > 0)
        {
            Counts = [new("not started", N(gaps - expired)), new("expired", N(expired), expired > 0)],
            Rows = courses.Select(c => new AreaRow(c.Name, $"{N(c.NotStarted)} not started · {N(c.Expired)} expired", c.Expired > 0)).ToList(),
            Empty = "Everyone has started every required course.",
        };
    }

    /// <summary>How far through the required courses people are, course by course, the least complete first.</summary>
    private async Task<AreaFigure> TrainingRequiredCompleteAsync(IRaldalioApiClient api)
    {
        var rows = await TrainingRequiredRowsAsync(api);
        // Every learner counted against a course in any of the four states.
        int Total(IEnumerable<TrainingRequiredRowDto> r) => r.Sum(x => x.Complete + x.InProgress + x.Expired + x.NotStarted);
        // Courses with no learners are dropped before a share is taken, so TrainingShare never
        // gets a zero total here; the least complete course comes first.
        var courses = rows.GroupBy(r => r.CourseId).Where(g => Total(g) > 0)
            .Select(g => (Name: g.First().CourseName, Share: TrainingShare(g.Sum(r => r.Complete), Total(g)), Left: Total(g) - g.Sum(r => r.Complete)))
            .OrderBy(c => c.Share).ThenBy(c => c.Name).ToList();
        // The overall share runs over every row, and courses dropped for a zero total add nothing
        // to either sum.
        int share = TrainingShare(rows.Sum(r => r.Complete), Total(rows));
        // With no course the headline is an en dash; this card never warns.
        return new AreaFigure(courses.Count == 0 ? "–" : share + "%",
            courses.Count == 0 ? "No course is required." : $"Of what is required, across {Plural(courses.Count, "course", "courses")}.",
            false)
        {
            Counts = [new("complete", share + "%"), new("courses under 100%", N(courses.Count(c => c.Share < 100)))],
            Rows = courses.Select(c => new AreaRow(c.Name, $"{c.Share}% complete · {N(c.Left)} to go", false)).ToList(),
            Empty = "No course is required.",
        };
    }

    /// <summary>Journal entries waiting on the viewer's review, the longest waiting first.</summary>
    private async Task<AreaFigure> JournalsToReviewAsync(IRaldalioApiClient api)
    {
        // The queue is shared; ToReview is listed and Returned is only counted.
        var queue = await Shared("journal-review-queue", api.GetJournalReviewQueueAsync);
        var rows = queue.ToReview.OrderBy(r => r.Since).ToList();
        // A week or more means waiting since seven days ago or earlier: with today the 10th, an
        // entry waiting since the 3rd counts.
        int week = rows.Count(r => r.Since.Date <= Today.AddDays(-7));
        return new AreaFigure(N(rows.Count),
            rows.Count == 0 ? "No journal entry is waiting on your review." : $"{N(week)} waiting a week or more, {N(queue.Returned.Count)} sent back to the writer.",
            week > 0)
        {
            Counts = [new("to review", N(rows.Count)), new("a week or more", N(week), week > 0), new("sent back", N(queue.Returned.Count))],
            Rows = rows.Select(r => new AreaRow($"{r.Client} · {r.Type}", $"by {r.Author} · waiting since {Day(r.Since)}", r.Since.Date <= Today.AddDays(-7))).ToList(),
            Empty = "No journal entry is waiting on your review.",
        };
    }

    /// <summary>Routine check-ins done of those due so far, with the clients whose routines went undone first.</summary>
    private async Task<AreaFigure> PlanRoutinesDoneAsync(IRaldalioApiClient api)
    {
        var chart = await Shared("routines-done", api.GetRoutinesDoneChartAsync);
        // Clients outside the teams, or with no routine due, are dropped before anything is
        // summed.
        var clients = chart.Clients.Where(c => InTeams(c.TeamIds) && c.Routines > 0).ToList();
        int due = clients.Sum(c => c.Routines), done = clients.Sum(c => c.Done), unanswered = clients.Sum(c => c.NotAnswered);
        // Only clients with routines not answered or with no shift are listed, most first; NotDone
        // is counted but does not put a client in the rows.
        var gaps = clients.Where(c => c.NotAnswered + c.NoShift > 0).OrderByDescending(c => c.NotAnswered + c.NoShift).ThenBy(c => c.Name).ToList();
        // The headline is done as a share of due; only unanswered routines warn, not those with no
        // shift.
        return new AreaFigure(due == 0 ? "–" : TrainingShare(done, due) + "%",
            due == 0 ? "No routine was due." : $"{N(done)} of {Plural(due, "routine", "routines")} done since {Day(chart.From)}.",
            unanswered > 0)
        {
            Counts = [new("done", N(done)), new("not done", N(clients.Sum(c => c.NotDone))), new("not answered", N(unanswered), unanswered > 0), new("no shift", N(clients.Sum(c => c.NoShift)))],
            Rows = gaps.Select(c => new AreaRow(c.Name, $"{N(c.Done)} of {N(c.Routines)} done · {N(c.NotAnswered)} not answered · {N(c.NoShift)} with no shift", c.NotAnswered > 0)).ToList(),
            Empty = "Every routine due was answered.",
        };
    }

    /// <summary>The selectors the card scopes pass to their queries.</summary>
    private static class Selectors
    {
        /// <summary>A line with hours planned against it.</summary>
        public static bool IsPlannedLine(ApptPeopleHoursLineDto l) => l.PlannedHours > 0;
        /// <summary>
        /// The complement of IsPlannedLine, so a line with null PlannedHours counts as unplanned.
        /// </summary>
        public static bool IsUnplannedLine(ApptPeopleHoursLineDto l) => !IsPlannedLine(l);
        /// <summary>
        /// Null planned hours read as zero.
        /// </summary>
        public static double PlannedOf(ApptPeopleHoursLineDto l) => l.PlannedHours ?? 0;
        public static double RosteredOf(ApptPeopleHoursLineDto l) => l.RosteredHours;
        public static double WorkedOf(ApptPeopleHoursLineDto l) => l.WorkedHours;
        /// <summary>On a line with nothing planned every rostered hour is unplanned.</summary>
        public static double UnplannedHoursOf(ApptPeopleHoursLineDto l) => l.RosteredHours;
        public static string? LeaderOf(ApptPeopleHoursLineDto l) => l.LeaderName;
        /// <summary>
        /// Blank or whitespace names count as unnamed.
        /// </summary>
        public static bool IsNamed(string? name) => !string.IsNullOrWhiteSpace(name);
        /// <summary>
        /// Tests only for null, so an empty string still counts as a part, unlike IsNamed.
        /// </summary>
        public static bool IsPart(string? part) => part is not null;
        public static int? OfficeIdOf(Raldalio.Application.DTOs.Property.PropertyItemRowDto i) => i.OfficeId;
        /// <summary>Offices holding the most come first.</summary>
        public static int OfficeOrder(IGrouping<int?, Raldalio.Application.DTOs.Property.PropertyItemRowDto> o) => o.Count();
    }

    /// <summary>
    /// Runs a read and hands back its result, or null with the reason when the user is refused it,
    /// so a card can leave out the part it may not see.
    /// </summary>
    private static async Task<(T? Value, Exception? Refusal)> Worked<T>(Func<Task<T>> read) where T : class
    {
        // A successful read returns (value, null); only exceptions Refused accepts become (null,
        // ex), and any other failure reaches the card.
        try { return (await read(), null); }
        catch (Exception ex) when (Refused(ex)) { return (null, ex); }
    }

    /// <summary>Every row of the viewer's To do list, shaped the way the To do list shows them.</summary>
    private async Task<List<ToDoListRow>> CommsToDoListAllAsync(IRaldalioApiClient api) =>
        [.. (await Shared("to-do-list", api.GetManagerToDoListAsync)).Select(d => ToDoListRows.From(d, Today))];

    /// <summary>
    /// Shifts with nobody on them and shifts to check, from the shared appointment counts.
    /// </summary>
    public async Task<AreaFigure> CoverReadAsync(IRaldalioApiClient api)
    {
        // The cast gives the null teams argument a type; the counts are shared under one key.
        ApptCountsDto counts = await Shared("appointment-counts", () => api.GetAppointmentCountsAsync((IReadOnlyCollection<int>?)null));
        // The headline is open cover, warned by CoverCritical; a holidays-short count is added
        // only when above zero, and it always warns.
        return new AreaFigure(
            N(counts.CoverOpen),
            $"{Plural(counts.CoverOpen, "shift has", "shifts have")} nobody on them in the next two weeks. {Plural(counts.ReviewToCheck, "shift", "shifts")} to check.",
            counts.CoverCritical)
        {
            Counts =
            [
                new AreaCount("to cover", N(counts.CoverOpen), counts.CoverCritical),
                new AreaCount("to check", N(counts.ReviewToCheck), false),
                .. (counts.HolidaysShort > 0 ? new[] { new AreaCount("holidays short", N(counts.HolidaysShort), true) } : [])
            ]
        };
    }

    /// <summary>An open shift's headline: when it is and what kind of work.</summary>
    private static string OfferTitle(ApptOpenShiftDto o) =>
        RosterBits.Join(RosterBits.Times(o.Start, o.End), o.Kind) ?? RosterBits.Times(o.Start, o.End);

    /// <summary>Open shifts offered to the viewer and those they asked for, soonest first.</summary>
    private async Task<AreaFigure> RosterMyOpenShiftsAsync(IRaldalioApiClient api)
    {
        // The viewer's id is part of the key, so each viewer's open shifts are shared apart.
        var me = await MeAsync(api);
        var cover = await Shared($"my-open-shifts-{me}", api.GetMyOpenShiftsAsync);
        // Shifts the viewer has already asked for, soonest first; their keys are handed to
        // OffersToMe.
        var asked = cover.Open.Where(o => o.Asked).OrderBy(o => o.Start).ToList();
        // Offers are put in start order before OffersToMe turns them into rows, with the asked
        // keys and the server's Now.
        var offers = OffersToMe(cover.Offers.OrderBy(o => o.Start), [.. asked.Select(o => o.Key)], cover.Now);
        // Open shifts the viewer has not asked for but is allowed to.
        int canAsk = cover.Open.Count(o => !o.Asked && o.CanAsk);
        // The headline counts offers only; the asked-for rows follow the offer rows, and any offer
        // row with Warn warns the figure.
        return new AreaFigure(N(offers.Count),
            offers.Count == 0 && asked.Count == 0 ? $"No shift is offered to you. {Plural(canAsk, "open shift", "open shifts")} you can ask for."
            : $"{Plural(offers.Count, "shift", "shifts")} offered to you, {N(asked.Count)} you asked for.",
            offers.Any(r => r.Warn))
        {
            Counts = [new("offered", N(offers.Count), offers.Any(r => r.Warn)), new("asked for", N(asked.Count)), new("open to ask", N(canAsk))],
            Rows = [.. offers, .. asked.Select(o => new AreaRow(OfferTitle(o), RosterBits.Join("You asked for it", o.Suburb), false))],
            Empty = "No shift is offered to you.",
        };
    }

    /// <summary>Leave cover the viewer is asked for or gives, and the cover for the people they manage.</summary>
    private async Task<AreaFigure> RosterLeaveCoverAsync(IRaldalioApiClient api)
    {
        var board = await Shared("leave-cover-board", api.GetLeaveCoverBoardAsync);
        var me = board.ViewerUserId;
        // LeaveCovers gives the three counts for this viewer.
        var (asked, covering, covered) = LeaveCovers(board.Covers, me);
        // Kept are covers where the viewer covers or manages, still asked or accepted, whose last
        // day is today or later; requests waiting on the viewer's answer sort first (true before
        // false in descending order), then by start.
        var rows = board.Covers.Where(c => (c.CoverUserId == me || c.ManagerUserId == me) && c.State is LeaveCoverState.Asked or LeaveCoverState.Accepted
                && c.LastDay.Date >= Today)
            .OrderByDescending(c => c.State == LeaveCoverState.Asked && c.CoverUserId == me).ThenBy(c => c.FromDate).ToList();
        // The headline and the warning are the requests the viewer has yet to answer.
        return new AreaFigure(N(asked),
            asked == 0 ? "No one is asking you to cover." : $"{Plural(asked, "person asks", "people ask")} you to cover their leave.",
            asked > 0)
        {
            Counts = [new("asked of you", N(asked), asked > 0), new("you cover", N(covering)), new("covering yours", N(covered))],
            Rows = rows.Select(c => new AreaRow(c.CoverUserId == me ? c.ManagerName + " · " + c.TeamName : c.CoverName + " covers " + c.TeamName,
                $"{(c.State == LeaveCoverState.Asked ? "Asked" : "Covering")} · {Day(c.FromDate)} to {Day(c.LastDay)}",
                c.State == LeaveCoverState.Asked && c.CoverUserId == me)).ToList(),
            Empty = "No leave cover is asked or running.",
        };
    }

    /// <summary>Workers whose worked time waits on a check, the ones waiting over a week marked.</summary>
    private async Task<AreaFigure> RosterVarianceAsync(IRaldalioApiClient api)
    {
        // Rows come from ShiftsToReview with a seven-day cut-off and are shown as they are; the
        // late count is those marked Warn.
        var rows = await ShiftsToReview(api, TeamIdsNow!, Today.AddDays(-7));
        int late = rows.Count(r => r.Warn);
        return new AreaFigure(N(rows.Count),
            rows.Count == 0 ? "No worked time is waiting to be checked." : $"{Plural(rows.Count, "worker has", "workers have")} shifts to check, {N(late)} waiting over a week.",
            late > 0)
        {
            Counts = [new("workers", N(rows.Count)), new("over a week", N(late), late > 0)],
            Rows = rows,
            Empty = "No worked time is waiting to be checked.",
        };
    }

    /// <summary>The funding authorisations still running, within the viewer's teams' reach.</summary>
    private async Task<List<FundingAuthorisationRowDto>> FundingRunningAsync(IRaldalioApiClient api) =>
        [.. (await Shared("funding-authorisations", api.GetFundingAuthorisationsAsync)).Where(r => !r.Ended)];

    /// <summary>How much of the running allocations is used, against what is allowed by now.</summary>
    private async Task<AreaFigure> AllocationUsedAsync(IRaldalioApiClient api)
    {
        var running = await FundingRunningAsync(api);
        // Both shares are taken against the total allocation; the figure warns when used runs
        // ahead of allowed, such as 60% used against 50% allowed.
        var percent = FundingText.Percent(running.Sum(r => r.Spent), running.Sum(r => r.Allocation));
        var allowed = FundingText.Percent(running.Sum(r => r.AllowedToDate), running.Sum(r => r.Allocation));
        var line = running.Count == 0 ? "No funding is running." : $"{Plural(running.Count, "authorisation", "authorisations")} running.";
        // With nothing running the headline is an en dash and no chart is built.
        return new AreaFigure(running.Count == 0 ? "–" : percent + "%", line, percent > allowed)
        {
            Counts = [new("used", percent + "%", percent > allowed), new("allowed by now", allowed + "%")],
            Empty = "No funding is running.",
            Chart = running.Count == 0 ? null : AllocationChart(running, line),
        };
    }

    /// <summary>The running authorisations in one pace state, the furthest off pace first.</summary>
    private async Task<AreaFigure> FundingPaceStateAsync(IRaldalioApiClient api, FundingPaceStatus pace, string word, string none)
    {
        // Off pace either way, so the largest absolute variance comes first, then by client.
        var rows = (await FundingRunningAsync(api)).Where(r => r.Status == pace)
            .OrderByDescending(r => Math.Abs(r.Variance)).ThenBy(r => r.ClientName).ToList();
        // The count labelled "over by a quarter" is the rows IsOverRun accepts, and those rows
        // also warn.
        int far = rows.Count(IsOverRun);
        // The same method serves both pace cards; only the overspending state warns, and only when
        // it has rows.
        return new AreaFigure(N(rows.Count), rows.Count == 0 ? none : $"{Plural(rows.Count, "service", "services")} {word}.",
            pace == FundingPaceStatus.Overspending && rows.Count > 0)
        {
            Counts = [new(word, N(rows.Count), pace == FundingPaceStatus.Overspending && rows.Count > 0), new("over by a quarter", N(far), far > 0)],
            Rows = rows.Select(r => new AreaRow($"{r.ClientName} · {r.ServiceName}",
                RosterBits.Join($"{FundingText.Percent(r.Spent, r.Allocation)}% used, {FundingText.Percent(r.AllowedToDate, r.Allocation)}% allowed",
                    $"{r.WeeksLeft} weeks left", r.CoordinatorName) ?? "", IsOverRun(r))).ToList(),
            Empty = none,
        };
    }

    /// <summary>
    /// Overspending card: the shared pace method with its own word and empty text.
    /// </summary>
    private Task<AreaFigure> OverspendingAsync(IRaldalioApiClient api) =>
        FundingPaceStateAsync(api, FundingPaceStatus.Overspending, "overspending", "No service is spending ahead of pace.");

    /// <summary>
    /// Underspending card: the same method with the underspending word and text.
    /// </summary>
    private Task<AreaFigure> UnderspendingAsync(IRaldalioApiClient api) =>
        FundingPaceStateAsync(api, FundingPaceStatus.Underspending, "underspending", "No service is spending behind pace.");

    /// <summary>The running authorisations by pace: on track, overspending and underspending.</summary>
    private async Task<AreaFigure> FundingPaceAsync(IRaldalioApiClient api)
    {
        var running = await FundingRunningAsync(api);
        // Counts the running authorisations in one pace state, for the headline and the Counts.
        int Of(FundingPaceStatus p) => running.Count(r => r.Status == p);
        int over = Of(FundingPaceStatus.Overspending);
        // Reads like "12 of 15": on track out of all running.
        return new AreaFigure(N(Of(FundingPaceStatus.OnTrack)) + " of " + N(running.Count),
            running.Count == 0 ? "No funding is running." : $"On track. {N(over)} overspending, {N(Of(FundingPaceStatus.Underspending))} underspending.",
            over > 0)
        {
            // Counts follow Paces, warning only on overspending with rows; the rows bucket each
            // authorisation by spent as a share of allowed-to-date into the PaceSteps ranges, low
            // end included and high end not, and skip empty steps.
            Counts = [.. Paces.Select(p => new AreaCount(p.K.Label, N(Of(p.P)), p.P == FundingPaceStatus.Overspending && Of(p.P) > 0))],
            Rows = [.. PaceSteps.Select(st => (st.Label, Count: running.Count(r => FundingText.Percent(r.Spent, r.AllowedToDate) is var pct && pct >= st.MinPct && pct < st.MaxPct)))
                .Where(x => x.Count > 0).Select(x => new AreaRow(x.Label + " of pace", Plural(x.Count, "service", "services"), false))],
            Empty = "No funding is running.",
        };
    }

    /// <summary>Direct credits not yet run, the overdue first, then the last ones run.</summary>
    private async Task<AreaFigure> DirectCreditsAsync(IRaldalioApiClient api)
    {
        var credits = await Shared("direct-credits", api.GetDirectCreditsAsync);
        // Open or file-made credits, the overdue first (true sorts ahead in descending order),
        // then by processing date with undated ones last.
        var open = credits.Where(c => c.Status is DirectCreditStatus.Open or DirectCreditStatus.FileMade)
            .OrderByDescending(IsOverdueCredit).ThenBy(c => c.ProcessingDate ?? DateTime.MaxValue).ToList();
        int overdue = open.Count(IsOverdueCredit);
        // The headline is all credits to run; only those past processing warn.
        return new AreaFigure(N(open.Count),
            open.Count == 0 ? "No direct credit is waiting to run." : $"{Plural(open.Count, "direct credit", "direct credits")} to run, {N(overdue)} past processing.",
            overdue > 0)
        {
            Counts = [new("to run", N(open.Count)), new("past processing", N(overdue), overdue > 0), new("claims", N(open.Sum(c => c.Claims)))],
            Rows = open.Select(c => new AreaRow((c.Reference ?? "Direct credit") + " · " + c.StatusWord,
                Plural(c.Claims, "claim", "claims") + (c.ProcessingDate is { } d ? " · processing " + Day(d) : ""), IsOverdueCredit(c))).ToList(),
            Empty = "No direct credit is waiting to run.",
        };
    }

    /// <summary>
    /// Every service line, narrowed to the viewer's teams; the service cards all filter this one
    /// read.
    /// </summary>
    private async Task<List<ServiceLineListDto>> ServiceLinesAsync(IRaldalioApiClient api) =>
        [.. (await Shared("service-lines", api.GetAllServiceLinesAsync)).Where(l => InTeams(l.TeamIds))];

    private static string ServiceTitle(ServiceLineListDto l) => l.ClientName + " · " + l.ServiceTypeName;

    /// <summary>Services on hold, the longest held first; those held over four weeks marked.</summary>
    private async Task<AreaFigure> ServicesOnHoldAsync(IRaldalioApiClient api)
    {
        // On hold only, the earliest hold first; holds with no start date sort last, ties by
        // client.
        var held = (await ServiceLinesAsync(api)).Where(l => l.Status == ServiceLineStatus.OnHold)
            .OrderBy(l => l.HeldSince ?? DateTime.MaxValue).ThenBy(l => l.ClientName).ToList();
        // IsLongHeld decides both the count over four weeks and which rows warn.
        int longHeld = held.Count(IsLongHeld);
        return new AreaFigure(N(held.Count),
            held.Count == 0 ? "No service is on hold." : $"{Plural(held.Count, "service", "services")} on hold, {N(longHeld)} for over four weeks.",
            longHeld > 0)
        {
            Counts = [new("on hold", N(held.Count)), new("over four weeks", N(longHeld), longHeld > 0)],
            Rows = held.Select(l => new AreaRow(ServiceTitle(l),
                RosterBits.Join(l.HeldSince is { } since ? "Held since " + Day(since) : "On hold", l.HoldReason) ?? "", IsLongHeld(l))).ToList(),
            Empty = "No service is on hold.",
        };
    }

    /// <summary>Services whose funding runs out in the next eight weeks or has run out, the soonest first.</summary>
    private async Task<AreaFigure> ServicesExpiringAsync(IRaldalioApiClient api)
    {
        // Current or awaiting lines whose authorisation ran out, or that expire within 56 days
        // (eight weeks); with no days until expiry the key is minus the days since it ran out, so
        // one out for ten days (−10) sorts before one ending in three.
        var lines = (await ServiceLinesAsync(api)).Where(l => l.Status is ServiceLineStatus.Current or ServiceLineStatus.AwaitingSA
                && (l.AuthorisationRanOutOn is not null || l.DaysUntilExpiry is { } d && d <= 56))
            .OrderBy(l => l.DaysUntilExpiry ?? -(l.DaysSinceAuthorisationRanOut ?? 0)).ToList();
        // Lines that ran out are the warned ones and are counted apart from those running out
        // soon.
        int ranOut = lines.Count(l => l.AuthorisationRanOutOn is not null);
        return new AreaFigure(N(lines.Count),
            lines.Count == 0 ? "No service's funding runs out in the next eight weeks." : $"{N(ranOut)} ran out, {N(lines.Count - ranOut)} run out in the next eight weeks.",
            ranOut > 0)
        {
            Counts = [new("ran out", N(ranOut), ranOut > 0), new("in eight weeks", N(lines.Count - ranOut))],
            Rows = lines.Select(l => new AreaRow(ServiceTitle(l),
                l.AuthorisationRanOutOn is { } out_ ? "Ran out " + Day(out_) : l.FundedUntil is { } until ? "Funded until " + Day(until) : "Funding ends soon",
                l.AuthorisationRanOutOn is not null)).ToList(),
            Empty = "No service's funding runs out in the next eight weeks.",
        };
    }

    /// <summary>Services coming and going: exits waiting, starts in the next two weeks, and starts and ends in the last two.</summary>
    private async Task<AreaFigure> ServicesStartingEndingAsync(IRaldalioApiClient api)
    {
        var lines = await ServiceLinesAsync(api);
        var today = Today;
        // An exit counts whether it is flagged pending or sits in the PendingExit status.
        var exits = lines.Where(l => l.IsExitPending || l.Status == ServiceLineStatus.PendingExit).ToList();
        // Starting: from today through fourteen days ahead, both ends included.
        var starting = lines.Where(l => l.StartDate.Date >= today && l.StartDate.Date <= today.AddDays(14)).OrderBy(l => l.StartDate).ToList();
        // Started: the fourteen days before today; counted only, never listed.
        var started = lines.Where(l => l.StartDate.Date < today && l.StartDate.Date >= today.AddDays(-14)).ToList();
        // Ended: within the last fourteen days, today included.
        var ended = lines.Where(l => l.EndedOn is { } e && e.Date <= today && e.Date >= today.AddDays(-14)).ToList();
        // The headline counts starts; rows list exits, then starts, then ends, and only exits
        // warn.
        return new AreaFigure(N(starting.Count),
            $"{Plural(starting.Count, "service starts", "services start")} in the next two weeks. {N(exits.Count)} waiting to exit.",
            exits.Count > 0)
        {
            Counts = [new("starting", N(starting.Count)), new("exits waiting", N(exits.Count), exits.Count > 0), new("started", N(started.Count)), new("ended", N(ended.Count))],
            Rows = [.. exits.Select(l => new AreaRow(ServiceTitle(l), "Exit waiting for approval", true)),
                    .. starting.Select(l => new AreaRow(ServiceTitle(l), "Starts " + Day(l.StartDate), false)),
                    .. ended.Select(l => new AreaRow(ServiceTitle(l), "Ended " + Day(l.EndedOn!.Value), false))],
            Empty = "No service starts or ends around now.",
        };
    }

    /// <summary>Narrows the reads to a dashboard's adopted teams for the length of one read.</summary>
    private static class TeamReach
    {
        /// <summary>
        /// The earlier team set is kept and put back once the read is done.
        /// </summary>
        public static async Task<T> Within<T>(IEnumerable<Raldalio.Core.Dashboards.DashboardScopeTeam> teams, Func<Task<T>> read)
        {
            // The value flows into the read's awaits and is put back when the read is done.
            var before = s_teams.Value;
            // The adopted teams replace the current set rather than narrowing it; a scope with no
            // teams gives an empty set.
            s_teams.Value = teams.Select(t => t.Id).ToHashSet();
            // finally puts the earlier set back even when the read throws, so nested calls unwind
            // in order.
            try { return await read(); }
            finally { s_teams.Value = before; }
        }
    }

    /// <summary>The keys shared reads of the teams card are kept under.</summary>
    private static class TasksProof
    {
        /// <summary>One key per set of adopted teams, in id order, so the same set shares one read.</summary>
        public static string TeamsKey(Raldalio.Core.Dashboards.DashboardScope? scope) =>
            "teams-attention" + (scope?.Teams is { Count: > 0 } teams ? ":teams=" + string.Join(",", teams.Select(t => t.Id).Order()) : "");
    }

    /// <summary>What a course's learners need to go on together, from what the service says the course needs.</summary>
    private static EvtaRel.UI.Training.TrainingWords.Togetherness Needs(Raldalio.Application.DTOs.Training.TrainingVacancyDto v) => (v.NeedsCourse, v.NeedsTrainer) switch
    {
        (true, true) => EvtaRel.UI.Training.TrainingWords.Togetherness.AB,
        (true, false) => EvtaRel.UI.Training.TrainingWords.Togetherness.A,
        (false, true) => EvtaRel.UI.Training.TrainingWords.Togetherness.B,
        _ => EvtaRel.UI.Training.TrainingWords.Togetherness.None,
    };

    /// <summary>The last word of a name; the name itself when it has one word or none.</summary>
    private static string Surname(string name) => name.Split(' ', StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? name;

    /// <summary>What a team's row says where the roster's own summary counts other lines than the supervisor's; null when they agree or there is no summary.</summary>
    private static string? TimesheetVerdict(Raldalio.Application.DTOs.Dashboard.DashboardOverviewTeamDto team, TimesheetSummaryDto? summary) =>
        summary?.LineSubtotals is { } lines && lines.Count != team.TimesheetLines
            ? $"the roster summary has {Plural(lines.Count, "line", "lines")}" : null;

    /// <summary>Where a card's figure opens: the page its card names as home.</summary>
    private static class CardTarget
    {
        /// <summary>
        /// When Find returns null, so does this.
        /// </summary>
        public static string? For(string card) => Raldalio.Core.Dashboards.DashboardCards.Find(card)?.Home;
    }

    /// <summary>Everything at the houses that needs attention, overdue first.</summary>
    private async Task<AreaFigure> HousesAttentionAsync(IRaldalioApiClient api) =>
        (await ResHousesLevelAsync(api, [ResKindHouseNotes, ResKindAbsence, ResKindMoveIn, ResKindMaintenance, ResKindHazardReview, ResKindFireSafety],
            "Nothing at the houses needs attention."))!;

    /// <summary>Beds filled against the houses' capacity, the houses with room first.</summary>
    private async Task<AreaFigure> BedsAsync(IRaldalioApiClient api)
    {
        // Houses narrowed to the viewer's teams; the totals run over those only.
        var houses = (await ResHousesCentreAsync(api)).Houses.Where(h => InTeams(h.TeamIds)).ToList();
        int filled = houses.Sum(h => h.Current), beds = houses.Sum(h => h.Capacity), coming = houses.Sum(h => h.MovingIn);
        // Only houses with a free bed are listed, the most free beds first, then by name; this
        // card never warns.
        var room = houses.Where(h => h.Capacity > h.Current).OrderByDescending(h => h.Capacity - h.Current).ThenBy(h => h.Name).ToList();
        return new AreaFigure(N(filled) + " of " + N(beds),
            houses.Count == 0 ? "No house is set up." : $"Beds filled in {Plural(houses.Count, "house", "houses")}. {N(beds - filled)} free, {N(coming)} moving in.",
            false)
        {
            Counts = [new("filled", N(filled)), new("free", N(Math.Max(0, beds - filled))), new("moving in", N(coming)), new("away now", N(houses.Sum(h => h.AwayNow)))],
            Rows = room.Select(h => new AreaRow(h.Name, $"{N(h.Current)} of {N(h.Capacity)} beds filled" + (h.MovingIn > 0 ? $" · {N(h.MovingIn)} moving in" : ""), false)).ToList(),
            Empty = "Every bed is filled.",
        };
    }

    /// <summary>The sites: their houses, residents and free beds, the fullest first.</summary>
    private async Task<AreaFigure> ResSitesAsync(IRaldalioApiClient api)
    {
        // Sites sorted by residents, the fullest first, then by name.
        var sites = (await ResHousesCentreAsync(api)).Sites.OrderByDescending(x => x.Current).ThenBy(x => x.Name).ToList();
        return new AreaFigure(N(sites.Count), sites.Count == 0 ? "No site is set up." : $"{Plural(sites.Sum(x => x.Current), "resident", "residents")} on {Plural(sites.Count, "site", "sites")}.", false)
        {
            Counts = [new("sites", N(sites.Count)), new("residents", N(sites.Sum(x => x.Current))), new("free beds", N(Math.Max(0, sites.Sum(x => x.Capacity - x.Current)))), new("away now", N(sites.Sum(x => x.AwayNow)))],
            Rows = sites.Select(x => new AreaRow(x.Name, RosterBits.Join(Plural(x.Houses.Count, "house", "houses"), $"{N(x.Current)} of {N(x.Capacity)} beds filled",
                x.MovingIn > 0 ? $"{N(x.MovingIn)} moving in" : null) ?? "", false)).ToList(),
            Empty = "No site is set up.",
        };
    }

    /// <summary>The houses whose notes the viewer has still to read before starting.</summary>
    private async Task<AreaFigure> ResBriefingAsync(IRaldalioApiClient api)
    {
        // Only houses with notes still to read, the most first; every row warns.
        var houses = (await ResHousesCentreAsync(api)).Houses.Where(h => h.BriefingPending > 0).OrderByDescending(h => h.BriefingPending).ThenBy(h => h.Name).ToList();
        int pending = houses.Sum(h => h.BriefingPending);
        return new AreaFigure(N(pending), pending == 0 ? "You have read every house note." : $"{Plural(pending, "note", "notes")} to read at {Plural(houses.Count, "house", "houses")}.", pending > 0)
        {
            Rows = houses.Select(h => new AreaRow(h.Name, $"{N(h.BriefingPending)} of {N(h.BriefingItems)} notes to read", true)).ToList(),
            Empty = "You have read every house note.",
        };
    }

    /// <summary>Staff on shift at a house with the house notes still unread.</summary>
    private async Task<AreaFigure> ResHandoverAsync(IRaldalioApiClient api) =>
        (await ResHousesLevelAsync(api, [ResKindHouseNotes], "Everyone on shift has read the house notes."))!;

    /// <summary>Requests for access to a record waiting on a decision, the oldest first.</summary>
    private async Task<AreaFigure> AdminAccessRequestsAsync(IRaldalioApiClient api)
    {
        var queue = await Shared("access-requests", api.GetAccessRequestQueueAsync);
        var waiting = queue.Waiting.OrderBy(r => r.SentAt).ToList();
        // Old means sent before the day two days back: with today the 10th, a request sent on the
        // 7th is old and one sent on the 8th is not.
        int old = waiting.Count(r => r.SentAt.Date < Today.AddDays(-2));
        return new AreaFigure(N(waiting.Count),
            waiting.Count == 0 ? "No request for access is waiting." : $"{Plural(waiting.Count, "request", "requests")} for access waiting on a decision.",
            old > 0)
        {
            Counts = [new("waiting", N(waiting.Count), old > 0), new("open", N(queue.Open.Count))],
            Rows = waiting.Select(r => new AreaRow($"{r.AskerName} · {r.SubjectName}",
                $"{r.What} for {Plural(r.Days, "day", "days")} · asked {Day(r.SentAt)}", r.SentAt.Date < Today.AddDays(-2))).ToList(),
            Empty = "No request for access is waiting.",
        };
    }

    /// <summary>Logins that are held or still on a temporary password.</summary>
    private async Task<AreaFigure> AdminLoginsAsync(IRaldalioApiClient api)
    {
        // Terminated users are dropped, then the rest are narrowed to the viewer's teams.
        var users = (await Shared("access-users", api.GetAccessUsersAsync)).Where(u => !u.IsTerminated && InTeams(u.TeamIds)).ToList();
        var held = users.Where(u => u.SignInHeldSince is not null).OrderBy(u => u.SignInHeldSince).ToList();
        // A held login is listed only as held, so the temporary list leaves held logins out; held
        // sort oldest first, temporary by name.
        var temp = users.Where(u => u.UsingTempPassword && u.SignInHeldSince is null).OrderBy(u => u.FullName).ToList();
        // The headline counts every live login; only held logins warn.
        return new AreaFigure(N(users.Count), $"Logins in use. {N(held.Count)} held, {N(temp.Count)} on a temporary password.", held.Count > 0)
        {
            Counts = [new("logins", N(users.Count)), new("held", N(held.Count), held.Count > 0), new("temporary password", N(temp.Count))],
            Rows = [.. held.Select(u => new AreaRow(u.FullName, $"{u.RoleName} · held {Since(u.SignInHeldSince!.Value)}{TempPasswordNote(u)}", true)),
                    .. temp.Select(u => new AreaRow(u.FullName, u.RoleName + TempPasswordNote(u), false))],
            Empty = "No login is held or on a temporary password.",
        };
    }

    /// <summary>The computers kept for working offline, by status, the ones waiting first.</summary>
    private async Task<AreaFigure> AdminOfflineComputersAsync(IRaldalioApiClient api)
    {
        // Shared as a list, so the later counts do not enumerate the source again.
        var devices = await Shared("offline-devices", async () => (await api.GetOfflineDevicesAsync()).ToList());
        int waiting = DevicesIn(OfflineDeviceStatus.Pending, devices);
        // Rows keep pending and suspended devices, as StatusOf reads their status, the oldest
        // status change first.
        var rows = devices.Where(d => OfflineComputerRules.StatusOf(d.Status) is OfflineDeviceStatus.Pending or OfflineDeviceStatus.Suspended)
            .OrderBy(d => d.StatusAt).ToList();
        // The headline counts devices in use; the warning comes from those waiting.
        return new AreaFigure(N(DevicesIn(OfflineDeviceStatus.Active, devices)),
            devices.Count == 0 ? "No computer is kept for working offline." : $"Computers kept for working offline. {N(waiting)} waiting for approval.",
            waiting > 0)
        {
            Counts = [new("in use", N(DevicesIn(OfflineDeviceStatus.Active, devices))), new("waiting", N(waiting), waiting > 0), new("suspended", N(DevicesIn(OfflineDeviceStatus.Suspended, devices)))],
            Rows = rows.Select(d => new AreaRow(d.MachineName + " · " + d.HolderName, $"{d.Status} {Since(d.StatusAt)}",
                OfflineComputerRules.StatusOf(d.Status) == OfflineDeviceStatus.Pending)).ToList(),
            Empty = "No computer is waiting or suspended.",
        };
    }

    /// <summary>The positions in use and how many people hold each, the fullest first.</summary>
    private async Task<AreaFigure> AdminPositionsAsync(IRaldalioApiClient api)
    {
        var positions = (await Shared("positions", api.GetPositionsAsync)).Where(p => p.IsActive).ToList();
        // Inactive positions are dropped; positions nobody holds are counted and still listed.
        int empty = positions.Count(p => p.HolderCount == 0);
        return new AreaFigure(N(positions.Count), $"Positions in use, held by {Plural(positions.Sum(p => p.HolderCount), "person", "people")}.", false)
        {
            Counts = [new("positions", N(positions.Count)), new("held by nobody", N(empty))],
            Rows = positions.OrderByDescending(p => p.HolderCount).ThenBy(p => p.RoleName)
                .Select(p => new AreaRow(p.RoleName, RosterBits.Join(Plural(p.HolderCount, "holder", "holders"), p.AuthorityLevel, p.ReportsTo is { } to ? "reports to " + to : null) ?? "", false)).ToList(),
            Empty = "No position is set up.",
        };
    }

    /// <summary>The policies in force: those past review, and those with a new version waiting to come in.</summary>
    private async Task<AreaFigure> GovPoliciesAsync(IRaldalioApiClient api)
    {
        var g = await GovReadAsync(api);
        // Only policies, and none archived.
        var policies = g.Centre.Documents.Where(d => GovIndex.IsPolicy(d) && !GovIndex.IsArchived(d)).ToList();
        // ReviewOverdue, Waiting, OwnerOf and VersionWord all come from the GovIndex shared by
        // every governance card.
        var overdue = policies.Where(g.ReviewOverdue).OrderBy(d => d.NextReview).ToList();
        // A policy both past review and with a version waiting appears in both lists, so it gets
        // two rows.
        var coming = policies.Where(d => g.Waiting(d) is not null).ToList();
        // The headline counts every policy in force; only those past review warn.
        return new AreaFigure(N(policies.Count),
            policies.Count == 0 ? "No policy is set up." : $"Policies in force. {N(overdue.Count)} past review, {N(coming.Count)} with a new version coming.",
            overdue.Count > 0)
        {
            Counts = [new("policies", N(policies.Count)), new("past review", N(overdue.Count), overdue.Count > 0), new("new version coming", N(coming.Count))],
            Rows = [.. overdue.Select(d => new AreaRow(d.Title, $"{g.OwnerOf(d)} · review was due {GovIndex.Day(d.NextReview)}", true)),
                    .. coming.Select(d => new AreaRow(d.Title, $"{g.VersionWord(d)} · a new version comes in {GovIndex.Day(g.Waiting(d).InForceFrom)}", false))],
            Empty = "No policy is past review or changing.",
        };
    }

    /// <summary>The assessment dates of a line manager's client, read off the SM dashboard row.</summary>
    private static class ClientSm
    {
        /// <summary>An assessment is owed: due in its window or already past it.</summary>
        public static bool DueOutstanding(Raldalio.Application.DTOs.Manager.SmClientDto c) =>
            c.InService && c.Clock is Raldalio.Core.Plan.AssessmentClock.Due or Raldalio.Core.Plan.AssessmentClock.Overdue;

        /// <summary>The day the service authorisation in force ends, the deadline the funder publishes.</summary>
        public static DateTime? PublishedDeadline(Raldalio.Application.DTOs.Manager.SmClientDto c) => c.AuthorisationEnds?.Date;

        /// <summary>Whole days past the assessment deadline, never below zero.</summary>
        public static int DaysOverdue(Raldalio.Application.DTOs.Manager.SmClientDto c, DateTime today) =>
            c.DeadlineOn is { } d ? Math.Max(0, (today.Date - d.Date).Days) : Math.Max(0, c.DaysPastDeadline);
    }

    /// <summary>The viewer's own announcements on now or coming up, what is on first, by end date.</summary>
    private async Task<AreaFigure> CommsBroadcastsAsync(IRaldalioApiClient api)
    {
        // The viewer's own announcements that are showing or upcoming, the showing ones first,
        // then by end date.
        var mine = (await Shared("comms-broadcasts", api.ListCommsBroadcastsAsync)).Mine
            .Where(b => b.State is BroadcastState.Showing or BroadcastState.Upcoming)
            .OrderBy(b => b.State == BroadcastState.Showing ? 0 : 1).ThenBy(b => b.UntilDate).ToList();
        // Warned while an announcement that asks for a confirmed read ends by tomorrow with reads still missing.
        bool Short(CommsBroadcastRowDto b) => b.State == BroadcastState.Showing && b.ConfirmRead && b.Confirmed < b.Reached && b.UntilDate.Date <= Today.AddDays(1);
        // The line counts the upcoming ones as the rest after those showing.
        int showing = mine.Count(b => b.State == BroadcastState.Showing);
        // The figure warns when any announcement meets the Short rule, and that row warns too.
        return new AreaFigure(N(showing),
            mine.Count == 0 ? "None of your announcements is on." : $"{Plural(showing, "announcement", "announcements")} on now, {N(mine.Count - showing)} coming up.",
            mine.Any(Short))
        {
            Counts = [new("on now", N(showing)), new("coming up", N(mine.Count - showing))],
            Rows = mine.Select(b => new AreaRow(b.Title,
                (b.State == BroadcastState.Upcoming ? "From " + Day(b.FromDate) + " · " : "")
                + (b.ConfirmRead ? $"{N(b.Confirmed)} of {N(b.Reached)} confirmed · until {Day(b.UntilDate)}" : "Until " + Day(b.UntilDate)),
                Short(b))).ToList(),
            Empty = "None of your announcements is on.",
        };
    }

    /// <summary>The feedback the viewer sent that is not closed, new answers first.</summary>
    private async Task<AreaFigure> FeedbackMineAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        // Closed stages are kept while a new answer waits, so an answer on a finished report still
        // shows; new answers first, then the newest sent.
        var live = (await Shared($"my-feedback-{me}", api.GetMyFeedbackAsync))
            .Where(r => r.Stage is not (FeedbackStage.Done or FeedbackStage.WontDo or FeedbackStage.Duplicate or FeedbackStage.Withdrawn or FeedbackStage.Dismissed) || r.NewAnswer)
            .OrderByDescending(r => r.NewAnswer).ThenByDescending(r => r.SentAt).ToList();
        // The headline counts everything open; new answers warn.
        int answers = live.Count(r => r.NewAnswer);
        return new AreaFigure(N(live.Count),
            live.Count == 0 ? "Nothing you sent is still open." : $"Sent by you and still open. {Plural(answers, "new answer", "new answers")}.",
            answers > 0)
        {
            Counts = [new("open", N(live.Count)), new("new answers", N(answers), answers > 0)],
            Rows = live.Select(r => new AreaRow($"#{r.Id} {FeedbackText.Title(r.Heading ?? "", r.Words)}",
                (r.NewAnswer ? "New answer · " : "") + FeedbackText.StageLabel(r.Stage, r.Kind, r.DoneInVersion), r.NewAnswer)).ToList(),
            Empty = "Nothing you sent is still open.",
        };
    }

    /// <summary>Reports waiting on an answer: new ones and ones the sender added to, urgent first.</summary>
    private async Task<AreaFigure> FeedbackToAnswerAsync(IRaldalioApiClient api)
    {
        // Kept are new reports or those the sender added to, not yet cleared; urgent first, then
        // the newest.
        var waiting = (await FeedbackReportsAsync(api)).Where(r => (r.Stage == FeedbackStage.New || r.TheyAdded) && r.ClearedAt is null)
            .OrderByDescending(r => r.Urgent).ThenByDescending(r => r.SentAt).ToList();
        // Urgent reports warn; the "they added to it" note is shown only on reports no longer new.
        int urgent = waiting.Count(r => r.Urgent);
        return new AreaFigure(N(waiting.Count),
            waiting.Count == 0 ? "No report is waiting on an answer." : $"{Plural(waiting.Count, "report waits", "reports wait")} on an answer, {N(urgent)} urgent.",
            urgent > 0)
        {
            Counts = [new("waiting", N(waiting.Count)), new("urgent", N(urgent), urgent > 0), new("added to", N(waiting.Count(r => r.TheyAdded)))],
            Rows = waiting.Select(r => new AreaRow($"#{r.Id} {FeedbackText.KindLabel(r.Kind)} · {FeedbackText.Title(r.Heading ?? "", r.Words)}",
                (r.SentByName ?? "Someone") + " · " + Day(NzClock.ToNz(r.SentAt)) + (r.TheyAdded && r.Stage != FeedbackStage.New ? " · they added to it" : ""),
                r.Urgent)).ToList(),
            Empty = "No report is waiting on an answer.",
        };
    }

    /// <summary>The viewer's leave balances, warned when annual leave has built up past four weeks.</summary>
    private async Task<AreaFigure> MyLeaveAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        // The key carries the viewer's id; a null response is replaced by a new
        // MyLeaveBalancesDto.
        var mine = await Shared($"my-leave-{me}", async () => await api.GetMyLeaveBalancesAsync() ?? new MyLeaveBalancesDto());
        // Annual leave is the AL4W balance.
        var annual = mine.Balances.FirstOrDefault(b => b.Type == LeaveBalanceType.AL4W);
        // Built up only when the balance is kept in weeks and reaches AnnualLeaveBuiltUpWeeks; a
        // balance kept in other units never warns.
        bool builtUp = annual is { Units: LeaveBalanceUnits.Weeks } a && a.Available >= AnnualLeaveBuiltUpWeeks;
        // The headline is the balance's own words, or an en dash when there is no AL4W balance;
        // pending leave is listed with one decimal at most.
        return new AreaFigure(annual?.Words ?? "–",
            annual is null ? "No annual leave balance is kept for you."
            : builtUp ? $"{annual.Words} of annual leave built up. Think about taking some." : $"{annual.Words} of annual leave to take.",
            builtUp)
        {
            Counts = [.. mine.Balances.Select(b => new AreaCount(b.Name.ToLowerInvariant(), b.Words, b == annual && builtUp))],
            Rows = [.. mine.Balances.Where(b => b.Pending > 0).Select(b => new AreaRow(b.Name, $"{b.Pending:0.#} asked for, not yet decided", false))],
            Empty = "No leave is waiting on a decision.",
        };
    }

    /// <summary>Visitors signed in on an earlier day who never signed out, the longest first.</summary>
    private async Task<AreaFigure> NotSignedOutAsync(IRaldalioApiClient api)
    {
        // Visitors on site, shared under one key.
        var onSite = await Shared("visitors-on-site", () => VisitorLogApi.GetVisitorsOnSiteAsync(api));
        // Signed in on an earlier date, compared after NzClock.ToNz, with no sign-out; the
        // earliest sign-in first.
        var left = onSite.Where(v => v.SignedOutAt is null && NzClock.ToNz(v.SignedInAt).Date < Today).OrderBy(v => v.SignedInAt).ToList();
        // Every row warns, and so does the figure whenever anyone is listed.
        return new AreaFigure(N(left.Count),
            left.Count == 0 ? "Everyone from earlier days signed out." : $"{Plural(left.Count, "person", "people")} from earlier days never signed out.",
            left.Count > 0)
        {
            Rows = left.Select(v => new AreaRow(v.FullName + (v.Company is { Length: > 0 } company ? " · " + company : ""),
                $"Signed in {Day(NzClock.ToNz(v.SignedInAt))} · seeing {v.HostName}", true)).ToList(),
            Empty = "Everyone from earlier days signed out.",
        };
    }

    /// <summary>The running authorisations by co-ordinator: how many each has, and how many off pace.</summary>
    private async Task<AreaFigure> FundingPaceByCoordinatorAsync(IRaldalioApiClient api)
    {
        var running = await FundingRunningAsync(api);
        // Blank co-ordinator names group under "No co-ordinator"; other names are trimmed, so
        // names that differ only by outer spaces share a group.
        var byWho = running.GroupBy(r => string.IsNullOrWhiteSpace(r.CoordinatorName) ? "No co-ordinator" : r.CoordinatorName!.Trim())
            .Select(g => (Who: g.Key, All: g.Count(), Over: g.Count(r => r.Status == FundingPaceStatus.Overspending), Under: g.Count(r => r.Status == FundingPaceStatus.Underspending)))
            .OrderByDescending(x => x.Over).ThenByDescending(x => x.Under).ThenBy(x => x.Who).ToList();
        int over = byWho.Sum(x => x.Over);
        // The headline counts co-ordinators; any overspending service warns.
        return new AreaFigure(N(byWho.Count), running.Count == 0 ? "No funding is running." : $"Co-ordinators with running funding. {N(over)} services overspending.", over > 0)
        {
            Counts = [.. Paces.Select(p => new AreaCount(p.K.Label, N(running.Count(r => r.Status == p.P)), p.P == FundingPaceStatus.Overspending && over > 0))],
            Rows = byWho.Select(x => new AreaRow(x.Who, $"{Plural(x.All, "service", "services")} · {N(x.Over)} over · {N(x.Under)} under", x.Over > 0)).ToList(),
            Empty = "No funding is running.",
        };
    }

    /// <summary>Drafts of new form versions not yet published, the latest first.</summary>
    private async Task<AreaFigure> FormsDraftsAsync(IRaldalioApiClient api)
    {
        // Forms with a draft version, the newest draft first and undated drafts last.
        var drafts = (await Shared("form-types", api.GetFormTypesAsync)).Where(t => t.DraftVersion is not null)
            .OrderByDescending(t => t.DraftAt ?? DateTime.MinValue).ToList();
        return new AreaFigure(N(drafts.Count),
            drafts.Count == 0 ? "No form has a draft waiting." : $"{Plural(drafts.Count, "form has", "forms have")} a new version in draft.",
            false)
        {
            Rows = drafts.Select(t => new AreaRow(t.Name, $"Version {t.DraftVersion} draft"
                + (t.DraftBy is { Length: > 0 } by ? " by " + by : "") + (t.DraftAt is { } at ? " · " + Day(at) : ""), false)).ToList(),
            Empty = "No form has a draft waiting.",
        };
    }

    /// <summary>Surveys still open, the soonest closing first; warned when under half have answered two days from closing.</summary>
    private async Task<AreaFigure> SurveysOpenAsync(IRaldalioApiClient api)
    {
        // Open surveys, the soonest closing first.
        var open = (await Shared("surveys", api.GetSurveysAsync)).Rows.Where(r => r.Open).OrderBy(r => r.DueOn).ToList();
        // Behind means sent to someone, closing within two days or already past, and fewer than
        // half answered: ten sent with four answered (8 < 10) is behind, five answered is not.
        bool Behind(SurveySendRowDto r) => r.SentTo > 0 && r.DueOn.Date <= Today.AddDays(2) && r.Answered * 2 < r.SentTo;
        // The headline counts open surveys; any survey behind warns.
        return new AreaFigure(N(open.Count),
            open.Count == 0 ? "No survey is open." : $"{Plural(open.Count, "survey is", "surveys are")} open, {N(open.Sum(r => r.Answered))} answers in.",
            open.Any(Behind))
        {
            Counts = [new("open", N(open.Count)), new("closing in two days", N(open.Count(r => r.DueOn.Date <= Today.AddDays(2))), open.Any(Behind))],
            Rows = open.Select(r => new AreaRow(r.Title + " · " + r.Reference,
                (r.Channel == SurveyChannel.Link || r.SentTo == 0 ? N(r.Answered) + " answered by link" : $"{N(r.Answered)} of {N(r.SentTo)} answered")
                + " · closes " + Day(r.DueOn), Behind(r))).ToList(),
            Empty = "No survey is open.",
        };
    }

    /// <summary>The clients in service, counted by the service they have, the largest first.</summary>
    private async Task<AreaFigure> ClientsByServiceAsync(IRaldalioApiClient api)
    {
        // Lines that are current or on hold.
        var current = (await ServiceLinesAsync(api)).Where(l => l.Status is ServiceLineStatus.Current or ServiceLineStatus.OnHold).ToList();
        // Grouped by service name and ranked by distinct clients, since one client can have
        // several lines of the same service.
        var byService = current.GroupBy(l => l.ServiceTypeName).OrderByDescending(g => g.Select(l => l.ServiceClientId).Distinct().Count()).ThenBy(g => g.Key).ToList();
        // Distinct clients overall: a client in two services counts once here but once in each
        // service's row.
        int clients = current.Select(l => l.ServiceClientId).Distinct().Count();
        return new AreaFigure(N(clients), clients == 0 ? "No client is in service." : $"Clients in service, across {Plural(byService.Count, "service", "services")}.", false)
        {
            Counts = [new("clients", N(clients)), new("on hold", N(current.Count(l => l.Status == ServiceLineStatus.OnHold)))],
            Rows = byService.Select(g => new AreaRow(g.Key, Plural(g.Select(l => l.ServiceClientId).Distinct().Count(), "client", "clients"), false)).ToList(),
            Empty = "No client is in service.",
        };
    }

    /// <summary>The viewer's own staff reviews: the next one due, the late ones marked.</summary>
    private async Task<AreaFigure> MyReviewAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        // The key carries the viewer's id, the same id passed to the read.
        var person = await Shared($"staff-review-person-{me}", () => api.GetStaffReviewPersonAsync(me));
        // Signed or imported reviews are finished and dropped; the earliest due one is next.
        var open = person.Reviews.Where(r => r.State is not ("Signed" or "Imported")).OrderBy(r => r.DueOn).ToList();
        var next = open.FirstOrDefault();
        // The headline is the next due date, or "None"; it warns when that date is before today.
        return new AreaFigure(next is null ? "None" : Day(next.DueOn),
            next is null ? "No review is set for you." : $"{next.Name}, {(next.DueOn.Date < Today ? "was due" : "due")} {Day(next.DueOn)}."
                + (string.IsNullOrWhiteSpace(person.ProbationLine) ? "" : " " + person.ProbationLine),
            next is not null && next.DueOn.Date < Today)
        {
            // Every open review is listed, each marked when its due date is past.
            Rows = open.Select(r => new AreaRow(r.Name, $"{r.StateWords} · due {Day(r.DueOn)}", r.DueOn.Date < Today)).ToList(),
            Empty = "No review is set for you.",
        };
    }

    /// <summary>Invoice runs not yet invoiced, then those invoiced and not yet paid in full, the oldest first.</summary>
    private async Task<AreaFigure> InvoicingAsync(IRaldalioApiClient api)
    {
        var runs = await Shared("invoice-runs", api.GetInvoiceRunsAsync);
        // Generated or calculated runs wait to be invoiced, the oldest period first.
        var drafts = runs.Where(r => r.Status is InvoiceRunStatus.Generated or InvoiceRunStatus.Calculated).OrderBy(r => r.PeriodStart).ToList();
        // Invoiced or partly reconciled runs are not yet paid in full, the oldest invoice first.
        var unpaid = runs.Where(r => r.Status is InvoiceRunStatus.Invoiced or InvoiceRunStatus.PartiallyReconciled).OrderBy(r => r.InvoicedAt).ToList();
        // The headline and warning come from runs to invoice only; the owed count sums unpaid
        // totals as whole-dollar currency in NzCulture.Nz.
        return new AreaFigure(N(drafts.Count),
            drafts.Count == 0 && unpaid.Count == 0 ? "Every invoice run is invoiced and paid."
            : $"{Plural(drafts.Count, "run waits", "runs wait")} to be invoiced, {N(unpaid.Count)} not yet paid in full.",
            drafts.Count > 0)
        {
            Counts = [new("to invoice", N(drafts.Count), drafts.Count > 0), new("not paid in full", N(unpaid.Count)), new("owed", unpaid.Sum(r => r.Total).ToString("C0", Raldalio.Core.NzCulture.Nz))],
            Rows = [.. drafts.Select(r => new AreaRow($"{r.StreamLabel} · {r.Reference}", $"{r.StatusLabel} · {Day(r.PeriodStart)} to {Day(r.PeriodEnd)}", true)),
                    .. unpaid.Select(r => new AreaRow($"{r.StreamLabel} · {r.FunderInvoiceNumber ?? r.Reference}",
                        r.StatusLabel + (r.InvoicedAt is { } at ? " · invoiced " + Day(at) : ""), false))],
            Empty = "Every invoice run is invoiced and paid.",
        };
    }

    /// <summary>
    /// The payment queue, narrowed to the viewer's teams; shared by the hold, review and support
    /// claim cards.
    /// </summary>
    private async Task<List<FundingClaimRowDto>> PaymentQueueAsync(IRaldalioApiClient api) =>
        [.. (await Shared("payment-queue", api.GetPaymentQueueAsync)).Where(c => InTeams(c.TeamIds))];

    /// <summary>
    /// The payee when one is named, else the purpose.
    /// </summary>
    private static string ClaimTitle(FundingClaimRowDto c) =>
        c.ClientName + " · " + (string.IsNullOrEmpty(c.PayeeName) ? c.PurposeDisplay : c.PayeeName);

    /// <summary>Payments held back, the longest held first.</summary>
    private async Task<AreaFigure> OnHoldAsync(IRaldalioApiClient api)
    {
        // Held claims, the oldest first by review date, else by creation date.
        var held = (await PaymentQueueAsync(api)).Where(c => c.Status == ServiceClaimStatus.OnHold)
            .OrderBy(c => c.ReviewSince ?? c.CreatedOn).ToList();
        // Every held claim warns; the totals show whole dollars, each row two decimals.
        return new AreaFigure(N(held.Count),
            held.Count == 0 ? "No payment is on hold." : $"{Plural(held.Count, "payment is", "payments are")} on hold, {held.Sum(c => c.Amount).ToString("C0", Raldalio.Core.NzCulture.Nz)} in all.",
            held.Count > 0)
        {
            Counts = [new("on hold", N(held.Count), held.Count > 0), new("amount", held.Sum(c => c.Amount).ToString("C0", Raldalio.Core.NzCulture.Nz))],
            Rows = held.Select(c => new AreaRow(ClaimTitle(c),
                RosterBits.Join(c.Amount.ToString("C2", Raldalio.Core.NzCulture.Nz), c.ReviewReason ?? c.Notes, "since " + Day(c.ReviewSince ?? c.CreatedOn)) ?? "", true)).ToList(),
            Empty = "No payment is on hold.",
        };
    }

    /// <summary>Claims waiting on a review, the longest waiting first.</summary>
    private async Task<AreaFigure> FundingReviewAsync(IRaldalioApiClient api)
    {
        // Claims pending review or under investigation, the longest waiting first by review date,
        // else creation date.
        var waiting = (await PaymentQueueAsync(api)).Where(c => c.ReviewStatus is ClaimReviewStatus.PendingReview or ClaimReviewStatus.Investigation)
            .OrderBy(c => c.ReviewSince ?? c.CreatedOn).ToList();
        // A week or more means since seven days ago or earlier: with today the 10th, a claim from
        // the 3rd counts.
        int week = waiting.Count(c => (c.ReviewSince ?? c.CreatedOn).Date <= Today.AddDays(-7));
        return new AreaFigure(N(waiting.Count),
            waiting.Count == 0 ? "No claim waits on a review." : $"{Plural(waiting.Count, "claim waits", "claims wait")} on a review, {N(week)} for a week or more.",
            week > 0)
        {
            Counts = [new("to review", N(waiting.Count)), new("a week or more", N(week), week > 0),
                new("under investigation", N(waiting.Count(c => c.ReviewStatus == ClaimReviewStatus.Investigation)))],
            Rows = waiting.Select(c => new AreaRow(ClaimTitle(c),
                RosterBits.Join(c.Amount.ToString("C2", Raldalio.Core.NzCulture.Nz), c.ReviewReason, "waiting since " + Day(c.ReviewSince ?? c.CreatedOn)) ?? "",
                (c.ReviewSince ?? c.CreatedOn).Date <= Today.AddDays(-7))).ToList(),
            Empty = "No claim waits on a review.",
        };
    }

    /// <summary>Staff whose visa has ended or ends soon, and those with no immigration status recorded.</summary>
    private async Task<AreaFigure> PeopleRightToWorkAsync(IRaldalioApiClient api)
    {
        // The required-record catalogue keys the visa credential s_visa and the immigration status field s_imm.
        var gaps = (await PeopleGapsAsync(api)).Where(r => r.RequirementKey is "s_visa" or "s_imm")
            .OrderByDescending(r => IsLapsed(r.State)).ThenBy(r => r.Expires ?? DateTime.MaxValue).ThenBy(r => r.Name).ToList();
        // Ended counts visa records that are expired or failed.
        int ended = gaps.Count(r => r.RequirementKey == "s_visa" && IsLapsed(r.State));
        int ending = gaps.Count(r => r.RequirementKey == "s_visa" && r.State == MissingState.Expiring);
        // Every immigration status row counts as unrecorded, whatever its state.
        int unrecorded = gaps.Count(r => r.RequirementKey == "s_imm");
        // The headline is ended plus ending visas and only ended visas warn; a visa row in neither
        // lapsed nor expiring state reads "No visa recorded".
        return new AreaFigure(N(ended + ending),
            gaps.Count == 0 ? "Every visa is current and every immigration status recorded." : $"{N(ended)} visas ended, {N(ending)} ending. {N(unrecorded)} with no immigration status.",
            ended > 0)
        {
            Counts = [new("visa ended", N(ended), ended > 0), new("ending", N(ending)), new("status not recorded", N(unrecorded))],
            Rows = gaps.Select(r => new AreaRow(r.Name,
                r.RequirementKey == "s_imm" ? "No immigration status recorded"
                : IsLapsed(r.State) ? "Visa ended" + (r.Expires is { } e ? " " + Day(e) : "") : r.State == MissingState.Expiring ? "Visa ends " + (r.Expires is { } x ? Day(x) : "soon") : "No visa recorded",
                IsLapsed(r.State))).ToList(),
            Empty = "Every visa is current and every immigration status recorded.",
        };
    }

    /// <summary>Shifts of the pay run not yet approved, and when the approvals are due (the lock date).</summary>
    private async Task<AreaFigure> PayrollWaitingAsync(IRaldalioApiClient api)
    {
        var period = await PayRunPeriodAsync(api);
        // Late once the lock date is today or earlier; with no lock date nothing is late.
        bool late = period.PayrollLockDate is { } due && due.Date <= Today;
        // Warns only when shifts are still unapproved and the lock date has come.
        return new AreaFigure(N(period.NotAccepted),
            period.NotAccepted == 0 ? "Every shift of " + period.Fortnight.Label + " is approved."
            : $"{Plural(period.NotAccepted, "shift is", "shifts are")} not approved for {period.Fortnight.Label}"
              + (period.PayrollLockDate is { } by ? $", approvals due {Day(by)}." : "."),
            period.NotAccepted > 0 && late)
        {
            // Shifts waiting from earlier periods warn on their own, whatever the lock date.
            Counts = [new("not approved", N(period.NotAccepted), period.NotAccepted > 0 && late), new("approved, not locked", N(period.AcceptedNotLocked)),
                new("from earlier", N(period.WaitingFromEarlier), period.WaitingFromEarlier > 0)],
            Empty = "Every shift is approved.",
            Go = OnFortnight("payroll-waiting", period),
        };
    }

    /// <summary>The viewer's team's shifts waiting for them to approve, by worker, the ones over a week marked.</summary>
    private async Task<AreaFigure> MyApprovalsAsync(IRaldalioApiClient api)
    {
        // No home team gives an en dash with RosterNoTeam as both the line and the empty text.
        if (await RosterHomeTeamAsync(api) is not { } home)
            return new AreaFigure("–", RosterNoTeam, false) { Empty = RosterNoTeam };
        // Only the viewer's home teams, with a cut-off seven days back.
        var rows = await ShiftsToReview(api, home.TeamIds, Today.AddDays(-7));
        int late = rows.Count(r => r.Warn);
        return new AreaFigure(N(rows.Count),
            rows.Count == 0 ? $"Nothing in {home.TeamName} waits for your approval." : $"{Plural(rows.Count, "worker has", "workers have")} shifts for you to approve in {home.TeamName}.",
            late > 0)
        {
            Counts = [new("workers", N(rows.Count)), new("waiting over a week", N(late), late > 0)],
            Rows = rows,
            Empty = "Nothing waits for your approval.",
        };
    }

    /// <summary>The rest of the team-hours scope: the viewer's teams and the hours lines the bars count.</summary>
    private sealed partial class TeamHoursScope
    {
        /// <summary>
        /// Set by the object initialiser in RosterHoursPlannedAsync before TeamBar runs on any
        /// group.
        /// </summary>
        public List<TeamListDto> teams = [];
        public List<ApptPeopleHoursLineDto> lines = [];

        internal int CountWith(ClientHoursStatus s) => lines.Count(l => l.Status == s);
    }

    /// <summary>Hours rostered against what client services plan for the claim period, one bar a team, the least rostered first.</summary>
    private async Task<AreaFigure> RosterHoursPlannedAsync(IRaldalioApiClient api)
    {
        var people = await RosterPeopleHoursAsync(api);
        // Teams and lines are both filled before any bar is built.
        var scope = new TeamHoursScope
        {
            teams = await Shared("my-teams", api.GetMyTeamsAsync),
            lines = [.. people.Lines.Where(l => InTeams(l.TeamIds))],
        };
        // The headline totals use planned lines only, so rostered hours on unplanned lines do not
        // raise the share.
        var planned = scope.lines.Where(Selectors.IsPlannedLine).ToList();
        double plan = planned.Sum(Selectors.PlannedOf), rostered = planned.Sum(Selectors.RosteredOf);
        // One bar a team, a null team under "No team"; bars with no percent sort last, then by
        // label.
        var bars = scope.lines.GroupBy(l => l.TeamName ?? "No team").Select(scope.TeamBar)
            .OrderBy(x => x.Pct ?? int.MaxValue).ThenBy(x => x.Bar.Label).ToList();
        // Null when HoursTrendPct gives no share, shown as an en dash.
        int? pct = HoursTrendPct(rostered, plan);
        var line = plan > 0 ? $"{Hrs(rostered)} rostered of {Hrs(plan)} planned in {people.PeriodLabel}." : $"Nothing is planned in {people.PeriodLabel}.";
        // Warns when any team bar is marked.
        return new AreaFigure(pct is int p ? p + "%" : "–", line, bars.Any(x => x.Bar.Warn))
        {
            Counts = [new("planned", Hrs(plan)), new("rostered", Hrs(rostered)), new("worked", Hrs(planned.Sum(Selectors.WorkedOf))),
                new("teams under 75%", N(bars.Count(x => x.Bar.Warn)), bars.Any(x => x.Bar.Warn))],
            Rows = bars.Select(x => new AreaRow(x.Bar.Label, RosterBits.Join(x.Bar.End, x.Bar.EndSub, x.Bar.Sub) ?? "", x.Bar.Warn)).ToList(),
            Empty = "No client service has hours planned.",
            Chart = bars.Count == 0 ? null : new AreaChart(line + " " + string.Join(" ", bars.Select(x => x.Bar.Says)))
            {
                // Only the first eight bars are drawn; eleven bars leave a note for "3 more
                // teams".
                Big = pct is int q ? q + "%" : "–",
                BigWord = "rostered of planned",
                Heading = "By team, the least rostered first",
                Bars = [.. bars.Take(8).Select(x => x.Bar)],
                Note = bars.Count > 8 ? Plural(bars.Count - 8, "more team", "more teams") + " on People › Hours." : null,
            },
        };
    }

    /// <summary>Late and missed check-ins each week of the chart's range, and the share checked in.</summary>
    private async Task<AreaFigure> RosterCheckInsMadeAsync(IRaldalioApiClient api)
    {
        // data is set first because the row filter and the week helpers read it.
        var scope = new CheckInsScope { data = await Shared("check-ins-chart", api.GetCheckInsChartAsync) };
        scope.rows = [.. scope.data.Rows.Where(r => InTeams(r.TeamIds))];
        // Weeks in the range, rounded up and at least one: fifteen days gives ceil(15 / 7) = 3 and
        // an empty range gives 1.
        int weeks = Math.Max(1, (int)Math.Ceiling((scope.data.To.Date - scope.data.From.Date).TotalDays / 7));
        // Each week index becomes a start day, then that week's totals.
        scope.perWeek = [.. Enumerable.Range(0, weeks).Select(scope.WeekStart).Select(scope.WeekTotals)];
        // The scale top is the largest late-plus-missed week.
        scope.top = scope.perWeek.Select(w => w.Late + w.Missed).DefaultIfEmpty(0).Max();
        // The first step FitsSteps accepts, else 500; ticks run one per step up to top divided by
        // step, a part step dropped, so top 23 with step 5 gives four ticks.
        scope.step = new[] { 1, 2, 5, 10, 25, 50, 100, 250 }.FirstOrDefault(scope.FitsSteps, 500);
        int onTime = scope.perWeek.Sum(w => w.OnTime), late = scope.perWeek.Sum(w => w.Late), missed = scope.perWeek.Sum(w => w.Missed);
        int total = onTime + late + missed;
        // Checked in counts late as well as on time: eight on time, one late and one missed give 9
        // of 10.
        int? pct = total == 0 ? null : TrendRules.Percent(onTime + late, total);
        var line = total == 0 ? "No shift asked for a check-in." : $"{N(late)} late and {N(missed)} missed of {Plural(total, "check-in", "check-ins")} over {Plural(weeks, "week", "weeks")}.";
        // Only missed check-ins warn.
        return new AreaFigure(pct is int p ? p + "%" : "–", line, missed > 0)
        {
            Counts = [new("on time", N(onTime)), new("late", N(late), late > 0), new("missed", N(missed), missed > 0)],
            Empty = "No shift asked for a check-in.",
            Chart = new AreaChart(line + " " + string.Join(" ", scope.perWeek.Select((w, i) => scope.WeekColumn(w, i).Says)))
            {
                Big = pct is int q ? q + "%" : "–",
                BigWord = "checked in",
                Keys = [CheckInLateKey, CheckInMissedKey],
                Columns = [.. scope.perWeek.Select(scope.WeekColumn)],
                Ticks = [.. Enumerable.Range(1, scope.top / scope.step).Select(scope.Tick)],
            },
        };
    }

    /// <summary>Hours rostered and worked against what client services plan, for each claim period of the chart.</summary>
    private async Task<AreaFigure> RosterHoursTrendAsync(IRaldalioApiClient api)
    {
        var chart = await Shared("hours-trend", api.GetHoursTrendChartAsync);
        var rows = chart.Rows.Where(r => InTeams(r.TeamIds)).ToList();
        // Rows match the periods by Offset; a period can have several rows, one per team.
        var sums = chart.Periods.OrderBy(p => p.From).Select(p =>
        {
            // A period can have one row per team, so its rows are summed.
            var of = rows.Where(r => r.Offset == p.Offset).ToList();
            return new HoursTrendSum(p, of.Sum(r => r.PlannedHours), of.Sum(r => r.RosteredHours), of.Sum(r => r.WorkedHours), of.Sum(r => r.NotPlannedHours));
        }).ToList();
        // The last finished period is reported; when every period is still running, the last of
        // all.
        var last = sums.LastOrDefault(x => !x.Period.Running) ?? sums.LastOrDefault();
        int? pct = last is null ? null : HoursTrendPct(last.Rostered, last.Planned);
        // The scale top is the highest planned, rostered or worked figure in any period.
        double top = sums.Select(x => Math.Max(x.Planned, Math.Max(x.Rostered, x.Worked))).DefaultIfEmpty(0).Max();
        // HoursTrendStep is given a quarter of the top; the ticks then run to top divided by step,
        // truncated.
        double step = HoursTrendStep(top / 4);
        var rost = new DsChartKey("rost", "Rostered", "brand");
        var work = new DsChartKey("work", "Worked", "good");
        var line = last is null ? "No claim period to show." : $"{Hrs(last.Rostered)} rostered of {Hrs(last.Planned)} planned in {last.Period.Label}.";
        // Warns when the share is under 75; a null share never warns.
        return new AreaFigure(pct is int p ? p + "%" : "–", line, pct is < 75)
        {
            Counts = last is null ? [] : [new("planned", Hrs(last.Planned)), new("rostered", Hrs(last.Rostered)), new("worked", Hrs(last.Worked)), new("not planned", Hrs(last.NotPlanned))],
            Empty = "No claim period to show.",
            Chart = sums.Count == 0 ? null : new AreaChart(line)
            {
                Big = pct is int q ? q + "%" : "–",
                BigWord = "rostered of planned",
                Keys = [rost, work],
                LineLabel = "Planned",
                Columns = [.. sums.Select(x => new DsChartColumn(x.Period.Label, [new(rost.Key, x.Rostered, Hrs(x.Rostered)), new(work.Key, x.Worked, Hrs(x.Worked))])
                {
                    // Planned is the line over each column, and the cap is that period's rostered
                    // share.
                    Line = x.Planned,
                    Cap = HoursTrendPct(x.Rostered, x.Planned) is int c ? c + "%" : "–",
                    Says = $"{x.Period.Label}: {Hrs(x.Rostered)} rostered and {Hrs(x.Worked)} worked against {Hrs(x.Planned)} planned.",
                })],
                Ticks = [.. Enumerable.Range(1, (int)(top / step)).Select(i => i * step)],
            },
        };
    }

    /// <summary>One column a week, split by group over the given keys; a group no key names counts under "other".</summary>
    private static List<DsChartColumn> RosterWeekColumns(IReadOnlyList<DateTime> weeks, DsChartKey[] keys, Func<DateTime, string, double> value, string unit)
    {
        // Labels line up with weeks by index.
        var labels = RosterWeekLabels(weeks);
        return [.. weeks.Select((w, i) => new DsChartColumn(labels[i], [.. keys.Select(k => new DsChartPart(k.Key, value(w, k.Key), null))])
        {
            // Only keys with a positive value are named, as "12 h" and the lower-cased label; a
            // week with no value at all reads "Week from …: nothing."
            Says = $"Week from {Day(w)}: " + string.Join(", ", keys.Select(k => (k.Label, V: value(w, k.Key))).Where(x => x.V > 0).Select(x => $"{x.V:0.#} {unit} {x.Label.ToLowerInvariant()}"))
                + (keys.All(k => value(w, k.Key) <= 0) ? "nothing." : "."),
        })];
    }

    /// <summary>Hours each week by kind of work: the weeks gone as worked, this week on as rostered.</summary>
    private async Task<AreaFigure> RosterHoursByKindAsync(IRaldalioApiClient api)
    {
        var chart = await Shared("hours-by-kind", api.GetRosterHoursByKindChartAsync);
        // A TeamId of 0 reaches InTeam as null.
        var rows = chart.Rows.Where(r => InTeam(r.TeamId == 0 ? null : r.TeamId)).ToList();
        // Groups no key names are counted under "other", which Hours reaches only when
        // RosterKindKeys has that key.
        string GroupOf(string g) => RosterKindKeys.Any(k => k.Key == g) ? g : "other";
        // Weeks before this week take worked hours and this week onward rostered hours.
        double Hours(DateTime w, string key) => rows.Where(r => r.WeekFrom.Date == w.Date && GroupOf(r.Group) == key)
            .Sum(r => w.Date < chart.ThisWeek.Date ? r.WorkedHours : r.RosteredHours);
        var weeks = chart.Weeks.OrderBy(w => w).ToList();
        // This week's total over every kind key.
        double thisWeek = RosterKindKeys.Sum(k => Hours(chart.ThisWeek, k.Key));
        var columns = RosterWeekColumns(weeks, RosterKindKeys, Hours, "h");
        // The scale top is the tallest stacked column.
        double top = columns.Select(c => c.Parts.Sum(p => p.Value)).DefaultIfEmpty(0).Max();
        var line = $"{Hrs(thisWeek)} rostered this week.";
        return new AreaFigure(Hrs(thisWeek), line, false)
        {
            Counts = [.. RosterKindKeys.Select(k => new AreaCount(k.Label.ToLowerInvariant(), Hrs(Hours(chart.ThisWeek, k.Key))))],
            Empty = "No hours are rostered.",
            Chart = new AreaChart(line + " " + string.Join(" ", columns.Select(c => c.Says)))
            {
                // The "Now" divider sits before the first week at or after this week, and only
                // when earlier weeks come before it; index 0 or not found gives none.
                Big = Hrs(thisWeek),
                BigWord = "this week",
                Keys = RosterKindKeys,
                Columns = columns,
                Ticks = RosterWeekTicks(top),
                Divider = weeks.FindIndex(w => w.Date >= chart.ThisWeek.Date) is int at and > 0 ? at : null,
                DividerLabel = "Now",
            },
        };
    }

    /// <summary>Shifts cancelled, stood down or that did not go ahead each week, by what happened.</summary>
    private async Task<AreaFigure> RosterCancellationsAsync(IRaldalioApiClient api)
    {
        var chart = await Shared("roster-cancellations", api.GetRosterCancellationsChartAsync);
        // A TeamId of 0 reaches InTeam as null.
        var rows = chart.Rows.Where(r => InTeam(r.TeamId == 0 ? null : r.TeamId)).ToList();
        // Groups no key names are counted under "other", as in the hours-by-kind card.
        string GroupOf(string g) => RosterOutcomeKeys.Any(k => k.Key == g) ? g : "other";
        double Shifts(DateTime w, string key) => rows.Where(r => r.WeekFrom.Date == w.Date && GroupOf(r.Group) == key).Sum(r => r.Shifts);
        var weeks = chart.Weeks.OrderBy(w => w).ToList();
        var columns = RosterWeekColumns(weeks, RosterOutcomeKeys, Shifts, "shifts");
        // This week's headline sums every row of the week, whatever its group.
        int thisWeek = rows.Where(r => r.WeekFrom.Date == chart.ThisWeek.Date).Sum(r => r.Shifts);
        // Claimed shifts among those that did not go ahead this week.
        int claimed = rows.Where(r => r.WeekFrom.Date == chart.ThisWeek.Date).Sum(r => r.Claimed);
        double top = columns.Select(c => c.Parts.Sum(p => p.Value)).DefaultIfEmpty(0).Max();
        var line = $"{Plural(thisWeek, "shift", "shifts")} did not go ahead this week, {N(claimed)} still claimed.";
        // This card never warns.
        return new AreaFigure(N(thisWeek), line, false)
        {
            Counts = [.. RosterOutcomeKeys.Select(k => new AreaCount(k.Label.ToLowerInvariant(), N((int)Shifts(chart.ThisWeek, k.Key)))), new("still claimed", N(claimed))],
            Empty = "Every shift went ahead.",
            Chart = new AreaChart(line + " " + string.Join(" ", columns.Select(c => c.Says)))
            {
                Big = N(thisWeek),
                BigWord = "this week",
                Keys = RosterOutcomeKeys,
                Columns = columns,
                Ticks = RosterWeekTicks(top),
            },
        };
    }

    /// <summary>Whether client services are rostered to the hours they plan for the claim period, the most short first.</summary>
    private async Task<AreaFigure> RosterClientHoursAsync(IRaldalioApiClient api)
    {
        var people = await RosterPeopleHoursAsync(api);
        // Both keys are picked from HoursBands by status; First throws when either band is
        // missing.
        var scope = new ClientHoursScope
        {
            lines = [.. people.Lines.Where(l => InTeams(l.TeamIds))],
            wellKey = HoursBands.First(b => b.S == ClientHoursStatus.WellShort).K,
            shortKey = HoursBands.First(b => b.S == ClientHoursStatus.Short).K,
        };
        // IsShown decides which bands are counted and drawn.
        var shown = HoursBands.Select(b => (Status: b.S, Chart: b.K)).Where(scope.IsShown).ToList();
        // Short or well-short lines with a difference, the most negative first so the furthest
        // short leads; rows print the difference negated, a −6 as "6 h short".
        var shortLines = scope.lines.Where(l => l.Status is ClientHoursStatus.Short or ClientHoursStatus.WellShort && l.DifferenceHours is not null)
            .OrderBy(l => l.DifferenceHours).ThenBy(l => l.Name).ToList();
        // On-track and well-short counts over the narrowed lines.
        int onTrack = scope.CountWith(ClientHoursStatus.OnTrack), well = scope.CountWith(ClientHoursStatus.WellShort);
        // Every line except those with no authorisation counts as planned.
        int planned = scope.lines.Count(l => l.Status != ClientHoursStatus.NoAuthorisation);
        var line = $"{N(onTrack)} of {Plural(planned, "service", "services")} on track in {people.PeriodLabel}, {N(shortLines.Count)} short.";
        // Reads "8 of 10"; it warns when any line is well short.
        return new AreaFigure(N(onTrack) + " of " + N(planned), line, well > 0)
        {
            Counts = [.. shown.Select(b => new AreaCount(b.Chart.Label.ToLowerInvariant(), N(scope.CountWith(b.Status)), b.Status == ClientHoursStatus.WellShort))],
            Rows = shortLines.Select(l => new AreaRow($"{l.Name} · {l.Service}", $"{Hrs(-l.DifferenceHours!.Value)} short of {Hrs(l.PlannedHours ?? 0)} planned", l.Status == ClientHoursStatus.WellShort)).ToList(),
            Empty = "No service is short of its planned hours.",
            Chart = scope.lines.Count == 0 ? null : new AreaChart(line + " " + string.Join(", ", shown.Select(scope.LegendLabel)) + ".")
            {
                // The share on track of the planned lines, or an en dash when none is planned.
                Big = planned > 0 ? TrendRules.Percent(onTrack, planned) + "%" : "–",
                BigWord = "on track",
                Whole = new DsChartBar("", [.. shown.Select(scope.StatusPart)]) { Says = string.Join(", ", shown.Select(scope.PartLabel)) + "." },
                WholeKeys = [.. shown.Select(b => b.Chart)],
                Heading = "Most short first",
                Keys = [scope.shortKey, scope.wellKey],
                Bars = [.. shortLines.Take(8).Select(scope.ShortBar)],
                Note = shortLines.Count > 8 ? Plural(shortLines.Count - 8, "more service short", "more services short") + " on People › Hours." : null,
            },
        };
    }

    /// <summary>How many of a conversation's answers were marked not helpful.</summary>
    private static int NotHelpfulCount(Raldalio.Application.DTOs.Management.FeedbackReportDto r) =>
        r.Asked?.Turns.Count(t => t.Helped == false) ?? 0;

    /// <summary>The screen a question was asked from.</summary>
    private static string QuestionArea(Raldalio.Application.DTOs.Management.FeedbackReportDto r) => ScreenOf(r);

    /// <summary>A question as a row: its first words asked, where and when, red when an answer did not help.</summary>
    private static AreaRow QuestionRow(Raldalio.Application.DTOs.Management.FeedbackReportDto r) =>
        new(r.Asked?.Turns.FirstOrDefault()?.Question is { Length: > 0 } q ? q : FeedbackText.Title(r.Heading ?? "", r.Words),
            $"{ScreenOf(r)} · {Day(NzClock.ToNz(r.SentAt))}" + (r.Asked is { } a && a.Turns.Count > 1 ? $" · {Plural(a.Turns.Count, "question", "questions")}" : ""),
            WasUnhelpful(r));

    /// <summary>
    /// A supervision whose time is over and still waits on its supervisor: closed for changes but not
    /// finished, nobody tapped in, or arrived and never started.
    /// </summary>
    private static bool ToFinish(SupervisionStage stage) =>
        stage is SupervisionStage.ChangesClosed or SupervisionStage.NotTapped or SupervisionStage.NotStarted;

    /// <summary>Claims each month of this financial year (from 1 July), by how far each has gone; denied ones counted apart.</summary>
    private async Task<AreaFigure> ClaimsByMonthAsync(IRaldalioApiClient api)
    {
        // The first day of this month.
        var thisMonth = new DateTime(Today.Year, Today.Month, 1);
        // The financial year starts on 1 July: in March it began last July, in August this July.
        var yearStart = new DateTime(Today.Month >= 7 ? Today.Year : Today.Year - 1, 7, 1);
        // The key carries the year start; ClaimSplitFold.Fold runs on the shared result before the
        // team and ClaimBeforeYear filters.
        var claims = ClaimSplitFold.Fold(await Shared($"funding-claims-{yearStart:yyyyMMdd}", () => api.GetFundingClaimsAsync(yearStart, Today)))
            .Where(c => InTeams(c.TeamIds) && !ClaimBeforeYear(c, yearStart)).ToList();
        // Denied claims are counted apart.
        var denied = claims.Where(c => c.Status == ServiceClaimStatus.Denied).ToList();
        // Credits, rejected and denied claims are all left out of the counted claims.
        var counted = claims.Where(c => !IsCreditOrRejected(c) && c.Status != ServiceClaimStatus.Denied).ToList();
        // One month per column from July through this month: in October (0 × 12 + 10 − 7 + 1)
        // gives four, in March (1 × 12 + 3 − 7 + 1) gives nine.
        var months = Enumerable.Range(0, (thisMonth.Year - yearStart.Year) * 12 + thisMonth.Month - yearStart.Month + 1).Select(i => yearStart.AddMonths(i)).ToList();
        var columns = months.Select(m => ClaimMonthColumn(m, thisMonth, counted, denied)).ToList();
        double top = columns.Select(c => c.Parts.Sum(p => p.Value)).DefaultIfEmpty(0).Max();
        // The first step StepFits accepts, else 2500; ticks run to top divided by step, truncated.
        int step = new[] { 1, 2, 5, 10, 25, 50, 100, 250, 500, 1000 }.FirstOrDefault(x => StepFits(top, x), 2500);
        // Claims under the "hold" key; these alone warn.
        int onHold = ClaimCount(counted, "hold");
        var line = $"{Plural(counted.Count, "claim", "claims")} this financial year, {N(onHold)} on hold.";
        return new AreaFigure(N(counted.Count), line, onHold > 0)
        {
            Counts = [.. ClaimMonthKeys.Select(k => new AreaCount(k.Label.ToLowerInvariant(), N(ClaimCount(counted, k.Key)), k.Key == "hold" && onHold > 0)), new("denied", N(denied.Count))],
            Empty = "No claim this financial year.",
            Chart = new AreaChart(line + " " + string.Join(" ", columns.Select(c => c.Says)))
            {
                Big = N(counted.Count),
                BigWord = "claims this year",
                Whole = new DsChartBar("", [.. ClaimMonthKeys.Select(k => ClaimPart(counted, k))]) { Says = string.Join(", ", ClaimMonthKeys.Select(k => ClaimLabel(counted, k))) + "." },
                WholeKeys = ClaimMonthKeys,
                Keys = ClaimMonthKeys,
                Columns = columns,
                Ticks = [.. Enumerable.Range(1, (int)(top / step)).Select(i => (double)(i * step))],
            },
        };
    }

    /// <summary>What each claim run would draw now: administration fees, support claims and setup fees.</summary>
    private async Task<AreaFigure> ClaimRunsReadyAsync(IRaldalioApiClient api)
    {
        // Runs in kind order; the headline sums what is ready across them.
        var runs = (await Shared("generation-readiness", api.GetGenerationReadinessAsync)).OrderBy(r => r.Kind).ToList();
        int ready = runs.Sum(r => r.Ready);
        // This card never warns; a run with no period shows PeriodWhy instead of its dates.
        return new AreaFigure(N(ready),
            ready == 0 ? "No claim run has anything to draw." : $"Ready to draw across {Plural(runs.Count(r => r.Ready > 0), "claim run", "claim runs")}.",
            false)
        {
            Counts = [.. runs.Select(r => new AreaCount(r.KindLabel.ToLowerInvariant(), N(r.Ready)))],
            Rows = runs.Select(r => new AreaRow(r.KindLabel, RosterBits.Join($"{N(r.Ready)} {r.ReadyNoun}",
                r.PeriodStart is { } from && r.PeriodEnd is { } to ? $"{Day(from)} to {Day(to)}" : r.PeriodWhy) ?? "", false)).ToList(),
            Empty = "No claim run is set up.",
        };
    }

    /// <summary>Times the database stopped answering, not yet reviewed, the latest first.</summary>
    private async Task<AreaFigure> FaultsStallsAsync(IRaldalioApiClient api)
    {
        var queue = await Shared("faults-stalls", api.GetStallsAsync);
        // Unreviewed stalls, the latest first; all are counted but only the first twelve are
        // listed.
        var open = queue.Stalls.Where(x => !x.Reviewed).OrderByDescending(x => x.StartUtc).ToList();
        // A row warns when RestartInside is set; the figure warns on any unreviewed stall.
        return new AreaFigure(N(open.Count),
            open.Count == 0 ? "Every stall is reviewed." : $"{Plural(open.Count, "stall", "stalls")} on {queue.Server} not yet reviewed.",
            open.Count > 0)
        {
            Counts = [new("not reviewed", N(open.Count), open.Count > 0), new("requests held", N(open.Sum(x => x.RequestsAffected)))],
            Rows = open.Take(12).Select(x => new AreaRow($"{Day(NzClock.ToNz(x.StartUtc))} {NzClock.ToNz(x.StartUtc):h:mmtt} · {N(x.SlowestMs / 1000)} s",
                RosterBits.Join(Plural(x.RequestsAffected, "request", "requests") + " held", x.Waiting, x.HoldTable is { } t ? "on " + t : null) ?? "",
                x.RestartInside)).ToList(),
            Empty = "Every stall is reviewed.",
        };
    }

    /// <summary>Claim files the import could not read, waiting to be looked at, the oldest first.</summary>
    private async Task<AreaFigure> FaultsClaimReadsAsync(IRaldalioApiClient api)
    {
        // Open reports, the oldest first; every row warns.
        var open = (await Shared("claim-read-reports", api.GetClaimReadReportsAsync)).Where(r => r.Status == ClaimReadReportStatus.Open).OrderBy(r => r.ReportedAt).ToList();
        return new AreaFigure(N(open.Count),
            open.Count == 0 ? "Every claim file report is looked at." : $"{Plural(open.Count, "claim file", "claim files")} the import could not read.",
            open.Count > 0)
        {
            Rows = open.Select(r => new AreaRow(r.FileName, RosterBits.Join(r.ClientName, "reported " + Day(NzClock.ToNz(r.ReportedAt)), r.Note) ?? "", true)).ToList(),
            Empty = "Every claim file report is looked at.",
        };
    }

    /// <summary>Requests, errors and stalls in the last hour, for the whole server.</summary>
    private async Task<AreaFigure> FaultsServerNowAsync(IRaldalioApiClient api)
    {
        var now = await Shared("faults-now", api.GetNowReadingAsync);
        var hour = now.LastHour;
        // A stall is under way when StallsToday has one in progress.
        bool stalling = now.StallsToday.InProgress is not null;
        // Warns on a stall in progress or any error; p95 shows seconds to one decimal, 1,240 ms as
        // "1.2 s".
        return new AreaFigure(N(hour.Requests),
            $"Requests on {now.Server} in the last hour, {Plural(hour.Errors, "error", "errors")}." + (stalling ? " A stall is under way." : ""),
            stalling || hour.Errors > 0)
        {
            Counts = [new("requests", N(hour.Requests)), new("errors", N(hour.Errors), hour.Errors > 0),
                new("p95", hour.P95Ms is int p ? $"{p / 1000.0:0.0} s" : "–"), new("stalls today", N(now.StallsToday.Count), stalling)],
            Empty = "No request in the last hour.",
        };
    }

    /// <summary>What was invoiced to funders this financial year (from 1 July), by funding stream, the largest first.</summary>
    private async Task<AreaFigure> InvoicedThisYearAsync(IRaldalioApiClient api)
    {
        // The same 1 July year start as the claims card.
        var yearStart = new DateTime(Today.Month >= 7 ? Today.Year : Today.Year - 1, 7, 1);
        // Runs invoiced since the year start, except those cancelled or taken back; undated runs
        // are left out.
        var runs = (await Shared("invoice-runs", api.GetInvoiceRunsAsync))
            .Where(r => r.InvoicedAt is { } at && at.Date >= yearStart && r.Status is not (InvoiceRunStatus.Cancelled or InvoiceRunStatus.TakenBack)).ToList();
        // One entry per funding stream, the largest total first.
        var streams = runs.GroupBy(r => r.StreamLabel).Select(g => (Stream: g.Key, Total: g.Sum(r => r.Total), Runs: g.Count()))
            .OrderByDescending(x => x.Total).ToList();
        // Whole-dollar currency in NzCulture.Nz.
        string Money(decimal m) => m.ToString("C0", Raldalio.Core.NzCulture.Nz);
        return new AreaFigure(Money(runs.Sum(r => r.Total)),
            runs.Count == 0 ? "Nothing invoiced this financial year." : $"Invoiced since {Day(yearStart)} over {Plural(runs.Count, "run", "runs")}.",
            false)
        {
            // Counts show the four largest streams; Rows list every stream.
            Counts = [.. streams.Take(4).Select(x => new AreaCount(x.Stream.ToLowerInvariant(), Money(x.Total)))],
            Rows = streams.Select(x => new AreaRow(x.Stream, $"{Money(x.Total)} · {Plural(x.Runs, "run", "runs")}", false)).ToList(),
            Empty = "Nothing invoiced this financial year.",
        };
    }

    /// <summary>Where a client's plan stands, in the order the bars stack: up to date first.</summary>
    private static readonly DsChartKey[] PlanStateKeys =
    [
        new("up", "Up to date", "good"),
        new("waiting", "Sections in", "info"),
        new("agree", "Agreement to chase", "brand"),
        new("due", "Assessment due", "warn"),
        new("overdue", "Assessment overdue", "bad"),
    ];

    /// <summary>Each support manager's clients by where their plan stands, as shares, most overdue first.</summary>
    private async Task<AreaFigure> PlansByManagerAsync(IRaldalioApiClient api)
    {
        // Clients narrowed by their primary team.
        var clients = (await Shared("manager-dashboard", api.GetManagerDashboardAsync)).Clients.Where(c => InTeam(c.PrimaryTeamId)).ToList();
        // ClientsUpToDate gives the per-manager bars, the parts of the whole bar and its spoken
        // summary.
        var (bars, parts, says) = ClientsUpToDate(clients, PlanStateKeys);
        // The most overdue managers first, then the most behind.
        var ranked = bars.OrderByDescending(b => b.Overdue).ThenByDescending(b => b.Behind).ToList();
        // Up counts clients whose AssessmentState is "up"; overdue sums the bars.
        int up = clients.Count(c => AssessmentState(c) == "up"), overdue = ranked.Sum(b => b.Overdue);
        var line = clients.Count == 0 ? NoCaseload : $"{N(up)} of {Plural(clients.Count, "client", "clients")} up to date. {says}.";
        // The headline is the share up to date; any overdue client warns.
        return new AreaFigure(clients.Count == 0 ? "–" : TrendRules.Percent(up, clients.Count) + "%", line, overdue > 0)
        {
            Counts = [.. PlanStateKeys.Select(k => new AreaCount(k.Label.ToLowerInvariant(), N(clients.Count(c => AssessmentState(c) == k.Key)), k.Key == "overdue" && overdue > 0))],
            Rows = ranked.Select(b => new AreaRow(b.Bar.Label, RosterBits.Join(b.Bar.Sub, b.Bar.End + " up to date", b.Overdue > 0 ? N(b.Overdue) + " overdue" : null) ?? "", b.Overdue > 0)).ToList(),
            Empty = NoCaseload,
            Chart = clients.Count == 0 ? null : new AreaChart(line + " " + string.Join(" ", ranked.Select(b => b.Bar.Says)))
            {
                Big = TrendRules.Percent(up, clients.Count) + "%",
                BigWord = "up to date",
                Whole = new DsChartBar("", parts) { Says = says + "." },
                WholeKeys = PlanStateKeys,
                Heading = "By support manager, most overdue first",
                Keys = PlanStateKeys,
                Bars = [.. ranked.Take(8).Select(b => b.Bar)],
            },
        };
    }

    /// <summary>What has come into the viewer's To do list since they last opened it, the newest first.</summary>
    private async Task<AreaFigure> ToDoListNewAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        var settings = await Shared($"to-do-list-settings-{me}", api.GetToDoListSettingsAsync);
        // With no recorded last visit the card shows an en dash and a note, and the list is not
        // read.
        if (settings.LastVisit is not { } visit)
            return new AreaFigure("–", "You have not opened your To do list yet.", false) { Empty = "You have not opened your To do list yet." };
        // VisitScope carries the visit time IsNew compares against.
        var scope = new VisitScope { visit = visit };
        // Items IsNew accepts, the most recently added first.
        var fresh = (await CommsToDoListWorkAsync(api)).Where(scope.IsNew).OrderByDescending(r => r.Added).ToList();
        // Any urgent new item warns.
        return new AreaFigure(N(fresh.Count),
            fresh.Count == 0 ? $"Nothing new since {Day(NzClock.ToNz(visit))}." : $"New since you last looked, {Day(NzClock.ToNz(visit))}.",
            fresh.Any(r => r.Urgent))
        {
            Counts = [new("new", N(fresh.Count)), new("urgent", N(fresh.Count(r => r.Urgent)), fresh.Any(r => r.Urgent))],
            Rows = fresh.Select(r => new AreaRow(CommsToDoListTitle(r), CommsToDoListNote(r), r.Urgent)).ToList(),
            Empty = "Nothing new since you last looked.",
        };
    }

    /// <summary>A client's coming visit as a row: when, with whom, and what it is.</summary>
    private static AreaRow ShiftRow(Raldalio.Application.DTOs.Plan.VisitDto v) =>
        new(v.IsNow ? "Now" : $"{v.Start:ddd h:mmtt}", NextVisitLine(v), !string.IsNullOrEmpty(v.CancelledWhy));

    /// <summary>Someone who supports the client, with their role and shifts.</summary>
    private static AreaRow TeamMemberRow(Raldalio.Application.DTOs.Plan.SupportStaffDto s) =>
        new(s.Name, RosterBits.Join(s.Role, Plural(s.Shifts, "shift", "shifts"), "last " + Day(s.LastShift)) ?? "", false);

    /// <summary>A journal written about the client: its words, who wrote it and when.</summary>
    private static AreaRow JournalRow(Raldalio.Application.DTOs.Plan.FeedEntryDto j) =>
        new(j.Text, RosterBits.Join(j.AuthorName, Day(j.Date), j.Against) ?? "", false);

    /// <summary>A part of life on the client's plan with its rating and stage.</summary>
    private static AreaRow DomainRow(Raldalio.Application.DTOs.Plan.DashboardDomainDto d) =>
        new(d.Name, RosterBits.Join(d.SupportLevelDisplay, d.TargetRating is { } t ? $"rated {d.Rating} of a target {t}" : $"rated {d.Rating}", d.StageWord) ?? "", false);

    /// <summary>Support claims: what the support run would generate now, over which weeks, and the generated claims not yet paid.</summary>
    private async Task<AreaFigure> SupportClaimsAsync(IRaldalioApiClient api)
    {
        // The support run from the shared readiness read, the same key the claim runs card uses;
        // null when no support run is set up.
        var run = (await Shared("generation-readiness", api.GetGenerationReadinessAsync)).FirstOrDefault(r => r.Kind == GenerationKind.Support);
        var unpaid = (await PaymentQueueAsync(api)).Where(c => c.AutoGenerated && c.Status is not (ServiceClaimStatus.Paid or ServiceClaimStatus.Cancelled))
            .OrderByDescending(c => c.Status == ServiceClaimStatus.OnHold).ThenBy(c => c.ClaimStartDate).ToList();
        int held = unpaid.Count(c => c.Status == ServiceClaimStatus.OnHold);
        // The headline is what the run would generate, zero with no run; held claims warn.
        return new AreaFigure(N(run?.Ready ?? 0),
            (run is null ? "No support claim run is set up." : $"{N(run.Ready)} {run.ReadyNoun} to generate"
                + (run.PeriodStart is { } from && run.PeriodEnd is { } to ? $", {Day(from)} to {Day(to)}." : ".") )
            + $" {Plural(unpaid.Count, "generated claim", "generated claims")} not yet paid.",
            held > 0)
        {
            // All unpaid claims are counted but only the first twelve are listed.
            Counts = [new("to generate", N(run?.Ready ?? 0)), new("not yet paid", N(unpaid.Count)), new("on hold", N(held), held > 0)],
            Rows = unpaid.Take(12).Select(c => new AreaRow(ClaimTitle(c),
                RosterBits.Join(c.StatusDisplay, c.Amount.ToString("C2", Raldalio.Core.NzCulture.Nz), $"{Day(c.ClaimStartDate)} to {Day(c.ClaimEndDate)}") ?? "",
                c.Status == ServiceClaimStatus.OnHold)).ToList(),
            Empty = "Every generated claim is paid.",
        };
    }

    /// <summary>The client's latest shifts still waiting to be rated or reported as a no-show, the latest first.</summary>
    private async Task<AreaFigure> ClientRateShiftAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        // The key carries the viewer's id; asks FeedbackOpen accepts, the latest shift first.
        var open = (await Shared($"feedback-asks-{me}", api.GetFeedbackAsksAsync)).Where(FeedbackOpen).OrderByDescending(a => a.Start).ToList();
        // This card never warns; the line speaks of "your latest shift" for one and a count for
        // more.
        return new AreaFigure(N(open.Count),
            open.Count == 0 ? "Nothing to say about your shifts." : $"Say how {(open.Count == 1 ? "your latest shift" : $"{N(open.Count)} of your shifts")} went, or that nobody came.",
            false)
        {
            Rows = open.Select(a => new AreaRow(RosterBits.Times(a.Start, a.End), RosterBits.Join(a.WorkerName ?? "Support worker to be confirmed", a.KindName) ?? "", false)).ToList(),
            Empty = "Nothing to say about your shifts.",
        };
    }

    /// <summary>This pay fortnight's claims for each funding stream: waiting to be paid, on hold and paid.</summary>
    private async Task<AreaFigure> PaymentsFortnightAsync(IRaldalioApiClient api)
    {
        // The fortnight comes from the pay run period.
        var fortnight = (await PayRunPeriodAsync(api)).Fortnight;
        // The key carries both ends of the fortnight, so each period shares its own read; credits
        // and rejected claims are left out.
        var claims = ClaimSplitFold.Fold(await Shared($"funding-claims-{fortnight.Start:yyyyMMdd}-{fortnight.End:yyyyMMdd}",
                () => api.GetFundingClaimsAsync(fortnight.Start, fortnight.End)))
            .Where(c => InTeams(c.TeamIds) && !IsCreditOrRejected(c)).ToList();
        // Paid includes claims paid in repayment.
        bool Paid(FundingClaimRowDto c) => c.Status is ServiceClaimStatus.Paid or ServiceClaimStatus.PaidInRepayment;
        bool Held(FundingClaimRowDto c) => c.Status == ServiceClaimStatus.OnHold;
        var streams = claims.GroupBy(c => c.PurposeDisplay).OrderBy(g => g.Key).ToList();
        // Waiting is everything neither held nor paid: twenty claims with three held and twelve
        // paid leave five.
        int held = claims.Count(Held), paid = claims.Count(Paid), waiting = claims.Count - held - paid;
        // The headline is the waiting count; held claims warn, and a stream's row warns when any
        // of its claims is held.
        return new AreaFigure(N(waiting),
            claims.Count == 0 ? $"No claim in {fortnight.Label}." : $"Waiting to be paid in {fortnight.Label}, {N(held)} on hold, {N(paid)} paid.",
            held > 0)
        {
            Counts = [new("waiting", N(waiting)), new("on hold", N(held), held > 0), new("paid", N(paid))],
            Rows = streams.Select(g => new AreaRow(g.Key,
                $"{N(g.Count(c => !Paid(c) && !Held(c)))} waiting · {N(g.Count(Held))} on hold · {N(g.Count(Paid))} paid", g.Any(Held))).ToList(),
            Empty = $"No claim in {fortnight.Label}.",
        };
    }
}
