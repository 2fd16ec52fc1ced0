using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

// One row of the timeline list, built on the review list's cells. A client's
// row names the shift after who holds it and leaves out the travel figures.
public static class TimelineList {
    public static ReviewList.Cells CellsOf(
        ApptReviewRowDto r, bool team, bool withWorker, string kindName,
        DateTime now, ApptPayRunDto? run, bool client) {
        // The review cells are built with the last flag true here, whatever client is; the client
        // view is applied at the end instead.
        var c = ReviewList.CellsOf(r, team, withWorker, kindName, now, run, true);
        var card = r.Shift.Card;
        // Clock times replace the GPS cells only when GPS is not shown and the review list
        // produced an Out cell.
        if (r.Shift.Attendance is {GpsShown: false} a && c.Out is not null) {
            var awaitsReview = card.AwaitsReview;
            var verdict = AttendanceVerdicts.Of(a, card.Start, card.End);
            c = c with {
                In = a.InAt is { } i ? "In " + RosterView.Clock(i) : "No check-in",
                Out = a.OutAt is { } o ? "Out " + RosterView.Clock(o)
                    : card.End > now ? "Still there" : "No check-out",
                InWarn = awaitsReview && (a.InAt is null || verdict.InLate),
                OutWarn = awaitsReview && card.End <= now && (a.OutAt is null || verdict.OutEarly)
            };
        }

        if (c.Out is not null) {
            if (card.WorkerId is null) {//An open shift has no GPS pings, so its Out would be a lie
                c = c with { In = "", Out = null, InWarn = false, OutWarn = false };
            } else if (r.Shift.Attendance?.InAt is null && r.Shift.Attendance?.OutAt is null && card.End > now) {
                c = c with { Out = null, OutWarn = false };//in the future: nothing to compare with
            }
        }
        // A client sees who holds the shift and none of the check-in or travel figures.
        return client ? c with { 
            //Instead of the service: the person - "Open shift" while no one holds it
            Title = StaffOf(card), In = "", Out = null, InWarn = false, OutWarn = false, 
            Leg = null, Gap = null, Km = null, KmMuted = false } : c;
    }

    // Who holds it now: the worker, "Staff" when the shift has a worker but
    // the name did not arrive, or "Open shift" while nobody holds it; a
    // lapsed open shift says who left it
    public static string StaffOf(ApptShiftCardDto c) => !c.OpenLapsed
        ? (c.WorkerId is null ? c.WorkerName ?? "Open shift" : c.WorkerName ?? "Staff")
        : OpenShiftCause.Who(c.VacatedWorkerName, c.WorkerName);

    // The row's title: the review list's for staff, who holds the shift for
    // a client
    public static string Title(ApptShiftCardDto c, string kindName, bool client) =>
        client ? StaffOf(c) : ReviewList.Title(c, kindName);

    // The day's figures: the review list's, then km driven and km paid, and
    // when the staff member left home and came back
    public static IReadOnlyList<string> DayFigures(
        IReadOnlyList<ApptReviewRowDto> rows, ApptReviewDayFiguresDto? day, DateTime date) {
        // The review list's own figures are built without day figures; mileage is added here
        // instead.
        var f = ReviewList.DayFigures(rows, null).ToList();
        if (day is null) return f;
        f.Add(day.KmDriven.ToString("0.0", RosterView.En) + " km driven · " +
              day.KmPaid.ToString("0.0", RosterView.En) + " km paid" +
              (day.Estimated ? " · some estimated" : ""));
        // Leaving and return times show only when both are known.
        if (day.LeftHomeAt is { } left && day.BackHomeAt is { } back)
            f.Add($"Leaves {ClockOn(left, date)} · home {ClockOn(back, date)}");
        return f;
    }

    // A clock time, naming its day when it is not the timeline's own
    public static string ClockOn(DateTime t, DateTime day) =>
        (t.Date == day.Date ? "" : t.ToString("ddd", RosterView.En) + " ") + RosterView.Clock(t);
}
