/*
 * Builds the people-related area cards, each as an AreaFigure with a headline value, a sentence,
 * optional counts, rows and text for an empty list. The cards cover first aid expiry, courses
 * under way, open team places, training levels, tidy jobs, supervisions, the user's own induction
 * and credentials, managed teams with their timesheets, and team requests. Most cards start from
 * the shared training summary returned by PeopleTrainingAsync, or from the current user's id
 * returned by MeAsync. Further API calls go through Shared under string keys such as "home" or
 * "supervisions-{me}", so cards that use the same key draw on the same call. No card relies on
 * another having run first.
 */
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Training;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Training;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The area cards whose number comes from a call of their own, because the summary the
/// rest of these cards share does not carry it.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>
    /// Keeps people whose newest first aid record expires before Today plus 90 days, including ones
    /// already expired, sorted by expiry date and then by name. Say one expiry was yesterday and
    /// one is due in 30 days: the headline is 2, the line reads "1 run out, 1 running out in the
    /// next 90 days", and the card warns.
    /// </summary>
    private async Task<AreaFigure> PeopleFirstAidAsync(IRaldalioApiClient api)
    {
        var c = await PeopleTrainingAsync(api);

        // People with no first aid on record at all are not included; Training completion lists them.
        var withAid = c.Records.ToLookup(r => r.UserId);

        // ahead is used only in the wording, and the filter below writes its 90 separately.
        var ahead = 90;
        // NewestAid picks one record for each person. A person whose pick has no ExpiresOn drops
        // out. The comparison is on dates, so a certificate expiring exactly on Today plus 90 is
        // left out.
        var rows = c.People.Where(p => withAid.Contains(p.UserId))
            .Select(p => (Person: p, Aid: TrainingWords.NewestAid(withAid[p.UserId].ToList())))
            .Where(t => t.Aid?.ExpiresOn is { } d && d.Date < Today.AddDays(90))
            .Select(t => (Name: t.Person.Name, Course: t.Aid!.CourseName, ExpiresOn: t.Aid.ExpiresOn!.Value))
            .OrderBy(t => t.ExpiresOn).ThenBy(t => t.Name).ToList();

        // Lapsed rows are those dated strictly before Today, and every other row is still in date,
        // so rows.Count - lapsed gives the "running out" count.
        var lapsed = rows.Count(r => r.ExpiresOn.Date < Today);
        return new AreaFigure(N(rows.Count),
            rows.Count == 0 ? $"No first aid certificate runs out in the next {ahead} days."
                : $"{N(lapsed)} run out, {N(rows.Count - lapsed)} running out in the next {ahead} days.", lapsed > 0)
        {
            Counts = new[] { new AreaCount("run out", N(lapsed), lapsed > 0), new("running out", N(rows.Count - lapsed)) },
            Rows = rows.Select(r => new AreaRow(r.Name,
                $"{r.Course} · {(r.ExpiresOn.Date < Today ? "ran out" : "runs out")} {Day(r.ExpiresOn)}",
                r.ExpiresOn.Date < Today)).ToList(),
            Empty = $"No first aid certificate runs out in the next {ahead} days.",
        };
    }

    /// <summary>
    /// Courses with people part-way through them, and what is left to do on each.
    /// </summary>
    private async Task<AreaFigure> PeopleTrainingUnderWayAsync(IRaldalioApiClient api)
    {
        var c = await PeopleTrainingAsync(api);

        // A course's own page carries its doses; each page is fetched once and shared.
        var byId = c.Courses.ToDictionary(x => x.Id);
        // Uses the course already in the summary's Courses when it is there, and fetches the
        // course page only for ids it lacks.
        async Task<Raldalio.Application.DTOs.Training.TrainingCourseDto?> Doses(int courseId) => byId.TryGetValue(courseId, out var hit) ? hit
            : await Shared($"course-{courseId}", () => api.GetTrainingCourseAsync(courseId));

        var rows = new List<AreaRow>();
        // Vacancies with no people are skipped. Ties in the first ordering key go to more people
        // first, then to the course name.
        foreach (var v in c.Vacancies.Where(v => v.People.Count > 0)
            .OrderBy(v => v.TopUps + v.ToBeDone == 0 ? 1 : 0)       // ones that can be filled now first
            .ThenByDescending(v => v.People.Count).ThenBy(v => v.CourseName))
        {
            // A vacancy with no CourseId, or a course with no compulsory doses, takes the first
            // branch below.
            var course = v.CourseId is { } id ? await Doses(id) : null;
            var compulsory = course?.Doses.Where(d => d.IsCompulsory).ToArray() ?? [];

            // The branches are checked in order, so the first that matches wins. For example, with
            // compulsory doses present, ToBeDone 3, TopUps 0, InProgress 0 and EmptyDoses 2, the
            // text is the EmptyDoses wording followed by the note about space in a session.
            var state = compulsory.Length == 0 ? (v.Message ?? "Needs courses only a co-ordinator has set out")
                      : v.ToBeDone == 0 ? "Everyone on it has had what is compulsory"
                      : v.TopUps > 0 ? $"{Plural(v.TopUps, "learner finished", "learners finished")} an older version — topping up today is more work than just completing"
                      : v.InProgress == 0 ? $"{(v.EmptyDoses > 0 ? $"{Plural(v.EmptyDoses, "session", "sessions")} no date yet kept it back" : "No session put on yet")} — a course only comes forward once a session has space"
                      : $"{Plural(v.StillToStart, "learner hasn't", "learners haven't")} made a start";
            // && binds tighter than ||, so the row warns when there are top-ups, or when Needs
            // gives None and the course has compulsory doses.
            rows.Add(new AreaRow($"{v.CourseName} · {Plural(v.People.Count, "person", "people")}", state,
                v.TopUps > 0 || Needs(v) == TrainingWords.Togetherness.None && compulsory.Length > 0));
        }

        // sofar is the number of sessions already held. With Doses 5 and DosesStillToHappen 2 it
        // is 3, giving "3 sessions done · 2 left". A course with no session held yet warns.
        foreach (var s in c.Scheduled.Where(s => s.Doses > 0))
        {
            var sofar = s.Doses - s.DosesStillToHappen;
            var state = s.DosesStillToHappen == 0 ? "All sessions are done"
                      : sofar == 0 ? "No session put on yet"
                      : $"{Plural(sofar, "session", "sessions")} done · {N(s.DosesStillToHappen)} left";
            rows.Add(new AreaRow($"{s.CourseName} · {Plural(s.Learners, "person", "people")}", state, sofar == 0));
        }
        // LINQ OrderBy is stable, so within the warned and unwarned groups the vacancy rows keep
        // their earlier order ahead of the scheduled rows.
        rows = rows.OrderBy(r => r.Warn ? 0 : 1).ToList();       // stuck ones first; ties as sorted above

        // A vacancy whose Needs gives None adds its InProgress learners, one giving A or AB adds
        // all its people, and any other vacancy adds nothing.
        var alone = c.Vacancies.Sum(v => Needs(v) switch
        {
            TrainingWords.Togetherness.None => v.InProgress,
            TrainingWords.Togetherness.A or TrainingWords.Togetherness.AB => v.People.Count,
            _ => 0,
        });
        // stuck counts only the None vacancies without top-ups, so it is never more than what
        // those same vacancies add to alone.
        var stuck = c.Vacancies.Sum(v => Needs(v) == TrainingWords.Togetherness.None && v.TopUps == 0 ? v.InProgress : 0);
        var running = c.Scheduled.Sum(s => s.Doses - s.DosesStillToHappen);

        // The line picks the first case that applies: stuck learners, then learners needing a
        // course, then sessions held, then the fallback. The "between two" count is
        // PeopleNeedingAnotherTrainer minus alone, so 5 and 2 give 3.
        return new AreaFigure(Plural(c.CoursesUnderWay, "course", "courses"),
            stuck > 0 ? $"{Plural(stuck, "learner", "learners")} on their own with nothing put on to help them."
            : alone > 0 ? $"{Plural(alone, "learner", "learners")} needing a new course put on."
            : running > 0 ? $"{Plural(running, "session", "sessions")} of courses being given, nobody waiting."
            : "Nothing under way without people.", stuck > 0)
        {
            Counts =
            [
                new("with people", N(c.CoursesUnderWay)),
                new("needing a new one", N(alone), alone > 0),
                new("between two", N(c.PeopleNeedingAnotherTrainer - alone)),
            ],
            Rows = rows,
            Empty = "Nothing going on out there.",
        };
    }

    /// <summary>
    /// Places left in open course teams, and how many people are waiting for one.
    /// </summary>
    private async Task<AreaFigure> PeopleTeamsAttentionAsync(IRaldalioApiClient api)
    {
        var c = await PeopleTrainingAsync(api);
        // A team with both its left count and its limit uses its left count. Otherwise it takes the
        // largest free space among sessions that have a capacity, and a team with no such session
        // adds 0.
        var room = c.Teams.Sum(t =>
            t.Left is { } now && t.Limit is not null ? now
          : t.Sessions.Where(s => s.MaxAttendees > 0).Select(s => s.MaxAttendees - s.Attendees).DefaultIfEmpty(0).Max());
        // Returns a bare "0" figure, with no rows and no warning, when there is neither room nor
        // anyone waiting. Negative room counts as none.
        if (room <= 0 && c.WaitingInTeams == 0)
            return new AreaFigure("0", "No place left in open teams, nobody waiting.");

        // The card warns whenever anyone is waiting. Rows list up to 8 teams, in the summary's
        // order, that are full, or that have no limit and at least one full session.
        return new AreaFigure(N(room), room > 0 && c.WaitingInTeams == 0 ? Plural(room, "place", "places") + " left in open teams."
            : room > 0 ? $"{Plural(room, "place", "places")} left, {c.WaitingInTeams} waiting."
            : $"No place left, {c.WaitingInTeams} waiting.")
        { Warn = c.WaitingInTeams > 0,
          Rows = c.Teams.Where(t => t.Left == 0 || (t.Limit is null && t.Sessions.Any(s => s.Left == 0))).Take(8)
              .Select(t => new AreaRow($"{t.CourseName} · {t.Name}", $"{Plural(t.People, "person", "people")}" + (t.Trainer is null ? " · no trainer" : "")))
              .ToList() };
    }

    private async Task<AreaFigure> PeopleTrainingLevelsAsync(IRaldalioApiClient api)
    {
        var c = await PeopleTrainingAsync(api);
        // Works out each person's level from the first aid courses, with the last entry of Levels
        // as the top level. People with no level are dropped, and the rest are sorted highest
        // level first, then by name.
        var people = c.People.Select(p => (Other: p.Name, Cue: TrainingWords.CueAt(p,
                c.Courses.Where(x => x.Type == TrainingType.FirstAid), TrainingWords.Levels[^1]))).Where(x => x.Cue.Level is not null)
            .OrderByDescending(x => x.Cue.Level).ThenBy(x => x.Other).ToList();
        // The "0" figure here comes with no counts and no rows.
        if (people.Count == 0) return new AreaFigure("0", "No placed people found.");
        // Because of the sort, level 0 people sit at the end of the list, so with more than 8
        // people they may fall outside the rows shown.
        var beginning = people.Count(x => x.Cue.Level == 0);
        return new AreaFigure(N(people.Count), beginning == 0 ? "Every placed person is starting training with experience." : $"{Plural(beginning, "person", "people")} starting with no training level.")
        { Counts = new[] { new AreaCount("beginning", N(beginning), beginning > 0), new("experience", N(people.Count - beginning)) },
          Rows = people.Take(8).Select(p => new AreaRow(p.Other, p.Cue.Level == 0 ? "Level 0 · no training" : $"Level {p.Cue.Level}")).ToList() };
    }

    private async Task<AreaFigure> PeopleTrainingTidyAsync(IRaldalioApiClient api)
    {
        var c = await PeopleTrainingAsync(api);
        var left = N(c.TidyJobsLeft);
        // When no jobs are left the fixed sentence is used even if TidyLine is set. Otherwise
        // TidyLine takes the place of the counted wording.
        var line = c.TidyJobsLeft == 0 ? "Nothing left to tidy." : c.TidyLine ?? Plural(c.TidyJobsLeft, "job", "jobs") + " left to tidy.";
        return new AreaFigure(left, line) { Empty = "Nothing left to tidy." };
    }

    private async Task<Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSupervisionsDto> PeopleMySupervisionsAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        // The key carries the user id, and both supervision cards read this one result.
        return await Shared($"supervisions-{me}", () => api.GetPersonSupervisionsAsync(me));
    }

    private async Task<AreaFigure> PeopleSupervisionsComingAsync(IRaldalioApiClient api)
    {
        var r = await PeopleMySupervisionsAsync(api);
        // A reported problem replaces the whole card: headline "None", with the reason as both the
        // line and the empty text.
        if (r.Problem is { } reason)
            return new AreaFigure("None", reason) { Empty = reason };

        // The current time is read once, so the "Now" test and the ordering agree.
        var now = NzClock.Now;
        // The cut-off is Today plus 15 days, compared with each full start time. Rows must also
        // pass SupervisionList.Ahead.
        var rows = r.Rows.Where(x => Raldalio.Client.Appointments.SupervisionList.Ahead(x) && x.Start < Today.AddDays(15))
            .OrderBy(x => x.Start).ToList();
        var next = rows.FirstOrDefault();
        // The headline says "Now" when the earliest row has already started, and otherwise gives
        // its weekday and time.
        return new AreaFigure(next is null ? "None" : next.Start <= now ? "Now" : $"{next.Start:ddd h:mmtt}",
            next is null ? "No supervision in the next two weeks." : $"With {next.OtherName}{(next.ByPhone ? ", by phone" : "")}.")
        {
            Counts = new[] { new AreaCount("you supervise", N(rows.Count(x => x.AsSupervisor))), new("yours", N(rows.Count(x => !x.AsSupervisor))) },
            Rows = rows.Select(x => new AreaRow($"{Day(x.Start)}, {x.Start:h:mmtt} · {x.OtherName}",
                (x.AsSupervisor ? "You are supervising" : "Your supervision") + (x.ByPhone ? " · by phone" : ""))).ToList(),
            Empty = "No supervision in the next two weeks.",
        };
    }

    private async Task<AreaFigure> PeopleSupervisionsOpenAsync(IRaldalioApiClient api)
    {
        var r = await PeopleMySupervisionsAsync(api);
        if (r.Problem is { } reason)
            return new AreaFigure("0", reason) { Empty = reason };
        // Only supervisions the user ran are listed. Rows that ToFinish picks out come first, and
        // within each group rows are ordered by start time.
        var rows = r.Rows.Where(x => x.AsSupervisor && (ToFinish(x.Stage) || x.Stage is Raldalio.Core.Roster.SupervisionStage.Open or Raldalio.Core.Roster.SupervisionStage.RunningOver))
            .OrderBy(x => !ToFinish(x.Stage) ? 1 : 0).ThenBy(x => x.Start).ToList();
        // Everything not counted here, Open stages included, falls under "running over". In the
        // row text, any stage other than the named ones reads "Running over".
        var straight = rows.Count(x => ToFinish(x.Stage));
        return new AreaFigure(N(rows.Count), rows.Count == 0 ? "Every supervision you ran is finished." : Plural(rows.Count, "supervision", "supervisions") + " you ran not finished yet.", straight > 0)
        {
            Counts = new[] { new AreaCount("to finish", N(straight), straight > 0), new("running over", N(rows.Count - straight)) },
            Rows = rows.Select(x => new AreaRow(Day(x.Start) + " · " + x.OtherName, x.Stage switch
            {
                Raldalio.Core.Roster.SupervisionStage.ChangesClosed => "To finish",
                Raldalio.Core.Roster.SupervisionStage.NotTapped or Raldalio.Core.Roster.SupervisionStage.NotStarted => "To finish · say whether it happened",
                _ => "Running over",
            }, ToFinish(x.Stage))).ToList(),
            Empty = "Every supervision you ran is finished.",
        };
    }

    private async Task<AreaFigure> PeopleMyInductionAsync(IRaldalioApiClient api)
    {
        var c = await PeopleTrainingAsync(api);
        // A missing induction gives "Not assigned" with the problem text if there is one, and no
        // warning.
        if (c.MyInduction is not { } m)
            return new AreaFigure("Not assigned", c.MyInductionProblem ?? "No induction is assigned.", false);
        // Only reviews for modules numbered up to Completed are counted. The >= test relies on the
        // enum's numeric order, so any status declared after Passed counts as passed too.
        var passed = c.ModuleReviews.Count(r => r.ModuleNumber <= m.Completed && r.Status >= ComponentReview.ReviewStatus.Passed);
        // A recorded problem keeps the induction from reading as done even when every module is
        // completed.
        var done = m.Completed >= m.TotalModules && c.MyInductionProblem is null;
        // The Min keeps the module number in range. Completed 3 of 5 shows "Module 4 of 5", and 5
        // of 5 with a problem shows "Module 5 of 5". The rows are rotated so that reviews after
        // the first Completed entries come first, and only those within Completed that are neither
        // passed nor in placement verification warn.
        return new AreaFigure(done ? "Done" : $"Module {Math.Min(m.Completed + 1, m.TotalModules)} of {m.TotalModules}",
            done ? "Induction is complete." : m.Override is TrainingOverride.Paused ? "Paused." : $"Passed {passed} of {m.Completed} so far.")
        { Counts = new[] { new AreaCount("passed", $"{passed} of {m.Completed}", passed < m.Completed), new("modules", $"{m.Completed} of {m.TotalModules}", false) },
          Rows = c.ModuleReviews.Skip(m.Completed).Concat(c.ModuleReviews.Take(m.Completed))
              .Take(8).Select(r => new AreaRow($"Module {r.ModuleNumber} · {r.Title}", r.Status switch
              {
                  ComponentReview.ReviewStatus.Passed => "Passed",
                  ComponentReview.ReviewStatus.PlacementVerification => "Passed · reporting for placement",
                  ComponentReview.ReviewStatus.Failed => "Needs another go",
                  ComponentReview.ReviewStatus.WaitingForReview => "Waiting for review",
                  _ => "To do",
              }, r.ModuleNumber <= m.Completed && r.Status is not (ComponentReview.ReviewStatus.Passed or ComponentReview.ReviewStatus.PlacementVerification))).ToList(),
          Empty = "No modules recorded." };
    }

    private async Task<Raldalio.Application.DTOs.Users.UserDetailDto> PeopleMeDetailAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        // Keyed per user so that each user's detail is fetched under its own key.
        return await Shared($"me-detail-{me}", () => api.GetUserByIdAsync(me));
    }

    /// <summary>
    /// The person's own police check, driver licence, visa and training, with what has run out
    /// or runs out in the next 90 days.
    /// </summary>
    private async Task<AreaFigure> PeopleMyCredentialsAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);

        // The same card the person's own training page asks for.
        var self = await PeopleMeDetailAsync(api);
        TrainingPersonCardDto? card = null;
        // Only exceptions that Refused accepts are swallowed, and they leave card null. Any other
        // exception propagates out of the card.
        try { card = await Shared($"my-training-{me}", () => api.GetTrainingPersonCardAsync(me)); }
        catch (Exception e) when (Refused(e)) { }
        // soon gives the upper bound for counting items as running out.
        var ahead = 90; var soon = Today.AddDays(ahead);
        var items = new List<(AreaRow Row, DateTime? Due)>();
        // Staff checks appear only when the detail result and its StaffDetails are both present.
        if (self?.StaffDetails is { } staff)
        {
            // Adds a row that states the date with the past or future wording, warns when the date
            // is before Today, and falls back to the missing text when there is no date.
            void Check(string what, DateTime? on, string done, string ongoing, string missing)
            {
                items.Add((new AreaRow(what, on is { } d ? $"{(d < Today ? done : ongoing)} {Day(d)}" : missing,
                    on is { } d2 && d2 < Today), on));
            }
            // The police check is listed even without a date. Its text then depends on whether a
            // status is recorded.
            Check("Police check", staff.PoliceCheckExpiry, "Ran out", "Runs out", staff.PoliceCheckStatus is null ? "Not recorded" : "No end date recorded");
            // The licence and visa rows are added only when they have a date, so their empty
            // missing text is never shown.
            if (staff.DriversLicenceExpiry is not null) Check("Driver licence", staff.DriversLicenceExpiry, "Ran out", "Runs out", "");
            if (staff.VisaExpiry is not null) Check("Visa", staff.VisaExpiry, "Ended", "Can work until", "");
        }

        // A refused training call leaves the checks above on the card.
        var records = card?.Records ?? [];
        var summary = TrainingWords.Summarise(records, null);
        var newestAid = TrainingWords.NewestAid(records);
        // True unless the summary reports a first aid certificate still to come.
        var waitingForNewFirstAid = summary.Aid != TrainingWords.AidState.CertificateToCome;
        foreach (var r in records)
        {
            // A completed first aid record that is not the newest has been replaced, so it gets no
            // due date.
            var overtaken = r.Type is TrainingType.FirstAid && r.Stage == TrainingStage.Done
                && r != newestAid;
            // Only done records carry a due date. For the newest first aid record, its expiry
            // counts only while no new certificate is awaited. Records of other types keep their
            // ExpiresOn.
            var due = r.Stage == TrainingStage.Done && !overtaken
                && (r != newestAid || waitingForNewFirstAid) ? r.ExpiresOn : null;
            // Done records join their finish day with the expiry wording or "replaced", and the
            // null parts are filtered out.
            var stage = r.Stage switch { TrainingStage.CertificateToCome => "Certificate to come", TrainingStage.InProgress => "Under way",
                _ => string.Join(" · ", new[] { r.FinishedOn is { } f ? "Done " + Day(f) : "Done",
                    !overtaken ? due is { } e ? (e < Today ? "ran out" : "runs out") + " " + Day(e) : null
                    : "replaced" }.Where(x => x is not null)) };
            // Only sector courses with a level get the level added to the name.
            var name = r.Type == TrainingType.Sector && r.Level is { } n ? $"{r.CourseName} · Level {n}" : r.CourseName;
            items.Add((new AreaRow(name, stage, due is { } qq && qq < Today), due));
        }

        // Items dated after the 90-day bound are counted in neither total, but they still appear
        // as rows.
        var lapsed = items.Count(i => i.Due is { } d && d < Today);
        var ahead2 = items.Count(i => i.Due is { } d && d >= Today && d <= soon.Date);
        // Rows show lapsed items first, then dated ones, then undated ones, each ordered by due
        // date.
        return new AreaFigure(N(lapsed + ahead2),
            lapsed + ahead2 == 0 ? "Everything is in date." : $"{N(lapsed)} run out, {N(ahead2)} running out in the next {ahead} days.", lapsed > 0)
        {
            Counts =
            [
                new("to renew", N(lapsed + ahead2), lapsed > 0),
                new("training level", summary.HasLevel ? $"Level {summary.Level}" : "None"),
                new("courses done", N(records.Count(r => r.Stage == TrainingStage.Done))),
            ],
            Rows = items.OrderBy(i => i.Due is { } d && d < Today ? 0 : i.Due is not null ? 1 : 2).ThenBy(i => i.Due).Select(i => i.Row).ToList(),
            Empty = "No credentials or training are recorded for you.",
        };
    }

    /// <summary>
    /// Managers are listed inside each team rather than once for the whole site — a team's
    /// manager is held on the team. Someone can be the manager of two teams and reported
    /// against in both.
    /// </summary>
    private async Task<AreaFigure> PeopleMyManagerAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        var overview = await Shared("home", () => api.GetDashboardOverviewAsync());
        var misses = new List<string>();
        // Teams the user manages directly come from the dashboard overview. Teams reached through
        // a manager group are added in the loop below.
        var mine = overview.Teams.Where(t => t.ManagerId == me).ToList();
        // A manager group adds the overview teams of its service that the group lists, but only
        // when the user is among its managers.
        foreach (var group in overview.ManagerGroups)
            try
            {
                var full = await Shared($"mgr-{group.Id}", () => api.GetServiceManagerGroupAsync(group.Id));
                if (full.Managers.Any(m => m.UserId == me))
                    mine.AddRange(overview.Teams.Where(t => t.ServiceId == full.ServiceId && t.Team is not null && full.Teams.Contains(t.Team!)));
            }
            catch (Exception e) when (Refused(e)) { misses.Add(Surname(group.UserNameOrBlank)); }
        // Teams reached both directly and through a group are kept once. The dictionary built from
        // needs depends on this, because duplicate keys would throw.
        mine = mine.DistinctBy(t => t.Team).ToList();

        // Counts the days back to Monday: Sunday (0) gives 6, Monday gives 0 and Wednesday gives
        // 2.
        static DateOnly Monday(DateOnly d) => d.AddDays(-(((int)d.DayOfWeek + 6) % 7));
        var weeks = mine.Select(t => t.Team!).Distinct().ToList();
        // The lines are fetched in parallel for the current week, and WhenAll returns the results
        // in the same order as weeks.
        var lineSets = await Task.WhenAll(weeks.Select(w => Shared($"mine-{me}-{w.Value}", () =>
            api.GetServiceTimesheetApprovalLinesAsync(w.ServiceId!.Value, Monday(DateOnly.FromDateTime(Today)), w.Id))));
        // A team stays only if the user has a line with rostered hours above zero. A missing line
        // drops out, because a lifted comparison with null is false.
        var timesheets = weeks.Select((w, i) => (w, line: lineSets[i].FirstOrDefault(l => l.UserId == me)))
            .Where(t => t.line?.RosteredHours > 0).Select(t => t.w).ToList();
        // Only a team that has sales needs a roster summary.
        var summaries = (await Task.WhenAll(timesheets.Where(t => t.HasSales).Select(t => Shared($"mine-{me}-{t.Value}-summary", () =>
            api.GetTimesheetSummaryAsync(t.ServiceId!.Value, t.Id))))).ToList();

        // The key includes the current cycle's start date, so participation is fetched separately
        // for each cycle.
        var figures = await Task.WhenAll(mine.Select(t => Shared($"part-{t.Team!.Value}-{Cycle.CurrentStart:yyyy-MM-dd}", () =>
            api.GetTeamParticipationAsync(t.Team!.Value))));
        // Zip pairs teams with figures by position, and teams with no learners leading are left
        // out.
        var needs = mine.Zip(figures, (t, f) => (t, f)).Where(x => x.f.LearnersLead > 0)
            .ToDictionary(x => x.t.Team!, x => x.f);

        var rows = new List<AreaRow>();
        foreach (var team in mine.OrderBy(t => t.TeamName))
        {
            var worked = needs.TryGetValue(team.Team!, out var f);
            var training = worked ? $"  {Plural(f!.LearnersLead, "learner", "learners")} on open courses" : "";
            rows.Add(new AreaRow(team.TeamName, $"{Plural(team.People, "person", "people")}" + training,
                worked && f!.BelowLimit));
            if (timesheets.Contains(team.Team!))
            {
                // Where the roster's own summary disagrees with the supervisor's lines, say so on the row.
                var summary = team.HasSales ? summaries[timesheets.Where(t => t.HasSales).ToList().IndexOf(team.Team!)] : null;
                var state = TimesheetVerdict(team, summary);
                rows.Add(new AreaRow($"   {team.TimesheetWorkers} working under {team.TimesheetSupervisors}",
                    $"{team.TimesheetSignedLines}/{team.TimesheetLines} signed" + (summary is { LineSubtotals: { } s } && Roster.Worksheet.OutOfBalance(s) is not null ? " · summary does not balance" : "") + (state is null ? "" : $" · {state}"),
                    team.TimesheetBlocksSubmission));
            }
        }
        // The headline counts the managed teams that were found, and the card warns when any
        // manager group was refused.
        return new AreaFigure(N(mine.Count),
            misses.Count == 0 ? "No overseeing team follows you." : $"{misses.Count} managed team not shown.", misses.Count > 0) { Rows = rows, Empty = "No overseeing team follows you." };
    }

    /// <summary>
    /// Open actions connected to a manager's teams, matched on the teams' services.
    /// </summary>
    private async Task<AreaFigure> PeopleTeamRequestsAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        // Both calls are started before either is awaited, so they run together.
        var teamsTask = Shared($"my-teams-{me}", () => api.GetUserTeamsAsync(me));
        var actionsTask = Shared("actions", () => api.GetOrgActionsAsync());
        await Task.WhenAll(teamsTask, actionsTask);
        var teams = await teamsTask;
        var actions = await actionsTask;

        // An open action belongs to the user's teams when its Program matches a team's service
        // name, ignoring case, or when ActionShown.Related finds a team in its combined text.
        var related = actions.Where(a => a.Status != ActionWords.Closed &&
            (teams.Any(t => string.Equals(a.Program, t.ServiceName, StringComparison.OrdinalIgnoreCase))
            || teams.Any(t => ActionShown.Related($"{a.Request} {a.Notes} {a.People} {a.ActionType}",
                t.Name, t.ServiceName)))).ToList();
        var needing = related.Count(a => ActionWords.NeedsMe(a, me));

        // Rows show up to 8 related actions and warn when the action needs the user or YouHave is
        // set.
        return new AreaFigure(N(related.Count), related.Count == 0 ? "No open actions are connected to your teams."
            : needing == 0 ? $"{Plural(related.Count, "team request", "team requests")} open, nothing waiting on your go."
            : $"{N(needing)} waiting on you, {related.Count - needing} not yours."){ Rows = related.Take(8).Select(a => new AreaRow(
            ActionWords.Subject(a), ActionWords.Card(a, me), ActionWords.NeedsMe(a, me) || ActionWords.Statuses.Facts(a).YouHave)).ToList(), Empty = "No open actions are connected to your teams." };
    }
}
