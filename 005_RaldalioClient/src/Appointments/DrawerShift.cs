namespace Raldalio.Client.Appointments;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

/// <summary>
/// What the detail drawer reads of one shift, as PLAIN TEXT. Pure: every figure and
/// label here is derived from the shift's card and detail, with no totals of its own.
/// </summary>
public static class DrawerShift
{
    /// <summary>
    /// What the decide act is LABELLED, in the drawer and among its arranged bars. ONE
    /// name: the act has one behaviour, however it is reached.
    /// </summary>
    public const string DecideLabel = "Review and approve";
    /// <summary>
    /// Whether an outcome means the visit did not go ahead.
    /// </summary>
    /// <param name="o">What came of the visit; null while it is still open.</param>
    public static bool NotGoing(VisitOutcome? o) =>
        o is VisitOutcome.Cancelled or VisitOutcome.CancelledChargeable or VisitOutcome.NoShow
            or VisitOutcome.Excluded or VisitOutcome.Deferred;
    /// <summary>
    /// Whether the shift as a whole did not go ahead, or every one of its clients did not.
    /// </summary>
    /// <param name="c">The shift's one figure.</param>
    public static bool AllGone(ApptShiftCardDto c) =>
        NotGoing(c.Outcome) || c.Clients.Count > 0 && c.Clients.All(v => NotGoing(v.Outcome));
    /// <summary>
    /// The state label of the shift, with the class its dot takes.
    /// </summary>
    /// <param name="c">The shift's one figure.</param>
    /// <param name="now">The local wall clock, on the client's side.</param>
    public static (string Text, string Class) Tag(ApptShiftCardDto c, DateTime now)
    {
        // Order decides the label: a removed shift outranks every outcome, and a cancelled one
        // outranks review, so a shift that is both cancelled and awaiting review reads
        // "Cancelled".
        if (c.State == ShiftState.Cancelled) { return ("Removed", ""); }
        if (AllGone(c)) { return ("Cancelled", ""); }
        if (c.AwaitsReview) { return ("Awaiting review", "warn"); }
        // On now is tested before the closed pay period and approval, so a running approved shift
        // reads "On now"; the end is exclusive.
        if (c.Start <= now && now < c.End) { return ("On now", ""); }
        if (c.Fenced) { return ("Pay period closed", ""); }
        if (c.State == ShiftState.Approved || c.Auto) { return ("Approved", "ok"); }
        return ("Planned", "");
    }
    /// <summary>
    /// The ONE warning at the foot of the drawer: a shift that did not go ahead, one awaiting
    /// review with its first exception, a scheduled shift about to start or under way, a
    /// shift reassigned from another worker, or one in a closed pay period. Null when none
    /// of these applies.
    /// </summary>
    /// <param name="now">The local wall clock, on the client's side, in the client's zone</param>
    /// <param name="cutoffMinutes">How long before its start a shift counts as under way</param>
    public static Hold? HoldOf(ApptShiftDetailDto d, DateTime now, int cutoffMinutes)
    {
        var c = d.Card;
        if (AllGone(c))
        {
            // The shift's own outcome wins; otherwise the first client with an outcome, which
            // under AllGone exists whenever the shift has clients.
            var why = c.Outcome ?? c.Clients.Select(v => v.Outcome).FirstOrDefault(o => o != null);
            // Reason and note are joined with " · ", blanks dropped; with neither, the line is
            // null rather than empty.
            var said = string.Join(" · ", new[] { d.OutcomeWhy?.Reason, d.OutcomeWhy?.Note }
                .Where(x => !string.IsNullOrWhiteSpace(x)));
            return new Hold($"Whole shift {OutcomeRules.InLine(why)}", said.Length > 0 ? said : null);
        }
        if (c.AwaitsReview)
        {
            return new Hold("Awaiting review", ShiftRoutines.ExceptionTexts(d).FirstOrDefault(),
                Warn: true, ToReview: true);
        }
        // Same window as ActsOf: from cutoff minutes before the start until, but not at, the end;
        // only a scheduled shift qualifies.
        if (c.State == ShiftState.Scheduled && now >= c.Start.AddMinutes(-Math.Max(0, cutoffMinutes))
            && now < c.End)
        {
            return new Hold(now >= c.Start ? "On now" : $"Starts at {SeriesRules.Clock(c.Start)}",
                $"{ShiftStageRules.From(Math.Max(0, cutoffMinutes))} it is under way: change its times or staff member in Edit, with a reason.");
        }
        // A reassignment shows only once a worker is set and the vacated name is non-empty.
        if (c.WorkerId is not null && c.VacatedWorkerName is { Length: > 0 } vacated)
        {
            return new Hold($"Reassigned from {vacated}", c.OpenWhy);
        }
        if (c.Fenced)
        {
            return new Hold($"Pay period {d.PayRun?.Label} is closed", null);
        }
        return null;
    }
    /// <summary>
    /// A client's note line: the outcome's name for a visit that did not go ahead,
    /// "Awaiting review" while the shift awaits a decision, otherwise the service type.
    /// </summary>
    /// <param name="onTheDay">The day is the present one, so a deferred visit reads "Did not go ahead" rather than the outcome's name</param>
    public static string ClientNote(ApptVisitLineDto v, bool awaiting, bool onTheDay = false) =>
        NotGoing(v.Outcome) ? (v.Outcome is VisitOutcome.Deferred && onTheDay ? "Did not go ahead" : OutcomeRules.Name(v.Outcome))
            : awaiting ? "Awaiting review" : v.ServiceType;
    /// <summary>
    /// A client's length and kilometres as ONE line; a dash for a visit that did not go ahead.
    /// </summary>
    public static string ClientFigure(ApptVisitLineDto v) =>
        NotGoing(v.Outcome) ? "–"
            : BookingRules.Length((int)(v.End - v.Start).TotalMinutes)
              + (v.KmShare is { } k ? " · " + k.ToString("0.0", RosterView.En) + " km" : "");
    /// <summary>How many clients the shift keeps, written against how many it booked.</summary>
    /// <param name="c">The shift's one figure.</param>
    public static string Count(ApptShiftCardDto c)
    {
        // Other clients are counted as kept, since no outcome is known for them; with 3 listed, 1
        // cancelled and 2 others this reads "4 of 5 clients".
        var booked = c.Clients.Count + c.OtherClients;
        var kept = c.Clients.Count(v => !NotGoing(v.Outcome)) + c.OtherClients;
        return kept == booked ? $"{booked}" + (booked == 1 ? " client" : " clients")
            : $"{kept} of {booked} clients";
    }
    /// <summary>
    /// The charged hours and how many clients they fall on; where nothing is charged and a
    /// row says it is on the agency's invoice, that is said instead.
    /// </summary>
    public static string Charged(IEnumerable<ApptChargeRowDto> charge)
    {
        var all = charge.ToList();
        var kept = all.Where(x => x.Charged).ToList();
        // The agency wording is used only when no row is charged; a row with null words never
        // matches.
        return kept.Count == 0 && all.Any(x =>
                x.Words?.EndsWith("on the agency's invoice", StringComparison.OrdinalIgnoreCase) == true)
            ? "On the agency's invoice"
            : BookingRules.Figure(kept.Sum(x => x.Hours)) + " h across " + kept.Count
              + (kept.Count == 1 ? " client" : " clients");
    }
    /// <summary>
    /// What the drawer may offer for a shift, which depends on its state:
    /// <para><see cref="Act.CancelOne"/> is offered only where more than one client still goes;</para>
    /// <para><see cref="Act.CancelShift"/> cancels the whole shift.</para>
    /// </summary>
    /// <param name="c">The shift's one figure</param>
    /// <param name="now">The local wall clock, on the client's side, in the client's zone</param>
    /// <param name="cutoffMinutes">How long before its start a shift counts as under way.</param>
    public static IReadOnlyList<Act> ActsOf(ApptShiftCardDto c, DateTime now, int cutoffMinutes)
    {
        var held = DetailFoot.AgencyFix(c);
        if (AllGone(c))
        {
            // A shift that did not go ahead can be restored only before its start, or at any time
            // while it is agency-held; otherwise only a note may be added.
            return c.Start > now || held ? new[] { Act.AddNote, Act.Restore } : new[] { Act.AddNote };
        }
        if (DetailFoot.Free(c))
        {
            return new[] { Act.AddNote, Act.Remove, Act.Edit };
        }
        // Under way counts from the cutoff before the start; a negative cutoff is treated as zero,
        // so with 15 minutes a shift starting at 09:00 runs from 08:45.
        var running = now >= c.Start.AddMinutes(-Math.Max(0, cutoffMinutes));
        // An agency-held shift that is running and not awaiting review skips Add a note and offers
        // only cancelling or Edit; this check comes before the review and scheduled branches so
        // those never see it.
        if (held && running && !c.AwaitsReview)
        {
            // With at most one client still going, Cancel one client is not offered, since it
            // would equal cancelling the shift.
            return c.Clients.Count(v => !NotGoing(v.Outcome)) <= 1
                ? new[] { Act.CancelShift, Act.Edit }
                : new[] { Act.CancelOne, Act.CancelShift, Act.Edit };
        }
        if (c.AwaitsReview)
        {
            return new[] { Act.AddNote, Act.Review };
        }
        if (c.State == ShiftState.Scheduled && running)
        {
            // A closed pay period allows only a note; cancelling needs a supervision and is
            // offered only before the end.
            return c.Fenced ? new[] { Act.AddNote }
                : c.Supervision != null && now < c.End ? new[] { Act.AddNote, Act.CancelShift, Act.Edit }
                : new[] { Act.AddNote, Act.Edit };
        }
        // Any state but scheduled, or a closed pay period, reaching here allows only a note.
        if (c.State != ShiftState.Scheduled || c.Fenced)
        {
            return new[] { Act.AddNote };
        }
        // A plain scheduled shift not yet under way; Remove is offered only here and for a free
        // shift.
        return c.Clients.Count(v => !NotGoing(v.Outcome)) <= 1
            ? new[] { Act.Remove, Act.CancelShift, Act.Edit }
            : new[] { Act.Remove, Act.CancelOne, Act.CancelShift, Act.Edit };
    }
    /// <summary>
    /// The card's acts, plus <see cref="Act.Decide"/> for a shift awaiting review that the
    /// person may decide, or <see cref="Act.Edit"/> for an approved shift outside a closed
    /// pay period that the person may still change.
    /// </summary>
    public static IReadOnlyList<Act> ActsOf(ApptShiftDetailDto d, DateTime now, int cutoffMinutes)
    {
        var c = d.Card;
        var acts = ActsOf(c, now, cutoffMinutes);
        // Decide is appended after the card's acts, so Review stays first among them.
        if (c.AwaitsReview && d.CanDecide)
        {
            return acts.Concat(new[] { Act.Decide }).ToArray();
        }
        // Edit is added only where the card did not already offer it, so it never appears twice.
        return (c.State == ShiftState.Approved || c.Auto) && !c.Fenced && d.CanChange
            && !AllGone(c) && !acts.Contains(Act.Edit) ? acts.Concat(new[] { Act.Edit }).ToArray() : acts;
    }
    /// <summary>
    /// What an act is named, for the cancel modal and for the drawer when there are several to name.
    /// </summary>
    public static string Label(Act act) => act switch
    {
        Act.CancelOne => "Cancel one client", Act.CancelShift => "Cancel the shift",
        Act.Edit => "Edit", Act.Restore => "Restore the shift", Act.Review => "Open in Variance review",
        Act.Decide => DecideLabel,
        Act.Extend => "Extend…", Act.Remove => "Remove the shift", _ => "Add a note",
    };

    /// <summary>
    /// The acts grouped by the reason each takes, with a line naming the acts and the reason.
    /// </summary>
    /// <param name="acts">The foot's acts with the reason each takes, null for no question</param>
    public static IReadOnlyList<(string Reason, string Lead)> Reasons(IEnumerable<(Act, string?)> acts) =>
        acts.Where(a => a.Item2 is not null).GroupBy(a => a.Item2!)
            .Select(g => (g.Key, string.Join(", ", g.Select(a => Label(a.Item1))) + ": " + g.Key)).ToList();
    /// <summary>
    /// The server's endpoint for an act, off the shift's links; null where there are no
    /// links or the act has no endpoint of its own.
    /// </summary>
    /// <param name="acts">The links the server reported for the shift</param>
    /// <param name="act">What the person chose</param>
    public static ApptActDto? ServerAct(ApptActsDto? acts, Act act) => acts is null ? null : act switch
    {
        Act.CancelOne or Act.CancelShift => acts.Cancel, Act.Edit => acts.Edit,
        Act.Restore => acts.ClearOutcome, Act.AddNote => acts.AddNote, Act.Extend => acts.Extend,
        Act.Remove => acts.Remove, _ => null,
    };
    /// <summary>The warning at the foot of the drawer.</summary>
    /// <param name="Title">The warning's heading: plain text</param>
    /// <param name="Line">The reason under it</param>
    /// <param name="Warn">Drawn in the warning colour</param>
    /// <param name="ToReview">The shift awaits review, so the foot's button opens the review.</param>
    public sealed record Hold(string Title, string? Line, bool Warn = false, bool ToReview = false);
    /// <summary>
    /// What the drawer may offer to do with a shift.
    /// </summary>
    public enum Act
    {
        /// <summary>
        /// ServerAct maps Review and Decide to no endpoint, and both cancel acts to the same one.
        /// </summary>
        CancelOne, CancelShift, Edit, Restore, Review, AddNote, Extend, Remove, Decide,
        // The names the shift drawer's switch goes by.
        Assign = CancelOne, Book = Edit, AddClient = AddNote, RecordWork = Decide, RemoveClient = CancelShift
    }
}
