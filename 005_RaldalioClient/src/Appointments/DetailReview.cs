using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// How a shift's detail page edits the one verdict the review takes for it, and reads
/// back what the detail holds.
/// </summary>
public static class DetailReview
{
    /// <summary>The Told control's caption on a cancelled shift.</summary>
    public const string ToldLabel = "When were you told?";

    /// <summary>Becomes its reason on Approve while it stays unset.</summary>
    public const string ToldMissing = "Set when you were told";

    /// <summary>Becomes its reason when the time falls in the future.</summary>
    public const string ToldLater = "Set when you were told: now or earlier";

    /// <summary>The reason's caption and its inline hint.</summary>
    public const string CancelReasonLabel = "Reason";
    public const string CancelReasonHint = "Why the client cancelled";

    /// <summary>Becomes its reason on Approve while it stays blank.</summary>
    public const string CancelReasonMissing = "Say why the client cancelled";

    /// <summary>The did-not-attend tick's label, there wherever it shows.</summary>
    public const string DidNotAttendTick = "I have checked: they did not attend";

    /// <summary>What Approve says when the tick is not marked.</summary>
    public const string DidNotAttendTickLine = "Tick that you have checked they did not attend";

    /// <summary>The verdict a choice means: <see langword="null"/> where it is what happened.</summary>
    public static VisitOutcome? Outcome(DetailChoice choice) => choice switch
    {
        DetailChoice.EndedEarly => VisitOutcome.EndedEarly,
        DetailChoice.LeftEarly => VisitOutcome.LeftEarly,
        DetailChoice.NotHome => VisitOutcome.NotHome,
        DetailChoice.Refused => VisitOutcome.Refused,
        DetailChoice.DidNotAttend => VisitOutcome.DidNotAttend,
        _ => null,
    };

    /// <summary>Re-reading what the record already reads.</summary>
    public static DetailChoice Of(VisitOutcome? outcome) => outcome switch
    {
        VisitOutcome.EndedEarly => DetailChoice.EndedEarly,
        VisitOutcome.LeftEarly => DetailChoice.LeftEarly,
        VisitOutcome.NotHome => DetailChoice.NotHome,
        VisitOutcome.Refused => DetailChoice.Refused,
        VisitOutcome.DidNotAttend => DetailChoice.DidNotAttend,
        _ => DetailChoice.Completed,
    };

    /// <summary>
    /// What opens already chosen: nothing while nothing is recorded against the shift,
    /// otherwise what the service proposed. <paramref name="sick"/> lets the proposal be
    /// sick leave where the shift allows it.
    /// </summary>
    public static DetailChoice? Prefill(ApptShiftDetailDto d, bool sick = false) =>
        NothingRecorded(d) ? null : ProposedChoice(d, sick);

    /// <summary>
    /// Sick is proposed only when the caller opts in and the shift both proposes and allows sick
    /// leave. Otherwise the service's proposal maps through Of, so a null proposal opens as
    /// Completed.
    /// </summary>
    private static DetailChoice ProposedChoice(ApptShiftDetailDto d, bool sick) =>
        sick && d.ProposedSick && d.CanSick ? DetailChoice.Sick : Of(d.Proposed);

    /// <summary>
    /// Whether the fresh read should move the co-ordinator off the verdict they are making:
    /// the fresh read can no longer be decided while the earlier one could, or there was none.
    /// </summary>
    public static bool MovesOn(ApptShiftDetailDto before, ApptShiftDetailDto fresh) =>
        !fresh.CanDecide && (before?.CanDecide ?? true);

    /// <summary>Whether the shift still awaits a check-in with no attendance recorded.</summary>
    public static bool NothingRecorded(ApptShiftDetailDto d) =>
        d.NeedsCheckIn && d.Attendance is null;

    /// <summary>What a choice reads as across the app.</summary>
    public static string Label(DetailChoice choice) => choice switch
    {
        DetailChoice.EndedEarly => "Client ended early",
        DetailChoice.LeftEarly => "Staff left early",
        DetailChoice.NotHome => "Client not home",
        DetailChoice.Refused => "Client refused",
        DetailChoice.DidNotAttend => "Did not attend",
        DetailChoice.Sick => "Sick",
        DetailChoice.Cancelled => "Client cancelled",
        _ => "Completed",
    };

    /// <summary>
    /// The reviews that exist for <paramref name="d"/>, with the proposed one marked.
    /// </summary>
    public static IReadOnlyList<DetailChoiceWords> Choices(ApptShiftDetailDto d, bool sick = false)
    {
        var dur = DetailWords.Dur(d.Card.Start, d.Card.End);
        // The leading space lets this sit straight after the sentence's closing full stop. It
        // stays empty when the shift is not a stop.
        var km = d.IsStop ? " Km paid." : "";
        // Matches Prefill, so the row marked as proposed is the same choice the page opens with.
        // When nothing is recorded, no row is marked.
        DetailChoice? proposed = NothingRecorded(d) ? null : ProposedChoice(d, sick);

        // Rows appear in this order on the page. Sick stays only when the caller opts in and
        // CanSick holds. Cancelled stays only when CanCancelled holds.
        return new (DetailChoice Key, string Value)[]
        {
            (DetailChoice.Completed, "Paid and claimed: " + dur + "." + km),
            (DetailChoice.EndedEarly, "Cut at the check-out. Paid and claimed: the full " + dur + "."),
            (DetailChoice.LeftEarly, "Cut at the check-out. Paid and claimed to the cut."),
            (DetailChoice.NotHome, "Paid and claimed: " + dur + "." + km),
            (DetailChoice.Refused, "Paid and claimed: " + dur + "." + km),
            (DetailChoice.Cancelled, CancelledDesc(d.CancelNoticeHours, d.CancelNoticeBy)),
            (DetailChoice.DidNotAttend, "Not paid, not claimed, no km."),
            (DetailChoice.Sick, d.SickCuts
                ? "Paid to the cut, then sick leave to the end."
                : "Sick leave for all " + dur + ". Not paid as worked."),
        }
            .Where(x => x.Key != DetailChoice.Sick || (sick && d.CanSick))
            .Where(x => x.Key != DetailChoice.Cancelled || d.CanCancelled)
            .Select(x => new DetailChoiceWords(x.Key, Label(x.Key), x.Value, x.Key == proposed))
            .ToList();
    }

    /// <summary>Whether this review needs how the worker is known to have been there.</summary>
    public static bool NeedsBasis(ApptShiftDetailDto d, DetailChoice? choice) =>
        NothingRecorded(d) && choice is not (null or DetailChoice.DidNotAttend or DetailChoice.Sick or DetailChoice.Cancelled);

    /// <summary>Whether Approve has everything it must say.</summary>
    public static bool CanApprove(
        ApptShiftDetailDto d, DetailChoice? choice, AttendanceBasis? basis, DateTime? cut,
        DateTime? told = null, string? reason = null) =>
        choice is { } c
        && (!NeedsBasis(d, choice) || basis is not null)
        && (!TakesCut(d, choice) || cut is not null)
        && (c != DetailChoice.Cancelled || CancelledProblem(d, told, reason) is null);

    /// <summary>
    /// What the page says a client cancellation pays on, naming the notice deadline when
    /// the shift carries one, otherwise the notice span in hours.
    /// </summary>
    public static string CancelledDesc(int noticeHours, DateTime? by = null) => by is { } deadline
        ? "Cancelled before it began, and nobody went. Told by " + NoticeRules.ByWords(deadline)
          + ": not paid, not claimed. Told later: paid and claimed. No km."
        : "Cancelled before it began, and nobody went. Told "
          + NoticeRules.Span(noticeHours) + " or more before the start: not paid, not claimed. "
          + "Told later: paid and claimed. No km.";

    /// <summary>
    /// What the Told control says once it names a time at which the visit was already
    /// under way. <paramref name="before"/> is when the visit was under way.
    /// </summary>
    public static string ToldUnderWay(DateTime before) =>
        "Told from " + RosterView.Clock(before) + " it was under way: set an earlier time, or choose Client refused";

    /// <summary>
    /// Whether the time the co-ordinator has named works: it must be set, not in the
    /// future, and not at or after the moment the visit was under way (the shift's start
    /// when the card names no earlier limit).
    /// </summary>
    public static string? ToldProblem(ApptShiftDetailDto d, DateTime? told) =>
        told is not { } t ? ToldMissing
        : t > Raldalio.Core.Time.NzClock.Now.AddMinutes(1) ? ToldLater
        : t < (d.CancelToldBefore ?? d.Card.Start) ? null
        : ToldUnderWay(d.CancelToldBefore ?? d.Card.Start);

    /// <summary>What Approve needs before a cancellation can be approved, or <see langword="null"/>.</summary>
    public static string? CancelledProblem(ApptShiftDetailDto d, DateTime? told, string? reason) =>
        ToldProblem(d, told) is { } problem ? problem
        : string.IsNullOrWhiteSpace(reason) ? CancelReasonMissing
        : null;

    /// <summary>
    /// The verdict a client cancellation settles to, given when the client was told it:
    /// from the notice deadline when the card carries one, otherwise from the notice hours
    /// before the start.
    /// </summary>
    public static VisitOutcome CancelledOutcome(ApptShiftDetailDto d, DateTime told) =>
        d.CancelNoticeBy is { } by
            ? OutcomeRules.SuggestedBy(by, told, d.CancelBookedAt)
            : OutcomeRules.Suggested(d.Card.Start, told, d.CancelNoticeHours, d.CancelBookedAt);

    /// <summary>
    /// The time of day typed into the Told field, on <paramref name="day"/>, or on the
    /// shift start's day when none is given. Null when the field holds no valid time of day.
    /// </summary>
    public static DateTime? ToldOf(DateTime? day, string time, DateTime shiftStart) =>
        TimeSpan.TryParse(time, System.Globalization.CultureInfo.InvariantCulture, out var t)
        && t >= TimeSpan.Zero && t < TimeSpan.FromDays(1)
            ? day.GetValueOrDefault(shiftStart).Date
              + new TimeSpan(t.Hours, t.Minutes, 0)
            : null;

    /// <summary>
    /// What the co-ordinator must re-read before approving Did not attend while a check-in
    /// or check-out stands against the shift. Null otherwise.
    /// </summary>
    public static string? DidNotAttendWarning(ApptShiftDetailDto d, DetailChoice? choice)
    {
        // No warning unless Did not attend is chosen and at least one of check-in or check-out is
        // recorded.
        if (choice != DetailChoice.DidNotAttend
            || d.Attendance is not { } a
            || (a.InAt is null && a.OutAt is null))
        {
            return null;
        }

        // Names whichever of the two times stand, so the co-ordinator sees exactly what
        // contradicts the choice.
        var recorded = a.InAt is { } i
            ? a.OutAt is { } o
                ? "checked in at " + RosterView.Clock(i) + " and out at " + RosterView.Clock(o)
                : "checked in at " + RosterView.Clock(i)
            : a.OutAt is { } oo ? "checked out at " + RosterView.Clock(oo) : "";

        // These consequences repeat the Did not attend row's description in Choices, so both
        // places must change together.
        return "The staff member " + recorded + ". Did not attend means they were not there: "
               + "they are not paid for this shift, the client is not claimed and no km are paid. "
               + "Approve it only if you know they did not go.";
    }

    /// <summary>
    /// Whether the window is cut anywhere but the end. Sick only when the shift cuts at all.
    /// </summary>
    public static bool TakesCut(DetailChoice? choice) =>
        choice is DetailChoice.LeftEarly or DetailChoice.EndedEarly;
    /// <summary>
    /// This overload counts Sick as taking a cut only when the shift cuts. The choice-only overload
    /// never counts Sick.
    /// </summary>
    public static bool TakesCut(ApptShiftDetailDto d, DetailChoice? choice) =>
        TakesCut(choice) || (choice == DetailChoice.Sick && d.SickCuts);

    /// <summary>The caption of the cut time for a choice.</summary>
    public static string CutLabel(DetailChoice? choice) =>
        choice == DetailChoice.Sick ? "Sick from" : "Cut at";

    /// <summary>Approve's caption for a choice.</summary>
    public static string ApproveLabel(DetailChoice? choice) => choice switch
    {
        null => "Pick what happened",
        DetailChoice.Sick => "Record sick leave",
        DetailChoice c => "Approve · " + Label(c),
    };

    /// <summary>
    /// The command for a review. The operator's note travels too, trimmed, or null when blank.
    /// </summary>
    public static ApptApproveRequest Request(
        ApptShiftDetailDto d, DetailChoice choice, AttendanceBasis? basis, DateTime? cut, string? note,
        DateTime? told = null, string? reason = null) => new()
        {
            Key = d.Card.Key,
            Version = d.Card.Version,
            Outcome = Outcome(choice),
            Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
            CutAt = TakesCut(d, choice) ? cut : null,
            Basis = NeedsBasis(d, choice) ? basis : null,
            Sick = choice == DetailChoice.Sick,
            ClientCancelled = choice == DetailChoice.Cancelled,
            ToldAt = choice == DetailChoice.Cancelled ? told : null,
            CancelReason = choice == DetailChoice.Cancelled && !string.IsNullOrWhiteSpace(reason)
                ? reason.Trim() : null,
        };

    /// <summary>
    /// What Approve says the shift will be worth: the pay in hours and, on a stop, the km.
    /// </summary>
    public static string ApproveLine(
        ApptShiftDetailDto d, DetailChoice? choice, AttendanceBasis? basis, DateTime? cut = null,
        DateTime? told = null, string? reason = null)
    {
        // With nothing picked the line stays empty, and ApproveLabel asks the co-ordinator to
        // pick.
        if (choice is null)
        {
            return "";
        }

        // Cancellation is settled before the basis check because NeedsBasis never asks a basis of
        // Cancelled.
        if (choice == DetailChoice.Cancelled)
        {
            // The missing or invalid field is shown in place of the hours until it is fixed.
            if (CancelledProblem(d, told, reason) is { } problem)
            {
                return problem;
            }

            // told is set here, because CancelledProblem returns null only when ToldProblem found
            // a time. Only a late cancellation (CancelledNoShow) pays the full window.
            return CancelledOutcome(d, told!.Value) switch
            {
                VisitOutcome.CancelledNoShow => DetailWords.Dur(d.Card.Start, d.Card.End) + " paid · late cancellation, claimed",
                _ => "0.0 h paid · with notice, not claimed",
            };
        }

        // Only a shift with nothing recorded, and a choice that implies attendance, needs a basis
        // first.
        if (NeedsBasis(d, choice) && basis is null)
        {
            return "Pick how you know it happened";
        }

        if (choice == DetailChoice.Sick)
        {
            // The cut counts only strictly inside the window; anything else starts sick leave at
            // the start. For a 9:00–12:00 shift cut at 10:30, 9:00–10:30 shows as paid and
            // 10:30–12:00 as sick leave.
            var at = d.SickCuts && cut is { } c && c > d.Card.Start && c < d.Card.End ? c : d.Card.Start;
            return (at > d.Card.Start ? DetailWords.Dur(d.Card.Start, at) : "0.0 h")
                   + " paid · " + DetailWords.Dur(at, d.Card.End) + " sick leave";
        }

        // Did not attend keeps the window but shows zero paid hours and zero km.
        var none = choice == DetailChoice.DidNotAttend;
        // Only Left early shortens the paid span, and only with a cut strictly inside the window.
        // Ended early still pays the full window, as its description says.
        var end = choice == DetailChoice.LeftEarly && cut is { } e && e > d.Card.Start && e < d.Card.End
            ? e : d.Card.End;
        var line = (none ? "0.0 h" : DetailWords.Dur(d.Card.Start, end)) + " paid";

        // Km shows only on a stop that carries mileage. Did not attend shows 0 km rather than
        // dropping the figure.
        return d.IsStop && d.Mileage is { } mileage
            ? line + " · " + DetailWords.Km(none ? 0m : mileage.KmPaid)
            : line;
    }
}
