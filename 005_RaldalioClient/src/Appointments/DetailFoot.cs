using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>Which of the panel's acts the current reader may reach.</summary>
public sealed record DetailFootReader(bool CanSlide, bool CanOpenReview, bool CanFindCover, bool CanExtend = false, bool CanPutRight = false);

/// <summary>
/// What the manager can do from a shift's detail panel – and, just as
/// important, the reason this view gives for every act it does not offer.
/// </summary>
public static class DetailFoot
{
    /// <summary>
    /// Carries the list the acts are gathered into; the struct is readonly, but the list it points
    /// to is shared and filled in place, so every copy of this value writes to the same list.
    /// </summary>
    private readonly struct Dec
    {
        public readonly List<DetailFootItem> list;

        public Dec(List<DetailFootItem> l) => list = l;

        /// <summary>Adds an act the service offered, with the service's words – or none at all if it said no.</summary>
        public void add(DetailFootAct act, string label, ApptActDto? dto, bool primary = false)
        {
            // A null action from the service means the act is not offered at all: no item is
            // added, and no reason is shown for it. When the action is present, its Why becomes
            // the reason the act is unavailable.
            if (dto is not null) list.Add(new DetailFootItem(act, label, dto.Why, primary));
        }
    }

    /// <summary>Label of <see cref="DetailFootAct.SendToAnother"/> – shared with the control that opens it.</summary>
    public const string SendToAnotherLabel = "Send to another client…";

    /// <summary>Label of <see cref="DetailFootAct.ReviewStaffSide"/>.</summary>
    public const string ReviewLabel = "Review and approve";

    /// <summary>Label of <see cref="DetailFootAct.ChangePlace"/>.</summary>
    public const string ChangePlaceLabel = "Change the place";

    /// <summary>The acts, the reason each unavailable one is unavailable, and which one the panel emphasises.</summary>
    public static IReadOnlyList<DetailFootItem> Acts(
        ApptShiftDetailDto d, DetailFootReader r, int cutoffMinutes, DateTime now)
    {
        // When the detail says the reader can decide, the foot is left empty and no act is offered
        // here.
        if (d.CanDecide) return [];

        var act = new Dec([]);

        var d2 = d.Card;
        var a = d.Actions;

        // A shift that is nothing is set aside – and is that and nothing else. The foot offers
        // what it can do in that state: having written it up again (a visit's own outcome), the
        // original – not a revision of the history kept – and, while the slot is still this
        // side of now, the thing it stood for.
        if (d2.State == ShiftState.Removed)
        {
            // When the service offers working the shift during leave, that becomes the primary act
            // and Restore steps back. Otherwise Restore is primary, even if the service withheld
            // it, in which case nothing is added.
            if (a?.WorkDuringLeave is { } again)
            {
                act.add(DetailFootAct.Restore, "Restore", a.Restore);
                act.add(DetailFootAct.WorkDuringLeave, "Work this shift", again, primary: true);
            }
            else
            {
                act.add(DetailFootAct.Restore, "Restore", a?.Restore, primary: true);
            }
            return act.list;
        }

        var split = DetailWords.SharedShift(d);

        // An agency fix is handled through this branch only once the slot has ended, is automatic,
        // or is under way. Before that it falls through to the general branches below.
        if (!split && DetailFoot.AgencyFix(d2) && (d2.End <= now || d2.Auto || DetailHold.UnderWay(d, cutoffMinutes, now)))
        {
            if (DetailWords.NotGoing(d2))
            {
                act.add(DetailFootAct.AddNote,    "Add a note", a?.AddNote);
                act.add(DetailFootAct.ClearOutcome, "Restore",  a?.ClearOutcome, primary: true);
            }
            else
            {
                act.add(DetailFootAct.Remove,          "Remove",        a?.Remove);
                act.add(DetailFootAct.CancelVisit,     "Cancel shift",  a?.Cancel);
                if (r.CanSlide)
                {
                    act.add(DetailFootAct.EditAppointment, "Edit", a?.Edit, primary: true);
                }
            }
        }
        else if (DetailFoot.Free(d2) && !DetailWords.NotGoing(d2))
        {
            // Freely changeable.
            act.add(DetailFootAct.Remove, "Remove", a?.Remove);
            if (r.CanSlide) act.add(DetailFootAct.EditAppointment, "Edit", a?.Edit, primary: true);
        }
        else if (DetailWords.NotGoing(d2) && !d2.Cleared)
        {
            // A note belongs to nothing else and costs nothing: writing it is not a decision
            // about the record, and the decision below is available besides, not instead.
            act.add(DetailFootAct.AddNote, "Add a note", a?.AddNote);
            // Changing what happened is a decision about the record – available wherever the act is, not
            // only once the pay run is sealed – and is offered only in the one shape it is allowed:
            // recorded, never on the administrative register.
            if ((d2.State == ShiftState.Worked || d2.Auto) && d.CanChange)
            {
                // Added directly with no reason: the right to change comes from CanChange and not
                // from an action the service returned, so nothing can explain a refusal.
                act.list.Add(new DetailFootItem(DetailFootAct.ChangeDecision, "Change the decision", null, true));
            }
            else if (!Decided(d))
            {
                act.add(DetailFootAct.ClearOutcome, "Restore", a?.ClearOutcome, primary: true);
            }
        }
        else if (d2.WorkerId is null)
        {
            act.add(DetailFootAct.Remove, "Remove", a?.Remove);
            // Cover is offered only for a slot still ahead of now. A shift that has ended or been
            // cleared never shows the act.
            if (r.CanFindCover && !d2.Cleared && d2.End > now)         // a slot that has gone is not covered
                act.list.Add(new DetailFootItem(DetailFootAct.FindCover, "Find cover", null, Primary: true));
        }
        else if (!split && DetailHold.UnderWay(d, cutoffMinutes, now))
        {
            // A client who cancels on the day still has the visit: the one thing the editor
            // would put right (blanking the client) is withheld, and writing about it is not.
            act.add(DetailFootAct.AddNote, "Add a note", a?.AddNote);
            // On a supervised shift the cancel keeps its plain label, but only when the service
            // offered it without a reason. Otherwise, a shift with clients shows it as a client
            // cancellation.
            if (d2.Supervision is not null && a?.Cancel is { Why: null }) act.add(DetailFootAct.CancelVisit, "Cancel shift", a.Cancel);
            else if (d2.Clients.Count > 0) act.add(DetailFootAct.CancelVisit, "Client cancelled", a?.Cancel);
            // The shift stays open while the work is done, so editing it is not "changing
            // what happened": it is how the time, the place or the worker is put right. Allowed every
            // day, and asked for a reason.
            if (r.CanSlide) act.add(DetailFootAct.EditAppointment, "Edit", a?.Edit, primary: true);
        }
        else if (d2.Fenced)
        {
            // The pay period is closed: only a note goes on, and the foot says that corrections go
            // ahead – through the audited route, which names who closed it and came through it.
            act.add(DetailFootAct.AddNote, "Add a note", a?.AddNote);
            // Only the note and the audited edit are offered here. Remove, cancel and plain edit
            // never appear for a closed pay period.
            act.add(DetailFootAct.EditBehindFence, "Edit in a closed pay period", a?.EditBehindFence);
        }
        else if (d2.State == ShiftState.Worked || d2.Auto)
        {
            act.add(DetailFootAct.AddNote, "Add a note", a?.AddNote);
            if (d2.Contractor) act.add(DetailFootAct.Remove, "Remove", a?.Remove);    // funded by a client allocation, not a pay week
            // Without CanChange and without CanSlide, a worked shift offers only the note, plus
            // Remove for a contractor.
            if (d.CanChange)
            {
                // Changing the thing that stood is offered last, and named as what it
                // is: a decision about the record, not an edit. It sits behind the register, so one
                // who may not decide at all never meets it.
                if (r.CanSlide) act.add(DetailFootAct.EditAppointment, "Edit shift", a?.Edit);
                act.list.Add(new DetailFootItem(DetailFootAct.ChangeDecision, "Change the decision", null, true));
            }
            else if (r.CanSlide)
            {
                // Editing an approved shift without the right to decide means it
                // has to be approved again.
                act.add(DetailFootAct.EditApproveAgain, "Edit and approve again", a?.Edit);
            }
        }
        else if (d2.AwaitsReview)
        {
            // The shift waits on its worker's sign-off: the one thing that must not be put right ahead
            // of that is his own account of his hour – but a note is not his record.
            act.add(DetailFootAct.AddNote, "Add a note", a?.AddNote);
        }
        else if (!split)
        {
            act.add(DetailFootAct.Remove,         "Remove",       a?.Remove);
            act.add(DetailFootAct.CancelVisit,    "Cancel shift", a?.Cancel);
            if (r.CanSlide) act.add(DetailFootAct.EditAppointment, "Edit", a?.Edit, primary: true);
        }

        // Remove is pushed to the front when the service allows it but attached warnings, so long
        // as no branch above already added it. The warnings are not shown here; the act is simply
        // made reachable.
        if (!split && a?.Remove is { Why: null } remove && remove.Warnings is { Count: > 0 } && act.list.All(x => x.Act != DetailFootAct.Remove))
            act.list.Insert(0, new DetailFootItem(DetailFootAct.Remove, "Remove", null));

        // For a shared shift the branches above add almost nothing, so opening the shift is the
        // way in to its details.
        if (split && !d2.AwaitsReview && r.CanSlide)
            act.list.Insert(0, new DetailFootItem(DetailFootAct.OpenShift, "Open the shift", null));

        // The home makes the review its whole subject: the act of going to review it is the
        // most likely – so it is the button the panel asked for first.
        if (d.ReviewOnStaffSide && d2.AwaitsReview && r.CanSlide)
        {
            // Only one item may be primary. Earlier primaries are cleared so that the review
            // button added at the end is the only emphasised act.
            for (var i = 0; i < act.list.Count; i++)
                if (act.list[i].Primary) act.list[i] = act.list[i] with { Primary = false };
            act.list.Add(new DetailFootItem(DetailFootAct.ReviewStaffSide, DetailFoot.ReviewLabel, null, Primary: true));
        }

        // Each act added from here on is inserted at index 0. The last one inserted therefore
        // comes first: Delete, then Send now, then Work this shift, and so on, ahead of the acts
        // chosen by state.
        if (!split)
        {
            var moving = a?.ChangePlace;
            if (moving is not null)
                act.list.Insert(0, new DetailFootItem(DetailFootAct.ChangePlace, DetailFoot.ChangePlaceLabel, moving.Why));
        }

        if (r.CanSlide)
        {
            var send = a?.SendToAnother;
            // Sending needs both ends and a worker. If any of them is missing the act is hidden
            // instead of offered with a reason.
            if (send is not null && a?.SendFrom is not null && a.SendTo is not null && a.SendWorkerId is not null)
                act.list.Insert(0, new DetailFootItem(DetailFootAct.SendToAnother, DetailFoot.SendToAnotherLabel, send.Why));
        }

        if (r.CanExtend)
        {
            var extend = a?.Extend;
            if (extend is not null) act.list.Insert(0, new DetailFootItem(DetailFootAct.Extend, "Extend…", extend.Why));
        }

        // The act is offered to overseers only – a labelled control
        // rather than an ambiguous star, so it earns its place beside the others.
        if (!split && r.CanPutRight)
        {
            var times = a?.CorrectTimes;
            if (times is not null)
                act.list.Insert(0, new DetailFootItem(DetailFootAct.CorrectTimes, "Correct the times…", times.Why));
            var notGoneAhead = a?.NotGoneAhead;
            if (notGoneAhead is not null)
                act.list.Insert(0, new DetailFootItem(DetailFootAct.NotGoneAhead, "Did not go ahead…", notGoneAhead.Why));
            var wentAhead = a?.WentAhead;
            if (wentAhead is not null)
                act.list.Insert(0, new DetailFootItem(DetailFootAct.WentAhead, "It went ahead after all", wentAhead.Why));
        }

        // For a removed shift the early return has already happened, so this act never appears
        // twice.
        var workAgain = a?.WorkDuringLeave;
        if (workAgain is not null)
            act.list.Insert(0, new DetailFootItem(DetailFootAct.WorkDuringLeave, "Work this shift", workAgain.Why));

        var send2 = a?.SendNow;
        if (send2 is not null)
            act.list.Insert(0, new DetailFootItem(DetailFootAct.SendNow, "Send now", send2.Why));

        var delete = a?.Delete;
        if (delete is not null)
            act.list.Insert(0, new DetailFootItem(DetailFootAct.DeletePending, "Delete", delete.Why));

        return act.list;
    }

    /// <summary>Note, remove or cancel – to hand a support's hours to, or to take back.</summary>
    public static bool AgencyFix(ApptShiftCardDto c) => c is { Contractor: true, WorkerId: not null, State: ShiftState.Planned };

    /// <summary>Still free of the service's sign-off rules.</summary>
    public static bool Free(ApptShiftCardDto c) => c.ChangedFreely && !c.Fenced && c.State != ShiftState.Removed;

    /// <summary>
    /// What may come off the roster without a reason – a shift still freely changeable, and one
    /// that has not happened, which anyone may cancel as far as a corrective reason goes.
    /// </summary>
    public static bool RemovesWithoutReason(ApptShiftCardDto c, DateTime today) =>
        Free(c) || c is { OnTheDayCorrections: true, State: not ShiftState.Removed } && c.Start.Date > today;

    /// <summary>The client's decision was taken at review – even if today they say it did not happen.</summary>
    private static bool Decided(ApptShiftDetailDto d) => d.Card.State == ShiftState.Worked || DetailHold.DecidedAtReview(d);

    /// <summary>One line per distinct act reason – a filed note that several controls reference shows once.</summary>
    public static IReadOnlyList<string> Reasons(IEnumerable<DetailFootItem> acts) =>
        acts.Where(x => x.Why is not null)
            .GroupBy(x => x.Why!)
            .Select(g => string.Join(", ", g.Select(x => x.Label)) + ": " + g.Key)
            .ToList();
}
