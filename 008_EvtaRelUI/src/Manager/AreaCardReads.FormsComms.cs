using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Client.Comms;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The team-forms hubs' own reads. Each is a cut of what the team desk already holds:
/// Complaints is that desk's complaint filter, Forms is the caller's own forms, Health &amp;
/// Safety is that desk's hazard and accident forms. Every count names what the desk counts
/// ("a complaint still open"), so the card reads the same as the desk it leads to.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>
    /// Health &amp; Safety - the hazard reports people file that are still open, oldest first,
    /// with how many of them are overdue.
    /// </summary>
    private async Task<AreaFigure> FormsHazardsAsync(IRaldalioApiClient api)
    {
        // Sorted by submission time, or by last change when the form was never submitted, so the
        // oldest waiting report comes first.
        var open = (await CommsTeamFormsAsync(api))
            .Where(f => f.TypeKey == "hazard-report" && CommsFormOpen(f))
            .OrderBy(f => f.SubmittedAt ?? f.ModifiedAt)
            .ToList();
        var overdue = open.Count(f => f.Overdue);

        return new AreaFigure(
            Number: N(open.Count),
            Line: open.Count == 0
                ? "No hazard report is open."
                : Plural(open.Count, "hazard report", "hazard reports") + " still open.",
            Warn: overdue > 0)
        {
            Counts =
            [
                new AreaCount("open", N(open.Count), false),
                new AreaCount("overdue", N(overdue), overdue > 0),
            ],
            Rows = open.Select(f => new AreaRow(
                Title: string.IsNullOrWhiteSpace(f.Detail) ? CommsFormName(f) : f.Detail,
                Note: $"Reported by {f.AuthorName} {CommsDaysAgo(f.SubmittedAt ?? f.ModifiedAt)}"
                       + (f.WaitingOn is { } at ? $" · with {at}" : ""),
                Warn: f.Overdue)).ToList(),
            Empty = "No hazard report is open.",
        };
    }

    /// <summary>
    /// Staff injuries - three figures: the open accident forms, the forms submitted this
    /// calendar year, and those among the open that are overdue.
    /// </summary>
    /// <remarks>
    /// All three cuts are the same rows read out differently - one read, no second cut of it.
    /// </remarks>
    private async Task<AreaFigure> FormsStaffInjuriesAsync(IRaldalioApiClient api)
    {
        // Filtered once by type; the this-year, open and overdue cuts below are all taken from
        // this same list.
        var rows = (await CommsTeamFormsAsync(api)).Where(f => f.TypeKey == "accident").ToList();
        // A form with no SubmittedAt never counts toward this year, even when it was modified this
        // year.
        var thisYear = rows.Where(f => f.SubmittedAt?.Year == Today.Year).ToList();
        var open = rows.Where(CommsFormOpen).ToList();
        // Overdue is only counted among open forms, so a closed overdue form never raises the
        // card.
        var overdue = open.Count(f => f.Overdue);
        return new AreaFigure(
            Number: N(open.Count),
            Line: open.Count == 0
                ? "No staff injury is open."
                : Plural(open.Count, "accident form", "accident forms") + " open.",
            Warn: overdue > 0)
        {
            Counts =
            [
                new AreaCount("open", N(open.Count), false),
                new AreaCount("this year", N(thisYear.Count), false),
                new AreaCount("overdue", N(overdue), overdue > 0),
            ],

            // Open first, then the year's closed ones, newest first.
            Rows = open.Concat(thisYear.Where(f => !CommsFormOpen(f)))
                .OrderByDescending(CommsFormOpen)
                .ThenByDescending(f => f.SubmittedAt ?? f.ModifiedAt)
                .Select(f => new AreaRow(
                    Title: $"{(string.IsNullOrWhiteSpace(f.Detail) ? f.TypeName : f.Detail)} · {f.AuthorName}",
                    Note: (f.SubmittedAt is { } day ? $"{Day(day)} · " : "") + (f.WaitingOn ?? f.Status),
                    Warn: f.Overdue))
                .ToList(),

            Empty = "No staff injury is open.",
        };
    }

    /// <summary>
    /// Complaints - the team desk's complaint filter, shown whole: every open complaint,
    /// oldest first, each named for who it is about - a form's name alone is just its type,
    /// so the text carries the part that identifies.
    /// </summary>
    private async Task<AreaFigure> FormsComplaintsAsync(IRaldalioApiClient api)
    {
        // Same order as the hazard card: submission time, falling back to last change.
        var open = (await CommsTeamFormsAsync(api))
            .Where(f => f.TypeKey == "complaint" && CommsFormOpen(f))
            .OrderBy(f => f.SubmittedAt ?? f.ModifiedAt)
            .ToList();
        var overdue = open.Count(f => f.Overdue);

        return new AreaFigure(
            Number: N(open.Count),
            Line: open.Count == 0
                ? "No complaint is open."
                : Plural(open.Count, "complaint", "complaints") + " still open.",
            Warn: overdue > 0)
        {
            Counts =
            [
                new AreaCount("open", N(open.Count), false),
                new AreaCount("overdue", N(overdue), overdue > 0),
            ],
            Rows = open.Select(f => new AreaRow(
                Title: f.ClientName is { Length: > 0 } at ? $"About {at}" : CommsFormName(f),
                Note: (f.SubmittedAt is { } sent ? $"Received {Day(sent)}" : "Not yet sent")
                       + (f.WaitingOn is { } on ? $" · with {on}" : ""),
                Warn: f.Overdue)).ToList(),
            Empty = "No complaint is open.",
        };
    }

    /// <summary>
    /// Forms - the caller's own forms: every one that is a draft or still open, followed by
    /// the ones closed within a fortnight, so the newest thing a manager did is a link to
    /// where it ended up, not an empty list.
    /// </summary>
    private async Task<AreaFigure> FormsMineAsync(IRaldalioApiClient api)
    {
        // IsMine narrows the shared forms list to the caller's own; the counts and the Empty text
        // below both work from this subset.
        var mine = (await CommsFormsAsync(api)).Where(f => f.IsMine).ToList();
        var open = mine
            .Where(f => f.State == Raldalio.Core.Forms.FormRecordState.Draft || CommsFormOpen(f))
            .OrderByDescending(f => f.ModifiedAt)
            .ToList();
        // Only approved or rejected forms count as recently closed. A form with no ClosedAt falls
        // back to ModifiedAt for both the 14-day test and the order. Example: a form closed 10
        // days ago is kept, one closed 20 days ago is not.
        var recent = mine
            .Where(f => f.State is Raldalio.Core.Forms.FormRecordState.Approved or Raldalio.Core.Forms.FormRecordState.Rejected
                        && (f.ClosedAt ?? f.ModifiedAt) >= Today.AddDays(-14))
            .OrderByDescending(f => f.ClosedAt ?? f.ModifiedAt)
            .ToList();
        // Drafts are counted inside open, so the "open" sub-count subtracts them. With 5 not
        // closed of which 2 are drafts, the headline is 5, "open" is 3 and "drafts" is 2.
        var drafts = open.Count(f => f.State == Raldalio.Core.Forms.FormRecordState.Draft);
        // Only forms that are open and OnYou raise attention; a draft is never counted here.
        var awaiting = open.Count(f => CommsFormOpen(f) && f.OnYou);

        return new AreaFigure(
            Number: N(open.Count),
            Line: open.Count == 0
                ? "None of your forms is still open."
                : Plural(open.Count, "form", "forms") + " of yours not yet closed.",
            Warn: awaiting > 0)
        {
            Counts =
            [
                new AreaCount("open", N(open.Count - drafts), false),
                new AreaCount("drafts", N(drafts), false),
                new AreaCount("sent back to you", N(awaiting), awaiting > 0),
            ],
            Rows = open.Concat(recent)
                .Select(f => new AreaRow(
                    Title: CommsFormName(f),
                    Note: f.State == Raldalio.Core.Forms.FormRecordState.Draft
                        ? "Not sent yet"
                        : $"{f.Status}{(f.WaitingOn is { } on ? $" · with {on}" : "")}",
                    Warn: CommsFormOpen(f) && f.OnYou))
                .ToList(),
            Empty = mine.Count == 0
                ? "You have not filed a form."
                : "None of your forms is still open.",
        };
    }

    /// <summary>The desk's list of sends, read once and shared between the cards.</summary>
    private Task<List<CommsSendRowDto>> CommsSendListAsync(IRaldalioApiClient api) =>
        Shared<List<CommsSendRowDto>>("comms-sends", api.ListCommsSendsAsync);

    /// <summary>
    /// The emails and texts sent in the last 30 days, and how many of their messages failed.
    /// </summary>
    /// <remarks>
    /// The desk already holds this, so no second read - the page's one request for the
    /// desk's sends serves what it needs.
    /// </remarks>
    private async Task<AreaFigure> CommsSendsAsync(IRaldalioApiClient api)
    {
        // Read once and reused below, so the booked-in-future test and each row's wording compare
        // against the same instant; the rows' wording reads the clock again on its own.
        var now = Raldalio.Core.Time.NzClock.Now;
        var from = Today.AddDays(-30);
        // A send counts if it started, or was booked, within the last 30 days, or if it is still
        // booked ahead and not stopped. A booked send with no start time therefore shows here as
        // well as on the scheduled card. A send with neither a start nor a booked time is dropped,
        // which is what makes the later ScheduledFor!.Value safe: any row without StartedAt kept
        // here has ScheduledFor.
        var recent = (await CommsSendListAsync(api))
            .Where(s => (s.StartedAt ?? s.ScheduledFor) is { } at
                        && (at >= from || (s.ScheduledFor is { } booked && booked > now && s.StoppedAt is null)))
            .OrderByDescending(s => s.StartedAt ?? s.ScheduledFor!.Value)
            .ToList();
        // Failed is summed per message, not per send, so one send with 12 failures and one with 3
        // gives 15 while the headline counts 2 sends.
        var failed = recent.Sum(s => s.Failed);

        return new AreaFigure(
            Number: N(recent.Count),
            Line: recent.Count == 0
                ? "Nothing sent in the last 30 days."
                : Plural(recent.Count, "mail merge", "mail merges") + " sent in the last 30 days.",
            Warn: failed > 0)
        {
            Counts = new AreaCount[]
            {
                new("sent in 30 days", N(recent.Count), false),
                new("failed", N(failed), failed > 0),
            },
            Rows = recent.Select(s => new AreaRow(
                Title: s.LetterName,
                Note: $"{CommsCentreRules.ChannelWord(s.Channel)}"
                       + $" · {Plural(s.People, "person", "people")}"
                       + $" · {AreaRules.SendSavedWelcome(s.StartedAt ?? s.ScheduledFor!.Value, s.StartedAt, s.Finished, Raldalio.Core.Time.NzClock.Now)}"
                       + (s.Failed > 0 ? $" · {s.Failed} not delivered" : ""),
                Warn: s.Failed > 0)).ToList(),
            Empty = "Nothing sent in the last 30 days.",
        };
    }

    /// <summary>
    /// Messages that did not arrive - <b>across every person</b>, the same rows the desk's
    /// failed-delivery list holds. Headline by date (the last 30 days); then the people
    /// concerned; then everything still to fix.
    /// </summary>
    private async Task<AreaFigure> CommsUndeliverableAsync(IRaldalioApiClient api)
    {
        // The 30-day window only cuts the headline and the rows. The "to fix" count below is taken
        // over every undelivered row returned, however old, so it can exceed the headline.
        var from = Today.AddDays(-30);

        // One call - the desk's: the same rows the headline is counted over are the rows
        // each person's line is built from.
        var missed = await Shared("comms-undeliverable",
            () => api.ListCommsUndeliverableAsync(false));

        // At is converted from UTC to NZ time before it is compared with Today, which is the NZ
        // date. Comparing the raw UTC value would shift the 30-day edge by the zone offset.
        var recent = missed.Where(u =>
                Raldalio.Core.Time.NzClock.FromUtc(u.At) >= from)
            .OrderByDescending(u => u.At)
            .ToList();
        // Counts distinct profiles, so three failed messages to one person give "people 1".
        var people = recent.Select(u => u.ProfileUserId).Distinct().Count();

        return new AreaFigure(
            Number: N(recent.Count),
            Line: recent.Count == 0
                ? "Everything sent in the last 30 days has arrived."
                : Plural(recent.Count, "message", "messages") + " did not arrive in the last 30 days.",
            Warn: recent.Count > 0)
        {
            Counts =
            [
                new AreaCount("in 30 days", N(recent.Count), recent.Count > 0),
                new AreaCount("people", N(people), false),
                new AreaCount("to fix", N(missed.Count), false),
            ],
            Rows = recent.Select(u =>
                new AreaRow(
                    Title: u.Relationship is { Length: > 0 } hat ? $"{u.Name} · {hat}" : u.Name,
                    Note: string.Join(" · ", new[] { u.Problem, u.ToAddress, u.Reference }
                        .Where(p => !string.IsNullOrWhiteSpace(p))),
                    Warn: true)).ToList(),
            Empty = "Everything sent in the last 30 days has arrived.",
        };
    }

    /// <summary>
    /// Scheduled comms - how many sends are booked, and each one: who, what, when.
    /// </summary>
    private async Task<AreaFigure> CommsBookedAsync(IRaldalioApiClient api)
    {
        var now = Raldalio.Core.Time.NzClock.Now;
        // A send is booked only if it is still in the future, has messages queued to go, and has
        // not been stopped. A future send whose queue is empty is left out, so this can be smaller
        // than the future rows on the sends card.
        var booked = (await CommsSendListAsync(api))
            .Where(s => s.ScheduledFor is { } at && at > now && s.Sending > 0 && s.StoppedAt is null)
            .OrderBy(s => s.ScheduledFor)
            .ToList();

        // booked is sorted by ScheduledFor ascending, so booked[0] is the next to go; it is only
        // read when the list is non-empty.
        return new AreaFigure(
            Number: N(booked.Count),
            Line: booked.Count == 0
                ? "No send is booked."
                : "The next goes " + Raldalio.Core.Time.NzStamp.ToStamp(booked[0].ScheduledFor!.Value, "ddd d MMM") + ".",
            Warn: false)
        {
            Counts = new AreaCount[]
            {
                new("booked", N(booked.Count), false),
            },
            Rows = booked.Select(s => new AreaRow(
                Title: s.LetterName,
                Note: $"{CommsCentreRules.ChannelWord(s.Channel)}"
                       + $" · {Plural(s.People, "person", "people")}"
                       + $" · goes {Raldalio.Core.Time.NzStamp.ToStamp(s.ScheduledFor!.Value, "ddd d MMM")}",
                Warn: false)).ToList(),
            Empty = "No send is booked.",
        };
    }

    /// <summary>
    /// Every conversation there is - what is new in them, what is waiting on the caller,
    /// and the five newest threads.
    /// </summary>
    /// <remarks>One shared read of the whole inbox, with sends gathered in.</remarks>
    private async Task<AreaFigure> ThreadsAsync(IRaldalioApiClient api) =>
        ThreadsFigure(await Shared("mail-list",
            () => api.GetMailListAsync(new MailListRequest { View = "all", Take = ThreadsListed, GathersSends = true })),
            Raldalio.Core.Time.NzClock.Now);

    /// <summary>
    /// The headline and sub-counts come from the server's counts over the whole inbox, while the
    /// rows are at most five. A headline of 12 can therefore sit over 5 rows.
    /// </summary>
    private static AreaFigure ThreadsFigure(MailListDto list, DateTime nowNz)
    {
        var all = list.Counts;
        var newest = all.Unread;
        var waiting = all.Waiting;

        // The Proof picks one of four sentences depending on which of new and waiting is zero.
        // When both are zero, all.All tells "no threads at all" apart from "nothing to do".
        return new AreaFigure(
            Number: N(newest),
            Line: newest == 0 && waiting == 0
                ? (all.All == 0 ? "You have no threads yet." : "Nothing new, and nothing waiting on you.")
                : newest > 0 && waiting == 0
                    ? Plural(newest, "thread has", "threads have") + " something new."
                    : waiting > 0 && newest == 0
                        ? Plural(waiting, "thread is", "threads are") + " waiting on you."
                        : Plural(newest, "thread has", "threads have") + " something new. " +
                        Plural(waiting, "is", "are") + " waiting on you.",
            Warn: newest > 0)
        {
            Counts =
            [
                new AreaCount("with something new", N(newest), newest > 0),
                new AreaCount("waiting on you", N(waiting), waiting > 0),
            ],
            Rows = list.Rows.Take(ThreadsListed).Select(r => ThreadRow(r, nowNz)).ToList(),
            Empty = "You have no threads yet.",
        };
    }
}
