using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

// What the shift panel holds at the top, and why.

/// The top line of the panel as one pair of words - the title, then the line under
/// it - with the single act the hold offers, where it offers one.
public sealed record DetailHoldWords(
    string Title,
    string Line,
    // A hold that wants attention gets the warn pill.
    bool Warn,
    // The single act the hold lets the reader take, and what it speaks with, where it
    // lets one.
    DetailHoldAct Act = DetailHoldAct.None,
    string? ActLabel = null,
    // The person the action is for - the worker whose day it opens.
    int? ActWorkerId = null);

/// What the viewer is to the shift, and so how its lines are worded: whether it is their
/// own visit, and whether they review.
public sealed record DetailHoldReader(bool OwnVisit, bool Reviews)
{
    /// Read off one panel, where it is built: whose own visit this is, and whether the
    /// viewer reviews.
    public static DetailHoldReader Of(ApptShiftDetailDto d, ApptViewerDto? viewer) =>
        new(viewer is not null && d.Card.WorkerId == viewer.UserId, viewer?.CanReview ?? false);
}

/// The panel's hold, as named in one place.
public static class DetailHold
{
    // The gap before a booked shift, in minutes, when the centre has no setting of its own.
    public const int DefaultCutoffMinutes = 15;

    // What the two cancelled panels say: one cancelled ahead of its end, and one whose
    // end has passed.
    public const string CancelledAheadWords = "If another support worker takes this shift, it will show here with their name.";
    /// <summary>
    /// Both words are chosen by the card's end against now: a cancelled shift whose end is still
    /// ahead gets the first, one ended at or before now the second.
    /// </summary>
    public const string CancelledPassedWords = "Nobody came to this shift, so it is not counted in the hours.";

    /// <summary>
    /// A negative centre setting is read as zero, so the cut-off never opens a window after the
    /// start; no centre at all falls back to 15 minutes.
    /// </summary>
    public static int Cutoff(ApptCentreDto? centre) =>
        centre is null ? DefaultCutoffMinutes : Math.Max(0, centre.Settings.ChangeCutoffMinutes);

    /// <summary>
    /// The checks run in a fixed order and the first that matches wins, so a cancelled shift never
    /// shows a leave clash and a removed one never shows as open. Returns null where nothing holds
    /// the panel.
    /// </summary>
    public static DetailHoldWords? Of(ApptShiftDetailDto d, int cutoffMinutes, DateTime now, DetailHoldReader reader)
    {
        var c = d.Card;
        // Cancelled is tested first, before the open and removed checks, so a cancelled shift with
        // no worker still reads as cancelled.
        if (c.CancelledWhy is { } why)
            return new(why, c.End > now ? CancelledAheadWords : CancelledPassedWords, false);
        if (c.OpenLapsed)
            return new(c.OpenWhy ?? "Not filled",
                "Nobody was on this shift, so it is not counted in the hours.", false);
        // A removed shift often has no worker too; the state check keeps it out of the open seat
        // so it reaches Removed below.
        if (c.WorkerId is null && c.State != ShiftState.Removed)
            return OpenSeat(c);
        if (c.State == ShiftState.Removed)
            return Removed(d);
        // The period is closed and nobody is deciding this shift: it is not pending, so
        // say the paid period.
        if (c.Fenced && !c.AwaitsReview)
        {
            // A shift with no pay run named still says its period is closed, just without the
            // label.
            var period = d.PayRun is { } run ? "Pay period " + run.Label : "Its pay period";
            return new(period + " is closed",
                d.Actions?.EditBehindFence is { } ? "Changing it needs a reason, and approves it again." : "",
                false);
        }
        // Why the visit is not going ahead is the hold, when there is one.
        if (d.OutcomeWhy is { } j0 && DetailWords.NotGoing(c))
            return NotGoing(c, j0, Charges(d), d.InPlace);
        // A clash with leave is not shown while the shift awaits review, so the review holds
        // further down can take its place.
        if (d.ZoneHit is { } z && !c.AwaitsReview)
            return Zone(c, z, reader, Manages(d));
        // Inside the cut-off before its start (see InsideCutoff), the hold counts down.
        if (InsideCutoff(d, cutoffMinutes, now))
            return CountDown(d, cutoffMinutes, now);
        // Pay holds come after the countdown, so a held card inside its cut-off shows the
        // countdown instead.
        if (ReviewList.PayHold(d) is (var pay, var paid))
            // Not an error, and not yet a decision, but a held pay card still needs its
            // hold. A reviewer sees the hold's own line; anyone else is told how a closed
            // period pays it.
            return new(pay,
                reader.Reviews ? paid : PayLine(d) ?? paid,
                Warn: true);
        // Only a shift that needs a check-in and has no attendance row at all gets this line; one
        // with a partial row falls through.
        if (c.AwaitsReview && d.NeedsCheckIn && d.Attendance is null)
            // A viewer who does not review sees the same words without the line telling
            // them what to do about it.
            return new("The staff member did not check in or out",
                reader.Reviews ? "Pick what happened below. The km are worked out once you have." :
                "The km are worked out once what happened has been picked.",
                Warn: true);
        // A ghost says who took or was given the shift, where one is recorded.
        return d.Ghost is { } g ? Ghost(c, g, reader) : null;
    }

    /// <summary>
    /// Has a booked, upcoming shift reached its final stretch - within
    /// <paramref name="cutoffMinutes"/> of its start, before its end, and with nobody
    /// checked in or out yet? Past its start it stays there only while a needed check-in
    /// is still missing.
    /// </summary>
    public static bool InsideCutoff(ApptShiftDetailDto d, int cutoffMinutes, DateTime now)
    {
        var c = d.Card;
        // Each of these rules the countdown out: not booked, in review, not going ahead, or
        // already ended.
        if (c.State != ShiftState.Upcoming || c.WorkerId is null ||
            c.AwaitsReview || DetailWords.NotGoing(c) || now >= c.End)
            return false;
        // With a cut-off of 15, a start 16 minutes off is outside and 15 minutes off is inside.
        if (c.Start - now > TimeSpan.FromMinutes(cutoffMinutes))
            return false;
        // One already checked in or out is in flight, and flagging it as imminent would be wrong.
        if (d.Attendance is { } att && (att.InAt is not null || att.OutAt is not null))
            return false;
        // Still before its start, and nobody has checked in, so the countdown shows.
        if (c.Start > now)
            return true;
        // Past the start it holds only while a needed check-in is missing; one that needs none
        // drops out at its start.
        return d.NeedsCheckIn && d.Attendance?.InAt is null;
    }

    // Whether the shift shows as done: done or auto-done, not awaiting review, ended, and
    // either going ahead or decided at review.
    public static bool DoneShows(ApptShiftDetailDto d, DateTime now)
    {
        var c = d.Card;
        // Auto counts as done whatever the state; a shift not going ahead shows as done only where
        // it was decided at review.
        return (c.State == ShiftState.Done || c.Auto) && !c.AwaitsReview && c.End <= now
            && (!DetailWords.NotGoing(c) || DecidedAtReview(d));
    }

    /// <summary>
    /// Whether the shift can still be undone, or was corrected at review.
    /// </summary>
    public static bool DecidedAtReview(ApptShiftDetailDto d) =>
        d.CanUndo || d.ApprovalBasis is ApprovalBasis.Corrected;

    /// <summary>
    /// Whether anyone here can change the shift on the panel - any of edit, cancel,
    /// remove or change worker is offered.
    /// </summary>
    static bool Manages(ApptShiftDetailDto d) => d.Actions is { } a && (a.Edit ?? a.Cancel ?? a.Remove ?? a.ChangeWorker) is not null;

    // The visit's charge rows, for naming a note's fee.
    static bool Charges(ApptShiftDetailDto d) => d.PayCharge?.Charge is { Count: > 0 };

    /// <summary>
    /// Whether a booked, upcoming shift that is going ahead has come within the cut-off
    /// of its start and not yet ended.
    /// </summary>
    public static bool UnderWay(ApptShiftDetailDto d, int cutoffMinutes, DateTime now)
    {
        // Unlike InsideCutoff, this ignores attendance and stays true past the start until the
        // end.
        var c = d.Card;
        return c.State == ShiftState.Upcoming && c.WorkerId is not null && !c.AwaitsReview
            && !DetailWords.NotGoing(c) && now < c.End
            && c.Start - now <= TimeSpan.FromMinutes(cutoffMinutes);
    }

    // The count-down to the start, or that it started without a check-in.
    static DetailHoldWords CountDown(ApptShiftDetailDto d, int cutoffMinutes, DateTime now)
    {
        var c = d.Card;
        // Minutes are rounded up and never below one: 90 seconds out shows "Starts in 2 min", 10
        // seconds out "Starts in 1 min".
        var line = c.Start > now ? "Starts in " + Math.Max(1, (int)Math.Ceiling((c.Start - now).TotalMinutes)) + " min"
                                : "Started, no check-in yet";
        return new(line,
            // The same check the Edit action itself gates on.
            Manages(d) ? ShiftStageRules.From(cutoffMinutes) + " it is under way: change its times or staff member in Edit, with a reason." : "",
            Warn: true);
    }

    // What the period's close means for this shift: it is paid late, in the pay run
    // named by PaidLateIn.
    static string? PayLine(ApptShiftDetailDto d)
    {
        // Only a closed pay run gives a line; with none or an open one the caller falls back to
        // the hold's own words.
        if (d.PayRun is not { State: ReviewRules.PayRunState.Closed })
            return null;
        return "Nobody decided it before the pay period closed. " +
               "Once it is decided it is paid late, in the pay run " + (d.PaidLateIn ?? "that closes next") + ".";
    }

    /// <summary>
    /// A seat that is open to be filled: its priority, who had it, since when it is open,
    /// and whether it was cleared as not needed.
    /// </summary>
    static DetailHoldWords OpenSeat(ApptShiftCardDto c)
    {
        var line = new List<string> { "Priority " + DetailWords.Priority(c.CoverPriority) };
        // Whoever was booked in it, with the time they were booked for.
        if (c.VacatedWorkerName is { Length: > 0 } was)
            line.Add("was " + was + "'s" + (DetailRows.BookedFor(c) is { } h ? ", " + h : ""));
        if (c.OpenSince is { } since)
            line.Add("open since " + DetailWords.ShortDay(since));
        if (c.Cleared)
            line.Add("cleared as not needed");
        return new(c.OpenWhy ?? "Open shift", string.Join(" · ", line), Warn: true);
    }

    // A shift removed from the roster: the reason, who removed it and when, from its
    // history.
    static DetailHoldWords Removed(ApptShiftDetailDto d)
    {
        // The first Removed entry in the history is used; blank reason, missing remover or empty
        // day are left out of the joined line.
        var note = d.History.FirstOrDefault(h => h.Action == "Removed") is { } gone
            ? string.Join(" · ", new[] { gone.Reason, gone.By is { } u ? "by " + u : null, DetailWords.ShortDay(gone.At) }
                .Where(s => !string.IsNullOrEmpty(s)))
            : "It is off the roster.";
        return new("Removed from the roster", note, Warn: false);
    }

    // A visit that is not going ahead: why, when the worker was told, the note, what it
    // pays, and where the worker was sent instead.
    static DetailHoldWords NotGoing(ApptShiftCardDto c, ApptOutcomeWhyDto why, bool charges, IReadOnlyList<ApptInPlaceDto> inPlace)
    {
        var whole = DetailWords.WholeOutcome(c);
        // Unpaid supervision overrides the outcome's own pay words.
        var unpaidSupervision = c.Supervision is not null && !c.Paid;
        // With no single outcome for the whole visit there is no money part at all. A worker
        // no-show adds "no km" whatever it pays.
        var money = whole is { } o
            ? (unpaidSupervision
                ? (charges ? "not paid, not claimed" : "not paid")
                : charges ? OutcomeRules.Money(o, WholeCancelledBy(c)) : PayOnly(o))
              + (o == VisitOutcome.WorkerNoShow ? ", no km" : "")
            : null;
        var sent = inPlace.Count == 0 ? null
            : "sent to " + OutcomeRules.List(inPlace.Select(s => s.Title + " " + RosterView.Span(s.Start, s.End)).ToList());
        var parts = new[]
        {
            why.Reason,
            why.ToldAt is { } told ? "told " + DetailWords.ShortDay(told) : null,
            why.Note,
            money,
            sent
        };
        return new(whole is { } w ? RosterView.OutcomeName(c, w) : "Not going ahead",
            string.Join(" · ", parts.Where(s => !string.IsNullOrWhiteSpace(s))),
            false);
    }

    // Who called the visit off: the card's own, or the one all its clients agree on.
    public static ApptCancelledBy? WholeCancelledBy(ApptShiftCardDto c)
    {
        // A card with its own outcome uses its own canceller; otherwise the clients must all
        // agree.
        if (c.Outcome is not null)
            return c.CancelledBy;
        var by = c.Clients.Select(v => v.CancelledBy).Distinct().ToList();
        // No clients, or clients cancelled by different parties, give null.
        return by.Count == 1 ? by[0] : null;
    }

    public static string PayOnly(VisitOutcome o) =>
        o is VisitOutcome.ShortNotice or VisitOutcome.ClientNoShow or VisitOutcome.TurnedAway ? "paid" : "not paid";

    // A shift booked into an absence or availability zone of its worker.
    static DetailHoldWords Zone(ApptShiftCardDto c, ApptZoneHitDto z, DetailHoldReader reader, bool manages)
    {
        var own = reader.OwnVisit;
        var first = DetailWords.First(c.WorkerName);
        var line = z.Zone switch
        {
            AbsenceZone.ApprovedLeave => own ? "Booked into your approved leave."
                : manages ? "Booked into approved leave. Move it, or open it for cover." : "Booked into approved leave.",
            AbsenceZone.PendingLeave => own ? "Not decided yet. If it is approved, you will not do this shift."
                : manages ? "Not decided yet. Approving it would take this shift." : "Not decided yet.",
            AbsenceZone.Reserved => "That time is reserved.",
            AbsenceZone.Leaving => manages ? "Cancel it with notice, or keep it if they will be back." : "",
            AbsenceZone.OfferedCover => own ? "Booked into time you said you could cover."
                : manages ? "Check " + first + " can cover it." : "",
            AbsenceZone.OutsideHours => own ? "Booked outside the times you can work."
                : manages ? "Check it with " + first + ", or move it." : "",
            _ when z.Agreed => string.Join(" · ", new[]
                {
                    "Agreed with " + (own ? "you" : first),
                    z.AgreedBy is { } by ? "recorded by " + by : null,
                    z.AgreedReason is { Length: > 0 } reason ? "“" + reason + "”" : null
                }.Where(s => s is not null)) + ".",
            _ => manages && !own
                ? "Booked over it with no agreement recorded. Check it with " + first + "."
                : "Booked over it with no agreement recorded."
        };
        // An agreed booking over a zone is shown without the warn pill; every other zone warns.
        return new(z.Title, line, !z.Agreed);
    }

    // A shift taken by or reassigned to someone else, with a reviewer's way to that
    // worker's day.
    static DetailHoldWords? Ghost(ApptShiftCardDto c, ApptGhostDto g, DetailHoldReader reader)
    {
        // A name is used only when a worker is booked; a name left on an unbooked card is ignored.
        var name = c.WorkerId is not null && c.WorkerName is { Length: > 0 } n ? n : null;
        var who = reader.OwnVisit && name is not null ? "you" : name;
        // Only a reviewer gets the way to the worker's day, and only when there is a named worker
        // to open.
        var act = name is null || !reader.Reviews ? DetailHoldAct.None : DetailHoldAct.OpenDay;
        var label = act == DetailHoldAct.None ? null : "Open " + DetailWords.First(name) + "'s day";
        var workerId = act != DetailHoldAct.None ? c.WorkerId : null;
        // Taken is checked before reassigned, so a ghost carrying both reads as taken.
        if (g.TakenBy is { Length: > 0 } taken)
            return new("Taken by " + g.WorkerName + "'s " + taken,
                who is null ? "Open for cover" : "Covered by " + who, false, act, label, workerId);
        if (g.ReassignedToName is { Length: > 0 } to)
            return new("Reassigned to " + (reader.OwnVisit ? "you" : to)
                    + (g.ReassignedAt is { } at ? " on " + DetailWords.ShortDay(at) : ""),
                g.Why ?? "", false, act, label, workerId);
        return null;
    }
}
