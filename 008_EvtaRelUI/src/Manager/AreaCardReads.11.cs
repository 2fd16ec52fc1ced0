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
    private async Task<AreaFigure> PeopleFirstAidAsync(IRaldalioApiClient api)
    {
        var c = await PeopleTrainingAsync(api);

        // People with no first aid on record at all are not included; Training completion lists them.
        var withAid = c.Records.ToLookup(r => r.UserId);

        var ahead = 90;
        // People with no first aid records never reach NewestAid. Only the newest certificate
        // decides whether the person is listed, so a renewed certificate hides the old expired
        // one.
        var rows = c.People.Where(p => withAid.Contains(p.UserId))
            .Select(p => (Person: p, Aid: TrainingWords.NewestAid(withAid[p.UserId].ToList())))
            .Where(t => t.Aid?.ExpiresOn is { } d && d.Date < Today.AddDays(90))
            .Select(t => (Name: t.Person.Name, Course: t.Aid!.CourseName, ExpiresOn: t.Aid.ExpiresOn!.Value))
            .OrderBy(t => t.ExpiresOn).ThenBy(t => t.Name).ToList();

        // Rows already exclude anything beyond the window, so the rest of rows.Count is exactly
        // the number running out soon.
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

    private async Task<AreaFigure> PeopleTrainingTidyAsync(IRaldalioApiClient api)
    {
        var c = await PeopleTrainingAsync(api);
        var left = N(c.TidyJobsLeft);
        // The tidy line from the summary is used only when jobs remain, so a leftover line is
        // never shown when the count is zero.
        var line = c.TidyJobsLeft == 0 ? "Nothing left to tidy." : c.TidyLine ?? Plural(c.TidyJobsLeft, "job", "jobs") + " left to tidy.";
        return new AreaFigure(left, line) { Empty = "Nothing left to tidy." };
    }

    private async Task<Raldalio.Application.DTOs.AppointmentCentre.ApptPersonSupervisionsDto> PeopleMySupervisionsAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        return await Shared($"supervisions-{me}", () => api.GetPersonSupervisionsAsync(me));
    }

    private async Task<AreaFigure> PeopleSupervisionsComingAsync(IRaldalioApiClient api)
    {
        var r = await PeopleMySupervisionsAsync(api);
        if (r.Problem is { } reason)
            return new AreaFigure("None", reason) { Empty = reason };

        var now = NzClock.Now;
        // The window runs to midnight 15 days ahead. A supervision that has already started but is
        // still ahead shows "Now" rather than its time.
        var rows = r.Rows.Where(x => Raldalio.Client.Appointments.SupervisionList.Ahead(x) && x.Start < Today.AddDays(15))
            .OrderBy(x => x.Start).ToList();
        var next = rows.FirstOrDefault();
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
        var rows = r.Rows.Where(x => x.AsSupervisor && (ToFinish(x.Stage) || x.Stage is Raldalio.Core.Roster.SupervisionStage.Open or Raldalio.Core.Roster.SupervisionStage.RunningOver))
            .OrderBy(x => !ToFinish(x.Stage) ? 1 : 0).ThenBy(x => x.Start).ToList();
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

    private async Task<Raldalio.Application.DTOs.Users.UserDetailDto> PeopleMeDetailAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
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
        // A refused call leaves card null, and the checks built from the staff details still show.
        try { card = await Shared($"my-training-{me}", () => api.GetTrainingPersonCardAsync(me)); }
        catch (Exception e) when (Refused(e)) { }
        var ahead = 90; var soon = Today.AddDays(ahead);
        var items = new List<(AreaRow Row, DateTime? Due)>();
        if (self?.StaffDetails is { } staff)
        {
            void Check(string what, DateTime? on, string done, string ongoing, string missing)
            {
                items.Add((new AreaRow(what, on is { } d ? $"{(d < Today ? done : ongoing)} {Day(d)}" : missing,
                    on is { } d2 && d2 < Today), on));
            }
            // Police check always gets a row. The missing text tells apart a check that was never
            // recorded from one that is recorded without an end date.
            Check("Police check", staff.PoliceCheckExpiry, "Ran out", "Runs out", staff.PoliceCheckStatus is null ? "Not recorded" : "No end date recorded");
            // Driver licence and visa rows appear only when there is an end date. That is why they
            // pass an empty missing text, which is never shown.
            if (staff.DriversLicenceExpiry is not null) Check("Driver licence", staff.DriversLicenceExpiry, "Ran out", "Runs out", "");
            if (staff.VisaExpiry is not null) Check("Visa", staff.VisaExpiry, "Ended", "Can work until", "");
        }

        // A refused training call leaves the checks above on the card.
        var records = card?.Records ?? [];
        var summary = TrainingWords.Summarise(records, null);
        var newestAid = TrainingWords.NewestAid(records);
        // Decides whether the newest first aid record's expiry is counted below. Older first aid
        // records that are done are marked "replaced" and never given a due date.
        var waitingForNewFirstAid = summary.Aid != TrainingWords.AidState.CertificateToCome;
        foreach (var r in records)
        {
            var overtaken = r.Type is TrainingType.FirstAid && r.Stage == TrainingStage.Done
                && r != newestAid;
            // Only records that are done have a due date. A record that is still to come up or
            // under way never counts towards the renew figures.
            var due = r.Stage == TrainingStage.Done && !overtaken
                && (r != newestAid || waitingForNewFirstAid) ? r.ExpiresOn : null;
            var stage = r.Stage switch { TrainingStage.CertificateToCome => "Certificate to come", TrainingStage.InProgress => "Under way",
                _ => string.Join(" · ", new[] { r.FinishedOn is { } f ? "Done " + Day(f) : "Done",
                    !overtaken ? due is { } e ? (e < Today ? "ran out" : "runs out") + " " + Day(e) : null
                    : "replaced" }.Where(x => x is not null)) };
            var name = r.Type == TrainingType.Sector && r.Level is { } n ? $"{r.CourseName} · Level {n}" : r.CourseName;
            items.Add((new AreaRow(name, stage, due is { } qq && qq < Today), due));
        }

        var lapsed = items.Count(i => i.Due is { } d && d < Today);
        // Due dates from today up to and including day 90 count as running out. Earlier dates
        // count as run out, so no item is counted in both.
        var ahead2 = items.Count(i => i.Due is { } d && d >= Today && d <= soon.Date);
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

}
