using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Dashboard.Charts;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.StaffReviews;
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
        var centre = await Shared("appointment-centre", api.GetAppointmentCentreAsync);
        var ids = centre.Viewer.HomeTeamIds.Count > 0 ? centre.Viewer.HomeTeamIds
            : centre.Viewer.HomeTeamId is { } one ? [one] : [];
        if (!centre.Viewer.IsLeader || ids.Count == 0) return null;
        var names = centre.Teams.Where(t => ids.Contains(t.Id)).Select(t => t.Name).ToList();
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

    private static string ReviewState(StaffReviewDueRowDto r, bool probation) =>
        probation ? "Probation review" : string.IsNullOrWhiteSpace(r.ReviewName) ? "Review" : r.ReviewName;

    /// <summary>An expired or failed record.</summary>
    private static bool IsLapsed(MissingState s) => s is MissingState.Expired or MissingState.Failed;

    private async Task<List<MissingRecordRowDto>> PeopleGapsAsync(IRaldalioApiClient api) =>
        [.. (await Shared("missing-records", api.GetMissingRecordsAsync)).Rows.Where(r => InTeams(r.TeamIds))];

    /// <summary>Every gap in the records people must hold: missing, expired or failed, and expiring.</summary>
    private async Task<AreaFigure> PeopleMissingRecordsAsync(IRaldalioApiClient api)
    {
        var all = await Shared("missing-records", api.GetMissingRecordsAsync);
        var gaps = await PeopleGapsAsync(api);
        int lapsed = gaps.Count(r => IsLapsed(r.State));
        var people = gaps.GroupBy(r => r.UserId)
            .OrderByDescending(g => g.Count(r => IsLapsed(r.State))).ThenByDescending(g => g.Count()).ThenBy(g => g.First().Name).ToList();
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
        var all = await Shared("missing-records", api.GetMissingRecordsAsync);
        var dated = (await PeopleGapsAsync(api)).Where(r => r.State != MissingState.Missing)
            .OrderBy(r => r.Expires ?? r.FailedOn ?? DateTime.MinValue).ThenBy(r => r.Name).ToList();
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
        var staff = (await Shared("staff-reviews-due", api.GetStaffReviewsDueAsync)).Rows.Where(r => InTeams(r.TeamIds)).ToList();
        var today = Today;
        var dated = staff.Where(r => !r.WithReviewer).Select(r => (Row: r, When: ReviewDate(r))).Where(x => x.When.Date is { } d && d <= today.AddDays(30))
            .OrderBy(x => x.When.Date).ToList();
        int late = dated.Count(x => x.When.Date < today);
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
        var open = (await Shared("offboarding", api.GetOffboardingListAsync)).Where(r => r.Open > 0).OrderBy(r => r.LeftOn).ToList();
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

    private async Task<List<TrainingRequiredRowDto>> TrainingRequiredRowsAsync(IRaldalioApiClient api) =>
        [.. (await Shared("training-required", api.GetTrainingRequiredChartAsync)).Rows.Where(r => InTeam(r.TeamId == 0 ? null : r.TeamId))];

    /// <summary>The required courses people have not started or have let expire, the most first.</summary>
    private async Task<AreaFigure> PeopleTrainingRequiredAsync(IRaldalioApiClient api)
    {
        var courses = (await TrainingRequiredRowsAsync(api)).GroupBy(r => r.CourseId)
            .Select(g => (Name: g.First().CourseName, NotStarted: g.Sum(r => r.NotStarted), Expired: g.Sum(r => r.Expired)))
            .Where(c => c.NotStarted + c.Expired > 0).OrderByDescending(c => c.NotStarted + c.Expired).ThenBy(c => c.Name).ToList();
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
        int Total(IEnumerable<TrainingRequiredRowDto> r) => r.Sum(x => x.Complete + x.InProgress + x.Expired + x.NotStarted);
        var courses = rows.GroupBy(r => r.CourseId).Where(g => Total(g) > 0)
            .Select(g => (Name: g.First().CourseName, Share: TrainingShare(g.Sum(r => r.Complete), Total(g)), Left: Total(g) - g.Sum(r => r.Complete)))
            .OrderBy(c => c.Share).ThenBy(c => c.Name).ToList();
        int share = TrainingShare(rows.Sum(r => r.Complete), Total(rows));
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
        var queue = await Shared("journal-review-queue", api.GetJournalReviewQueueAsync);
        var rows = queue.ToReview.OrderBy(r => r.Since).ToList();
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
        var clients = chart.Clients.Where(c => InTeams(c.TeamIds) && c.Routines > 0).ToList();
        int due = clients.Sum(c => c.Routines), done = clients.Sum(c => c.Done), unanswered = clients.Sum(c => c.NotAnswered);
        var gaps = clients.Where(c => c.NotAnswered + c.NoShift > 0).OrderByDescending(c => c.NotAnswered + c.NoShift).ThenBy(c => c.Name).ToList();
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
        public static bool IsUnplannedLine(ApptPeopleHoursLineDto l) => !IsPlannedLine(l);
        public static double PlannedOf(ApptPeopleHoursLineDto l) => l.PlannedHours ?? 0;
        public static double RosteredOf(ApptPeopleHoursLineDto l) => l.RosteredHours;
        public static double WorkedOf(ApptPeopleHoursLineDto l) => l.WorkedHours;
        /// <summary>On a line with nothing planned every rostered hour is unplanned.</summary>
        public static double UnplannedHoursOf(ApptPeopleHoursLineDto l) => l.RosteredHours;
        public static string? LeaderOf(ApptPeopleHoursLineDto l) => l.LeaderName;
        public static bool IsNamed(string? name) => !string.IsNullOrWhiteSpace(name);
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
        ApptCountsDto counts = await Shared("appointment-counts", () => api.GetAppointmentCountsAsync((IReadOnlyCollection<int>?)null));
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
        var me = await MeAsync(api);
        var cover = await Shared($"my-open-shifts-{me}", api.GetMyOpenShiftsAsync);
        var asked = cover.Open.Where(o => o.Asked).OrderBy(o => o.Start).ToList();
        var offers = OffersToMe(cover.Offers.OrderBy(o => o.Start), [.. asked.Select(o => o.Key)], cover.Now);
        int canAsk = cover.Open.Count(o => !o.Asked && o.CanAsk);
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
        var (asked, covering, covered) = LeaveCovers(board.Covers, me);
        var rows = board.Covers.Where(c => (c.CoverUserId == me || c.ManagerUserId == me) && c.State is LeaveCoverState.Asked or LeaveCoverState.Accepted
                && c.LastDay.Date >= Today)
            .OrderByDescending(c => c.State == LeaveCoverState.Asked && c.CoverUserId == me).ThenBy(c => c.FromDate).ToList();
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
        var percent = FundingText.Percent(running.Sum(r => r.Spent), running.Sum(r => r.Allocation));
        var allowed = FundingText.Percent(running.Sum(r => r.AllowedToDate), running.Sum(r => r.Allocation));
        var line = running.Count == 0 ? "No funding is running." : $"{Plural(running.Count, "authorisation", "authorisations")} running.";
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
        var rows = (await FundingRunningAsync(api)).Where(r => r.Status == pace)
            .OrderByDescending(r => Math.Abs(r.Variance)).ThenBy(r => r.ClientName).ToList();
        int far = rows.Count(IsOverRun);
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

    private Task<AreaFigure> OverspendingAsync(IRaldalioApiClient api) =>
        FundingPaceStateAsync(api, FundingPaceStatus.Overspending, "overspending", "No service is spending ahead of pace.");

    private Task<AreaFigure> UnderspendingAsync(IRaldalioApiClient api) =>
        FundingPaceStateAsync(api, FundingPaceStatus.Underspending, "underspending", "No service is spending behind pace.");

    /// <summary>The running authorisations by pace: on track, overspending and underspending.</summary>
    private async Task<AreaFigure> FundingPaceAsync(IRaldalioApiClient api)
    {
        var running = await FundingRunningAsync(api);
        int Of(FundingPaceStatus p) => running.Count(r => r.Status == p);
        int over = Of(FundingPaceStatus.Overspending);
        return new AreaFigure(N(Of(FundingPaceStatus.OnTrack)) + " of " + N(running.Count),
            running.Count == 0 ? "No funding is running." : $"On track. {N(over)} overspending, {N(Of(FundingPaceStatus.Underspending))} underspending.",
            over > 0)
        {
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
        var open = credits.Where(c => c.Status is DirectCreditStatus.Open or DirectCreditStatus.FileMade)
            .OrderByDescending(IsOverdueCredit).ThenBy(c => c.ProcessingDate ?? DateTime.MaxValue).ToList();
        int overdue = open.Count(IsOverdueCredit);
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

    private async Task<List<ServiceLineListDto>> ServiceLinesAsync(IRaldalioApiClient api) =>
        [.. (await Shared("service-lines", api.GetAllServiceLinesAsync)).Where(l => InTeams(l.TeamIds))];

    private static string ServiceTitle(ServiceLineListDto l) => l.ClientName + " · " + l.ServiceTypeName;

    /// <summary>Services on hold, the longest held first; those held over four weeks marked.</summary>
    private async Task<AreaFigure> ServicesOnHoldAsync(IRaldalioApiClient api)
    {
        var held = (await ServiceLinesAsync(api)).Where(l => l.Status == ServiceLineStatus.OnHold)
            .OrderBy(l => l.HeldSince ?? DateTime.MaxValue).ThenBy(l => l.ClientName).ToList();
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
        var lines = (await ServiceLinesAsync(api)).Where(l => l.Status is ServiceLineStatus.Current or ServiceLineStatus.AwaitingSA
                && (l.AuthorisationRanOutOn is not null || l.DaysUntilExpiry is { } d && d <= 56))
            .OrderBy(l => l.DaysUntilExpiry ?? -(l.DaysSinceAuthorisationRanOut ?? 0)).ToList();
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
        var exits = lines.Where(l => l.IsExitPending || l.Status == ServiceLineStatus.PendingExit).ToList();
        var starting = lines.Where(l => l.StartDate.Date >= today && l.StartDate.Date <= today.AddDays(14)).OrderBy(l => l.StartDate).ToList();
        var started = lines.Where(l => l.StartDate.Date < today && l.StartDate.Date >= today.AddDays(-14)).ToList();
        var ended = lines.Where(l => l.EndedOn is { } e && e.Date <= today && e.Date >= today.AddDays(-14)).ToList();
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
        public static async Task<T> Within<T>(IEnumerable<Raldalio.Core.Dashboards.DashboardScopeTeam> teams, Func<Task<T>> read)
        {
            // The value flows into the read's awaits and is put back when the read is done.
            var before = s_teams.Value;
            s_teams.Value = teams.Select(t => t.Id).ToHashSet();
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

    /// <summary>Where a card's figure opens: the page its card names as home.</summary>
    private static class CardTarget
    {
        public static string? For(string card) => Raldalio.Core.Dashboards.DashboardCards.Find(card)?.Home;
    }

    /// <summary>Everything at the houses that needs attention, overdue first.</summary>
    private async Task<AreaFigure> HousesAttentionAsync(IRaldalioApiClient api) =>
        (await ResHousesLevelAsync(api, [ResKindHouseNotes, ResKindAbsence, ResKindMoveIn, ResKindMaintenance, ResKindHazardReview, ResKindFireSafety],
            "Nothing at the houses needs attention."))!;

    /// <summary>Beds filled against the houses' capacity, the houses with room first.</summary>
    private async Task<AreaFigure> BedsAsync(IRaldalioApiClient api)
    {
        var houses = (await ResHousesCentreAsync(api)).Houses.Where(h => InTeams(h.TeamIds)).ToList();
        int filled = houses.Sum(h => h.Current), beds = houses.Sum(h => h.Capacity), coming = houses.Sum(h => h.MovingIn);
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

    /// <summary>The sites and how many houses and residents each holds.</summary>
    private async Task<AreaFigure> ResSitesAsync(IRaldalioApiClient api)
    {
        var houses = (await ResHousesCentreAsync(api)).Houses.Where(h => InTeams(h.TeamIds) && h.SiteId is not null).ToList();
        var sites = houses.GroupBy(h => h.SiteId).OrderBy(g => g.First().SiteName).ToList();
        return new AreaFigure(N(sites.Count), sites.Count == 0 ? "No house belongs to a site." : $"{Plural(houses.Count, "house", "houses")} on {Plural(sites.Count, "site", "sites")}.", false)
        {
            Counts = [new("sites", N(sites.Count)), new("houses", N(houses.Count)), new("residents", N(houses.Sum(h => h.Current)))],
            Rows = sites.Select(g => new AreaRow(g.First().SiteName, $"{Plural(g.Count(), "house", "houses")} · {Plural(g.Sum(h => h.Current), "resident", "residents")}", false)).ToList(),
            Empty = "No house belongs to a site.",
        };
    }

    /// <summary>Requests for access to a record waiting on a decision, the oldest first.</summary>
    private async Task<AreaFigure> AdminAccessRequestsAsync(IRaldalioApiClient api)
    {
        var queue = await Shared("access-requests", api.GetAccessRequestQueueAsync);
        var waiting = queue.Waiting.OrderBy(r => r.SentAt).ToList();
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
        var users = (await Shared("access-users", api.GetAccessUsersAsync)).Where(u => !u.IsTerminated && InTeams(u.TeamIds)).ToList();
        var held = users.Where(u => u.SignInHeldSince is not null).OrderBy(u => u.SignInHeldSince).ToList();
        var temp = users.Where(u => u.UsingTempPassword && u.SignInHeldSince is null).OrderBy(u => u.FullName).ToList();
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
        var devices = await Shared("offline-devices", async () => (await api.GetOfflineDevicesAsync()).ToList());
        int waiting = DevicesIn(OfflineDeviceStatus.Pending, devices);
        var rows = devices.Where(d => OfflineComputerRules.StatusOf(d.Status) is OfflineDeviceStatus.Pending or OfflineDeviceStatus.Suspended)
            .OrderBy(d => d.StatusAt).ToList();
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
        var policies = g.Centre.Documents.Where(d => GovIndex.IsPolicy(d) && !GovIndex.IsArchived(d)).ToList();
        var overdue = policies.Where(g.ReviewOverdue).OrderBy(d => d.NextReview).ToList();
        var coming = policies.Where(d => g.Waiting(d) is not null).ToList();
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
        var mine = (await Shared("comms-broadcasts", api.ListCommsBroadcastsAsync)).Mine
            .Where(b => b.State is BroadcastState.Showing or BroadcastState.Upcoming)
            .OrderBy(b => b.State == BroadcastState.Showing ? 0 : 1).ThenBy(b => b.UntilDate).ToList();
        // Warned while an announcement that asks for a confirmed read ends by tomorrow with reads still missing.
        bool Short(CommsBroadcastRowDto b) => b.State == BroadcastState.Showing && b.ConfirmRead && b.Confirmed < b.Reached && b.UntilDate.Date <= Today.AddDays(1);
        int showing = mine.Count(b => b.State == BroadcastState.Showing);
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
        var live = (await Shared($"my-feedback-{me}", api.GetMyFeedbackAsync))
            .Where(r => r.Stage is not (FeedbackStage.Done or FeedbackStage.WontDo or FeedbackStage.Duplicate or FeedbackStage.Withdrawn or FeedbackStage.Dismissed) || r.NewAnswer)
            .OrderByDescending(r => r.NewAnswer).ThenByDescending(r => r.SentAt).ToList();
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
        var waiting = (await FeedbackReportsAsync(api)).Where(r => (r.Stage == FeedbackStage.New || r.TheyAdded) && r.ClearedAt is null)
            .OrderByDescending(r => r.Urgent).ThenByDescending(r => r.SentAt).ToList();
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
        var mine = await Shared($"my-leave-{me}", async () => await api.GetMyLeaveBalancesAsync() ?? new MyLeaveBalancesDto());
        var annual = mine.Balances.FirstOrDefault(b => b.Type == LeaveBalanceType.AL4W);
        bool builtUp = annual is { Units: LeaveBalanceUnits.Weeks } a && a.Available >= AnnualLeaveBuiltUpWeeks;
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
        var onSite = await Shared("visitors-on-site", () => VisitorLogApi.GetVisitorsOnSiteAsync(api));
        var left = onSite.Where(v => v.SignedOutAt is null && NzClock.ToNz(v.SignedInAt).Date < Today).OrderBy(v => v.SignedInAt).ToList();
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
        var byWho = running.GroupBy(r => string.IsNullOrWhiteSpace(r.CoordinatorName) ? "No co-ordinator" : r.CoordinatorName!.Trim())
            .Select(g => (Who: g.Key, All: g.Count(), Over: g.Count(r => r.Status == FundingPaceStatus.Overspending), Under: g.Count(r => r.Status == FundingPaceStatus.Underspending)))
            .OrderByDescending(x => x.Over).ThenByDescending(x => x.Under).ThenBy(x => x.Who).ToList();
        int over = byWho.Sum(x => x.Over);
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
        var open = (await Shared("surveys", api.GetSurveysAsync)).Rows.Where(r => r.Open).OrderBy(r => r.DueOn).ToList();
        bool Behind(SurveySendRowDto r) => r.SentTo > 0 && r.DueOn.Date <= Today.AddDays(2) && r.Answered * 2 < r.SentTo;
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
        var current = (await ServiceLinesAsync(api)).Where(l => l.Status is ServiceLineStatus.Current or ServiceLineStatus.OnHold).ToList();
        var byService = current.GroupBy(l => l.ServiceTypeName).OrderByDescending(g => g.Select(l => l.ServiceClientId).Distinct().Count()).ThenBy(g => g.Key).ToList();
        int clients = current.Select(l => l.ServiceClientId).Distinct().Count();
        return new AreaFigure(N(clients), clients == 0 ? "No client is in service." : $"Clients in service, across {Plural(byService.Count, "service", "services")}.", false)
        {
            Counts = [new("clients", N(clients)), new("on hold", N(current.Count(l => l.Status == ServiceLineStatus.OnHold)))],
            Rows = byService.Select(g => new AreaRow(g.Key, Plural(g.Select(l => l.ServiceClientId).Distinct().Count(), "client", "clients"), false)).ToList(),
            Empty = "No client is in service.",
        };
    }
}
