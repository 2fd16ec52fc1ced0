/*
 * Static rules that turn plain visit facts into pay and invoice states; Charged decides whether a
 * visit bills and feeds InvoiceStateOf, while OutcomeCharges hands off to ShiftRules.
 */
namespace Raldalio.Core.Roster;

public static class TimesheetRules
{
    public sealed record PayFacts(
        ShiftState State, DateTime Start, DateTime End,
        bool Paid, bool Cancelled, bool AwaitsReview,
        bool Auto, bool PayStarted, bool HolidayTaken);

    public static VisitPayState PayStateOf(PayFacts f, DateTime now)
    {
        // The checks run in priority order, so holiday leave wins over cancellation, and
        // cancellation wins over timing; a cancelled visit is paid late only when Paid is set.
        if (f.HolidayTaken) return VisitPayState.Leave;
        if (f.Cancelled) return f.Paid ? VisitPayState.PaidCancelledLate : VisitPayState.NotPaid;

        // A planned shift before Start is Rostered, and between Start and End it is OnNow, ahead
        // of any review or payment checks.
        if (f.State == ShiftState.Planned && now < f.Start) return VisitPayState.Rostered;
        if (f.State == ShiftState.Planned && now < f.End) return VisitPayState.OnNow;

        if (f.AwaitsReview) return VisitPayState.ToCheck;
        if (f.State != ShiftState.Approved && !f.Auto) return VisitPayState.NotPaid;

        return !f.Paid ? VisitPayState.NotPaid
            : f.PayStarted ? VisitPayState.InPayRun
            : VisitPayState.ReadyForPay;
    }

    public static bool OutcomeCharges(VisitOutcome? outcome, ApptCancelledBy? by = null)
        => ShiftRules.OutcomeCharges(outcome, by);

    /// <summary>
    /// Both the shift outcome and the client outcome must charge, and a missing worker, a
    /// not-billed flag or holiday leave blocks the charge.
    /// </summary>
    public static bool Charged(
        bool kindBillable, int? workerId,
        VisitOutcome? shiftOutcome, VisitOutcome? clientOutcome,
        bool notBilled, bool holidayTaken,
        ApptCancelledBy? cancelledBy = null)
        => kindBillable && workerId != null && !notBilled && !holidayTaken
            && OutcomeCharges(shiftOutcome, cancelledBy) && OutcomeCharges(clientOutcome, cancelledBy);

    public static VisitInvoiceState InvoiceStateOf(bool charged, bool decided)
        => !charged ? VisitInvoiceState.NotCharged
            : decided ? VisitInvoiceState.ToInvoice
            : VisitInvoiceState.NotYet;
}
