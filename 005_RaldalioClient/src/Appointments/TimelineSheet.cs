/*
 * Builds the flat rows of a shift sheet from appointment review data, one Line per shift and one
 * per leave day. Lines first indexes closed worker-days and the team by id. It then maps each
 * review row through VisitLine and, outside Client mode, appends a LeaveLine for each day
 * LeaveDaysOf yields. VisitLine works out status, hours, check-in, travel, pay and invoice
 * wording, and Duration and Band turn the paid-versus-rostered difference into text, tone and a
 * band. Everything is static with no shared state; the caller supplies the current time as a
 * parameter.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>The sheet as rows — the export view.</summary>
public static class TimelineSheet
{
    /// <summary>
    /// OneWorker and OneClient share values with Worker and Client, so only three distinct cases
    /// exist. In this code only Client changes behaviour: Lines leaves out leave rows and VisitLine
    /// takes Who from TimelineList.StaffOf.
    /// </summary>
    public enum Mode
    {
        Worker,
        Client,
        All,
        OneWorker = Worker,
        OneClient = Client,
    }

    /// <summary>
    /// ReviewToCheck is also compared by equality: a Line's PayWarn is set when its Pay text equals
    /// it.
    /// </summary>
    public const string ReviewToCheck = "Awaiting review";
    public const string ReviewDecided = "Decided";
    public const string ReviewNotYet = "Not decided yet";
    public const string ReviewLeave = "Leave";

    public const string NotFilledWord = "Not filled";

    public const string HopCardWord = "HOP card";

    const string AwayWord = "Away";

    /// <summary>
    /// Not-filled and cancelled lines count zero here, so a sum over lines gives staffed hours. A
    /// cancelled 3.5 h line adds 0 here and 3.5 to CancelledTotalHours. Leave lines have Rostered 0
    /// and add nothing to either total.
    /// </summary>
    public static decimal RosteredTotalHours(Line l)
    {
        if (l.NotFilled || l.Cancelled)
        {
            return 0;
        }

        return (decimal)l.Rostered;
    }

    public static decimal CancelledTotalHours(Line l)
    {
        if (!l.Cancelled)
        {
            return 0;
        }

        return (decimal)l.Rostered;
    }

    /// <summary>The name of where the hours are in their pay journey — for a person reading the sheet.</summary>
    public static string PayWords(VisitPayState s) => s switch
    {
        VisitPayState.Rostered => "Rostered",
        VisitPayState.OnNow => "On now",
        VisitPayState.AwaitingReview => ReviewToCheck,
        VisitPayState.ReadyForRun => "Ready for pay",
        VisitPayState.InPayRun => "In pay run",
        VisitPayState.Withheld => "Not paid",
        VisitPayState.LateCancelled => "Paid · cancelled late",
        VisitPayState.Leave => TimelineSheet.ReviewLeave,
        _ => "Paid",
    };

    /// <summary>
    /// Any state not listed, including ones added later, reads as "Invoiced".
    /// </summary>
    public static string InvoiceWords(VisitInvoiceState s) => s switch
    {
        VisitInvoiceState.NotClaimed => "Not claimed",
        VisitInvoiceState.NotYet => "Not yet",
        VisitInvoiceState.ReadyToInvoice => "To invoice",
        VisitInvoiceState.InInvoiceRun => "In invoice run",
        _ => "Invoiced",
    };

    /// <summary>
    /// Word only when there is one — for the agency's own timesheet every worked shift is being
    /// claimed, so a line saying so on every line is the same sentence a thousand times.
    /// </summary>
    public static string InvoiceWords(VisitInvoiceState s, bool agency) =>
        !agency || s == VisitInvoiceState.NotClaimed ? InvoiceWords(s) : "On the agency's invoice";

    /// <summary>
    /// Every shift in the period, plus one row per leave day inside it. Leave stays out of the
    /// client's register.
    /// </summary>
    public static List<Line> Lines(
        IReadOnlyList<ApptReviewRowDto> rows,
        IReadOnlyList<ApptAbsenceDto> absences,
        IReadOnlyList<ApptReviewDayFiguresDto> days,
        IReadOnlyList<ApptTimesheetWorkerDto> workers,
        DateTime from,
        DateTime to,
        Mode mode,
        IReadOnlyDictionary<int, ApptKindDto> kinds,
        DateTime now)
    {
        // Keys are worker id plus the date part only, so VisitLine can test a shift's start day
        // whatever its time. Duplicate closed entries collapse in the set.
        var closed = days.Where(d => d.Closed).Select(d => (d.WorkerId, d.Date.Date)).ToHashSet();
        // A null workers list gives an empty team. Duplicate worker ids make ToDictionary throw.
        var team = (workers ?? []).ToDictionary(w => w.Id);

        // Visit lines keep the order of rows. Leave lines are appended after them and nothing here
        // sorts the result.
        var list = rows.Select(r => VisitLine(r, closed, team, mode, kinds, now)).ToList();
        if (mode == Mode.Client)
        {
            return list;
        }

        foreach (var (leave, d) in LeaveDaysOf(absences, from, to))
        {
            list.Add(LeaveLine(leave, d, team));
        }

        return list;
    }

    /// <summary>The leave days inside the period.</summary>
    public static int LeaveDays(IReadOnlyList<ApptAbsenceDto> absences, DateTime from, DateTime to) =>
        LeaveDaysOf(absences, from, to).Count();

    /// <summary>One line per leave day inside the period.</summary>
    static IEnumerable<(ApptAbsenceDto Leave, DateTime D)> LeaveDaysOf(
        IReadOnlyList<ApptAbsenceDto> absences, DateTime from, DateTime to)
    {
        // Client absences are skipped. The loop runs while d is before End, so leave ending
        // exactly at midnight gives no row for that day. Leave from Mon 14:00 to Wed 00:00 yields
        // Mon and Tue. Days before from are skipped, and iteration stops after to's date.
        foreach (var leave in absences.Where(a => !a.IsClient))
        {
            for (var d = leave.Start.Date; d < leave.End && d <= to.Date; d = d.AddDays(1))
            {
                if (d >= from.Date)
                {
                    yield return (leave, d);
                }
            }
        }
    }

    static Line VisitLine(ApptReviewRowDto r, HashSet<(int W, DateTime D)> closed,
        Dictionary<int, ApptTimesheetWorkerDto> team, Mode mode, IReadOnlyDictionary<int, ApptKindDto> kinds, DateTime now)
    {
        var detail = r.Shift;
        var s = detail.Card;
        var kind = kinds.GetValueOrDefault(s.KindId)?.Name ?? "Shift";
        var notThere = DayChain.NotThere(s);
        var toCheck = s.AwaitsReview;
        // A shift counts as decided when it is confirmed or automatic and is not waiting for
        // review.
        var decided = (s.State == ShiftState.Confirmed || s.Auto) && !toCheck;
        // No worker, not cancelled and already ended means the shift was never filled.
        var gone = s.WorkerId == null && !notThere && s.End <= now;
        var unfilled = s.OpenLapsed
            ? OpenShiftCause.Word(s.OpenWhy, s.VacatedWorkerName, s.WorkerName) ?? NotFilledWord
            : NotFilledWord;
        // Order matters: cancellation wins, then unfilled, then review. A shift running now that
        // awaits review shows "Awaiting review", not "On now".
        var status = notThere ? "Cancelled"
            : gone ? unfilled
            : toCheck ? ReviewToCheck
            : s.Start <= now && s.End > now ? "On now"
            : s.State == ShiftState.Planned && !s.Auto ? "Rostered"
            : detail.Locked ? "Pay period closed"
            : "Approved";

        var rh = RosterView.Hours(s.Start, s.End);
        var rostered = Math.Round(rh, 2);
        // Paid hours exist only for decided shifts, and a cancelled one keeps them only when
        // s.Paid is set. Undecided lines get diff 0, or minus the rostered hours when cancelled.
        // Rostered 4 and paid 3.75 give diff -0.25.
        var paid = decided && !(notThere && !s.Paid) ? (double?)detail.PaidHours : null;
        var diff = paid == null ? (notThere ? -rostered : 0d) : Math.Round(paid.Value - rostered, 2);

        var att = detail.Attendance;
        // Check-in is expected only on shifts that need it, are not cancelled, and are under
        // review or decided.
        var checkIn = detail.NeedsCheckIn && !notThere && (toCheck || decided);
        var gps = att?.GpsShown ?? false;
        // "None" marks an expected but missing clock time. The out side is only marked once the
        // shift has ended, so a shift still running does not read as missed.
        var observed = att?.InAt != null ? RosterView.Clock(att.InAt.Value) : checkIn ? "None" : "";
        var observedOut = att?.OutAt != null ? RosterView.Clock(att.OutAt.Value) : checkIn && s.End <= now ? "None" : "";
        var verdict = AttendanceVerdicts.Of(att, s.Start, s.End);
        var away = gps && (verdict.InFar || verdict.OutFar);
        var noFix = gps && att != null && (att.InAt != null && !att.InGps || att.OutAt != null && !att.OutGps);
        // The first matching case wins. An empty pair means nothing was expected, and a "None" on
        // either side reads as Missed before any GPS wording.
        var checkWord = observed.Length == 0 && observedOut.Length == 0 ? "No check-in needed"
            : observed == "None" || observedOut == "None" ? "Missed"
            : away ? "Away from the place"
            : noFix ? "No GPS fix"
            : gps ? "On site"
            : "Checked in";
        // A missing side shows as "–", giving text such as "08:02 → –".
        var checkLine = observed.Length > 0 || observedOut.Length > 0
            ? (observed.Length > 0 ? observed : "–") + " → " + (observedOut.Length > 0 ? observedOut : "–")
            : null;
        // The distance comes from the check-in when there is one, otherwise from the check-out.
        var by = gps && att != null
            ? Distance(att.InAt != null ? (att.InGps, att.InMetres) : (att.OutGps, att.OutMetres))
            : null;

        var leg = r.LegIn;
        // With no leg, the shift is treated as the first of the day from home.
        var fromHome = leg == null || leg.FromHome;
        // Paid travel applies only when this worker's start day appears in the closed set.
        var paidTravel = s.WorkerId is int wk && closed.Contains((wk, s.Start.Date));
        var drive = !notThere && leg is { FromHome: false, DriveMinutes: { } mins } ? (int?)mins : null;
        var km = 0m;
        var estimated = false;
        // On a closed day a positive KmPaid is used. Otherwise a leg not from home uses its routed
        // km, marked as estimated. Cancelled shifts keep 0 km.
        if (!notThere)
        {
            if (paidTravel && r.KmPaid is { } kp && kp > 0)
            {
                km = kp;
            }
            else if (!fromHome && leg?.Km is { } legKm && legKm > 0)
            {
                km = legKm;
                estimated = true;
            }
        }

        // Estimated km get a "~" prefix, such as "~4.2 km". "first" appears only when there is a
        // leg, no km and no drive time.
        var du = km > 0 ? (estimated ? "~" : "") + km.ToString("0.0", CultureInfo.InvariantCulture) + " km"
            : notThere || drive != null || leg == null ? null
            : "first";
        var tTip = drive != null
            ? r.LegFrom != null ? "from " + r.LegFrom : null
            : leg != null ? "First of the day" : null;
        if (estimated)
        {
            tTip = (tTip == null ? "" : tTip + " · ") + "Km is a routed estimate until the day closes";
        }
        var hop = r.HopCard ?? false;
        var carWho = notThere || leg == null ? null : leg.PoolCar ? "Pool car" : "Own car";
        var car = string.Join(" and ", new[] { carWho, hop ? TimelineSheet.HopCardWord : null }
            .Where(x => x != null));
        var duSub = car.Length > 0 ? car : "No travel";
        // With a HOP card, the "first" marker is dropped and TravelBy names the card instead.
        if (hop && du == "first")
        {
            du = null;
        }

        // Client mode lists who staffed the shift; other modes use the review title built from the
        // kind.
        var who = mode == Mode.Client ? TimelineList.StaffOf(s) : ReviewList.Title(s, kind);
        var service = s.Clients.Select(c => c.ServiceType).FirstOrDefault(x => !string.IsNullOrEmpty(x));
        var note = string.IsNullOrWhiteSpace(s.Notes) ? null : s.Notes.Trim();
        var staffNote = string.IsNullOrWhiteSpace(r.StaffNote) ? null : r.StaffNote.Trim();
        var w = s.WorkerId is int wid ? team.GetValueOrDefault(wid) : null;

        // For a shift that was never filled, the duration subtitle from Duration is replaced.
        var (durText, durSub, durTone, durWarn) = Duration(paid, rostered, diff, toCheck, notThere);
        if (gone)
        {
            durSub = "not filled";
        }

        var outcome = RosterView.OutcomeWords(s) ?? (decided ? "Completed" : "");
        var by2 = decided ? detail.ApprovedByName ?? "Automatically" : "";
        // Unfilled wording wins, then the row's pay state, and otherwise the line's status.
        var pay = gone ? unfilled : r.PayState is { } ps ? PayWords(ps) : status;
        // The shift's Contractor flag is passed as the agency flag, so claimed contractor shifts
        // read "On the agency's invoice".
        var invoice = r.InvoiceState is { } iv ? InvoiceWords(iv, s.Contractor) : null;
        // "Completed" and automatic approval are left out as the ordinary case, so the subtitle
        // shows only what differs.
        var paySub = string.Join(" · ", new[] { invoice, outcome is "Completed" or "" ? null : outcome,
            by2 is "Automatically" or "" ? null : "by " + by2 }.Where(x => !string.IsNullOrEmpty(x)));

        // Id and Key are both the shift key. CheckLine is filled only for Missed or away check-ins
        // that have clock times to show.
        return new Line(
            Id: s.Key, Key: s.Key, Start: s.Start,
            Ymd: Ymd(s.Start),
            Date: s.Start.ToString("ddd d MMM", RosterView.En),
            Time: CompactSpan(s.Start, s.End),
            CheckedTip: checkLine == null ? null : "Checked " + checkLine + (by == null ? "" : " · " + by),
            Who: who, Sub: string.Join(" · ", new[] { kind, service }.Where(x => !string.IsNullOrEmpty(x))),
            Note: note, StaffNote: staffNote,
            CheckLine: checkWord is "Missed" or "Away from the place" && checkLine != null
                ? checkWord + " · " + checkLine
                : null,
            Kind: kind, ServiceLine: service,
            Staff: s.OpenLapsed
                ? OpenShiftCause.Who(s.VacatedWorkerName, s.WorkerName)
                : s.WorkerName ?? (s.WorkerId == null ? "Open shift" : ""),
            Manager: w?.ManagerName, Team: w?.TeamName,
            Place: s.PlaceName ?? FirstLine(s.PlaceAddress) ?? "–",
            Address: s.PlaceName == null ? Rest(s.PlaceAddress) : s.PlaceAddress,
            TravelMinutes: drive,
            TravelText: drive != null ? drive + " min" : "–",
            TravelSub: du, TravelTip: tTip,
            Km: km, KmEstimated: estimated, TravelBy: duSub,
            Rostered: rostered, Paid: paid,
            DurationText: durText, DurationSub: durSub, DurationTone: durTone, DurationWarn: durWarn,
            Difference: diff, Pay: pay, PayWarn: pay == ReviewToCheck, PayLine: detail.PayLine,
            Invoice: invoice, PaySub: paySub.Length == 0 ? null : paySub,
            Status: status, Outcome: outcome, By: by2,
            CheckWord: checkWord, DifferenceBand: Band(status, paid, diff),
            NotesWord: (note, staffNote) is (not null, not null) ? "Both notes"
                : note != null ? "Shift note" : staffNote != null ? "Staff note" : "No notes",
            IsLeave: false, ToCheck: toCheck, Hop: hop,
            Review: toCheck ? ReviewToCheck : decided ? ReviewDecided : ReviewNotYet,
            NotFilled: gone, Cancelled: notThere);
    }

    /// <summary>
    /// Visit and leave rows share this one shape. IsLeave tells them apart, and leave rows have a
    /// null Key and Rostered 0.
    /// </summary>
    public sealed record Line(
        string Id,
        string? Key,
        DateTime Start,
        decimal Ymd,
        string Date,
        string Time,
        string? CheckedTip,
        string Who,
        string? Sub,
        string? Note,
        string? StaffNote,
        string? CheckLine,
        string? Kind,
        string? ServiceLine,
        string Staff,
        string? Manager,
        string? Team,
        string Place,
        string? Address,
        int? TravelMinutes,
        string TravelText,
        string? TravelSub,
        string? TravelTip,
        decimal Km,
        bool KmEstimated,
        string? TravelBy,
        double Rostered,
        double? Paid,
        string DurationText,
        string? DurationSub,
        Tone DurationTone,
        bool DurationWarn,
        double Difference,
        string Pay,
        bool PayWarn,
        string? Invoice,
        string? PaySub,
        string Status,
        string Outcome,
        string By,
        string CheckWord,
        string DifferenceBand,
        string NotesWord,
        bool IsLeave,
        bool ToCheck,
        string Review,
        bool Hop = false,
        ApptPayLineDto? PayLine = null,
        bool NotFilled = false,
        bool Cancelled = false);

    /// <summary>
    /// Caution and Namer share values with Warn and Accent, so only three tones exist.
    /// </summary>
    public enum Tone
    {
        Label,
        Warn,
        Accent,
        Caution = Warn,
        Namer = Accent,
    }

    static Line LeaveLine(ApptAbsenceDto leave, DateTime d,
        Dictionary<int, ApptTimesheetWorkerDto> team)
    {
        // The absence is clipped to the day from d to d plus one day. Leave from Mon 13:00 to Tue
        // 10:00 gives 11 h on Mon and 10 h on Tue. A fully covered day shows "Whole day" with Paid
        // null.
        var from = leave.Start > d ? leave.Start : d;
        var to = leave.End < d.AddDays(1) ? leave.End : d.AddDays(1);
        var whole = from == d && to == d.AddDays(1);
        var hours = Math.Round((to - from).TotalHours, 2);
        var w = team.GetValueOrDefault(leave.PersonId);
        // Masked leave is labelled with AwayWord and has no Sub, so the leave wording is not
        // shown.
        var masked = GridVisits.Masked(leave);
        var label = masked ? TimelineSheet.AwayWord : TimelineSheet.ReviewLeave;
        // The Id gets the day appended so each day of a multi-day leave has a distinct id.
        return new Line(
            Id: leave.Key + ":" + d.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
            Key: null, Start: from, Ymd: Ymd(d),
            Date: d.ToString("ddd d MMM", RosterView.En),
            Time: whole ? "All day" : TimelineSheet.CompactSpan(from, to),
            CheckedTip: null,
            Who: leave.Label, Sub: masked ? null : TimelineSheet.ReviewLeave,
            Note: null, StaffNote: null,
            CheckLine: null, Kind: leave.Label, ServiceLine: label,
            Staff: w?.Name ?? "", Manager: w?.ManagerName, Team: w?.TeamName,
            Place: "–", Address: null, TravelMinutes: null, TravelText: "–",
            TravelSub: null, TravelTip: null,
            Km: 0, KmEstimated: false, TravelBy: "No travel",
            Rostered: 0, Paid: whole ? null : hours,
            DurationText: whole ? "Whole day" : hours.ToString("0.00", CultureInfo.InvariantCulture),
            DurationSub: null, DurationTone: Tone.Label, DurationWarn: false, Difference: 0,
            Pay: label, PayWarn: false, Invoice: null, PaySub: null,
            Status: label, Outcome: "", By: "",
            CheckWord: "No check-in needed", DifferenceBand: label, NotesWord: "No notes",
            IsLeave: true, ToCheck: false, Review: masked ? TimelineSheet.AwayWord : TimelineSheet.ReviewLeave);
    }

    /// <summary>
    /// Paid hours beside the rostered ones. Shortfalls use a minus sign (−), never a hyphen, so the
    /// difference cannot be read as a shift time.
    /// </summary>
    static (string Text, string Sub, Tone Tone, bool Warn) Duration(
        double? paid, double rostered, double diff, bool check, bool gone)
    {
        string h;
        string changed;
        // With no paid hours, the rostered figure is shown. A line under review shows
        // ReviewToCheck with "of" the rostered hours and is the only case that warns.
        if (paid == null)
        {
            h = rostered.ToString("0.00", CultureInfo.InvariantCulture);
            var emptySub = check ? "of " + h : gone ? "cancelled" : "rostered";
            return (check ? ReviewToCheck : h, emptySub, Tone.Label, check);
        }
        h = paid.Value.ToString("0.00", CultureInfo.InvariantCulture);
        var roster = rostered.ToString("0.00", CultureInfo.InvariantCulture);
        // Differences under 0.005 count as none, so rounding noise shows as as-rostered. Paid 4.25
        // on rostered 4 gives "+0.25 on 4.00" with Accent, and a shortfall gives Warn.
        var differs = Math.Abs(diff) >= 0.005;
        changed = differs ? (diff > 0 ? "+" : "−") + Math.Abs(diff).ToString("0.00", CultureInfo.InvariantCulture) + " on " + roster : "of " + roster;
        return (h, changed, !differs ? Tone.Label : diff < 0 ? Tone.Warn : Tone.Accent, false);
    }

    /// <summary>
    /// Band uses the same 0.005 threshold as Duration, so the two always agree on whether a line
    /// differs.
    /// </summary>
    static string Band(string status, double? paid, double diff) =>
        status == "Cancelled" ? "Cancelled"
        : paid == null ? "Not decided"
        : Math.Abs(diff) < 0.005 ? "As rostered"
        : diff > 0 ? "Over" : "Under";

    /// <summary>
    /// When both ends fall in the same half of the day and both clock strings are longer than two
    /// characters, the start's last two characters are dropped. Otherwise both ends are shown in
    /// full.
    /// </summary>
    public static string CompactSpan(DateTime s, DateTime e)
    {
        var a = RosterView.Clock(s);
        var b = RosterView.Clock(e);
        // "7–11am" — drop the repeated suffix when both ends share the same clock half.
        if (s.Hour < 12 != e.Hour < 12 || a.Length <= 2 || b.Length <= 2)
        {
            return a + "–" + b;
        }
        var unit = a[..^2];
        return unit + "–" + b;
    }

    /// <summary>
    /// Gives a sortable number of the form year, two-digit month, two-digit day, so day 5 of month
    /// 3 ends in 0305.
    /// </summary>
    static decimal Ymd(DateTime d) => d.Year * 10000 + d.Month * 100 + d.Day;

    /// <summary>
    /// 850 metres reads "850 m from the place" and 1500 reads "1.5 km from the place". Without a
    /// GPS fix or a distance it reads "No GPS fix".
    /// </summary>
    static string Distance((bool InGps, int? InMetres) p) =>
        p.InGps && p.InMetres is { } m
            ? (m < 1000 ? m + " m" : (m / 1000.0).ToString("0.0", CultureInfo.InvariantCulture) + " km")
                + " from the place"
            : "No GPS fix";

    /// <summary>
    /// The text before the first comma becomes the place when there is no place name.
    /// </summary>
    static string? FirstLine(string? address) =>
        string.IsNullOrWhiteSpace(address) ? null : address.Split(',')[0].Trim();

    /// <summary>
    /// What follows the first comma becomes the address, so "12 High St, Town" splits into "12 High
    /// St" and "Town". An address with no comma gives null.
    /// </summary>
    static string? Rest(string? address)
    {
        var rest = string.Join(",", (address ?? "").Split(',').Skip(1)).Trim();
        return rest.Length == 0 ? null : rest;
    }

}
