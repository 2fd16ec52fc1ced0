using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

public sealed record DetailAttendanceColumn(string Label, string Time, string Delta, bool Warn, string Rostered, string Gps, string Place = null);

public sealed record DetailAttendanceWords(DetailAttendanceColumn In, DetailAttendanceColumn Out, string Attended, bool AttendedWarn);

/// <summary>The staff-attendance words for a shift: in and out against rostered, the place each happened, and attended against rostered.</summary>
public static class DetailAttendance
{
    /// <summary>Whether a shift shows attendance: it needs a check-in, someone is on it, it is not cancelled or not going ahead, and it has started.</summary>
    public static bool Shows(ApptShiftDetailDto d, System.DateTime now)
        => d.NeedsCheckIn && d.Card.WorkerId.HasValue
            && d.Card.State != Core.Roster.ShiftState.Cancelled && !DetailWords.NotGoing(d.Card)
            && d.Card.Start <= now;

    /// <summary>The in and out words. An edge that was not entered says so; on a group checked in once, an edge carried by the group reads as a dash.</summary>
    public static DetailAttendanceWords Of(ApptShiftDetailDto d, System.DateTime now)
    {
        var c = d.Card;
        var a = d.Attendance;
        bool open = now < c.End;
        // On a group checked in once, the check-in belongs to the first member and the check-out to the last.
        var (missingIn, missingOut, combined) = OneCheckIn(d);
        var checkedIn = combined ? "Shift checked in" : "Checked in";
        var checkedOut = combined ? "Shift checked out" : "Checked out";
        // Distances are shown only where GPS is shown and the shift is not awaiting review.
        bool placeMatters = a?.GpsShown == true && !c.AwaitsReview;
        AttendanceVerdicts.Verdict v = AttendanceVerdicts.Of(a, c.Start, c.End);
        DetailAttendanceColumn inColumn;
        if (a?.InAt is { } i)
        {
            // Minutes are rounded to the nearest whole, so a check-in 29 seconds after the start
            // reads "On time" while 31 seconds reads "1 min late".
            var delta = (int)System.Math.Round((i - c.Start).TotalMinutes);
            inColumn = new DetailAttendanceColumn(checkedIn, RosterView.Clock(i),
                delta > 0 ? $"{delta} min late" : delta < 0 ? $"{-delta} min early" : "On time", v.InLate,
                "Rostered " + RosterView.Clock(c.Start),
                placeMatters ? Where(a.InGps, a.InMetres) : null, At("Started", c.StartedAtPlaceId, c.StartedAtWords));
        }
        else inColumn = new DetailAttendanceColumn(checkedIn, missingIn ? "–" : "None",
            missingIn ? "Whole shift" : "Not checked in", !missingIn, "Rostered " + RosterView.Clock(c.Start), null, null);
        DateTime? visitEnd = RosterView.EndedEarlyCut(c, a?.OutAt);
        // Where the visit was cut short, the cut time follows the rostered end, e.g. "Rostered
        // 17:00 · cut at 15:30".
        string rostered = "Rostered " + RosterView.Clock(c.End)
            + (visitEnd is { } ee ? " · cut at " + RosterView.Clock(ee) : "");
        DetailAttendanceColumn outColumn;
        if (a?.OutAt is { } os)
        {
            var delta = (int)System.Math.Round((os - c.End).TotalMinutes);
            outColumn = new DetailAttendanceColumn(checkedOut, RosterView.Clock(os),
                delta > 0 ? $"{delta} min over" : delta < 0 ? $"{-delta} min early" : "On time", v.OutEarly,
                rostered,
                placeMatters ? Where(a.OutGps, a.OutMetres) : null, At("Finished", c.FinishedAtPlaceId, c.FinishedAtWords));
        }
        else outColumn = new DetailAttendanceColumn(checkedOut, open ? "On now" : missingOut ? "–" : "None",
            open ? "On now" : missingOut ? "Whole shift" : "Not checked out", !open && !missingOut, rostered, null, null);
        TimeSpan scheduled = c.End - c.Start;
        // Time attended is known only when both a check-in and a check-out were recorded.
        TimeSpan? ran = a is { InAt: { } ai, OutAt: { } ao } ? ao - ai : (TimeSpan?)null;
        string attended = ran is { } r ? DetailWords.Hm(r) : "–";
        return new DetailAttendanceWords(
            inColumn,
            outColumn,
            attended + " of " + DetailWords.Hm(scheduled),
            ran.HasValue && (v.InLate || v.OutEarly));
    }

    /// <summary>How far the worker was from the place, where a fix was taken.</summary>
    private static string Where(bool gps, int? metres)
        => gps ? (metres is { } m ? DetailWords.Metres(m) + " from the place" : null) : "No GPS fix";

    /// <summary>"Started at ..." style detail where the shift was logged at a known
    /// place; no place puts nothing here.</summary>
    private static string At(string verb, int? placeId, string words)
        => placeId == null ? null : (verb + " at " + (string.IsNullOrWhiteSpace(words) ? "another place" : words));

    /// <summary>Whether this group's check-in/out is done once for the group
    /// rather than once per member.</summary>
    private static (bool MissingIn, bool MissingOut, bool OnGroup) OneCheckIn(ApptShiftDetailDto d)
    {
        var g = d.Group;
        // Fewer than two members is treated as a single shift even when the group is marked for
        // one check-in.
        if (g == null || !g.OneCheckIn || g.Members.Count < 2) return (false, false, false);
        var at = g.Members.FindIndex(m => m.Key == d.Card.Key);
        // Only the first member carries the group's check-in and only the last carries the
        // check-out, so a middle member of three misses both. A card not found among the members
        // reads as checked in on its own.
        return at < 0 ? (false, false, false) : (at > 0, at < g.Members.Count - 1, true);
    }
}

/// <summary>Who may be asked to stop a shift, and what it costs each of them.</summary>
public static class DetailCancel
{
    /// <summary>Who asked for a shift to be cancelled.</summary>
    public enum Asker
    {
        Client,
        Organisation,
        StaffCannotCome,
    }

    /// <summary>The choices on the asker step: the client where this is not an absence or there are clients, the organisation where this is not an absence, and the staff member where someone is on the shift.</summary>
    public static IReadOnlyList<Asker> Askers(bool asAbsence, bool hasClients, bool hasWorker)
    {
        var l = new List<Asker>();
        // On an absence the client is offered only when the shift has clients; the organisation is
        // never offered on an absence.
        if (!asAbsence || hasClients) l.Add(Asker.Client);
        if (!asAbsence) l.Add(Asker.Organisation);
        if (hasWorker) l.Add(Asker.StaffCannotCome);
        return l;
    }

    /// <summary>The client the cancel belongs to, if there is one.</summary>
    public static int? ClientOf(ApptShiftDetailDto d) => DetailWords.ClientSide(d);

    /// <summary>Whether cancelling this visit on a shared shift restores its place rather than removing it.</summary>
    public static bool RestoresOne(ApptShiftDetailDto d, ApptVisitLineDto v)
        => DetailWords.SharedShift(d) && !d.CanDecide && !d.Card.Cleared
            && d.Card.State != Core.Roster.ShiftState.Cancelled
            && d.Actions?.ClearOutcome != null
            && DetailWords.NobodyNeeded(v.Outcome);

    /// <summary>What the outcome means, in the server's words, strung after its name: the pay, then the charge, then the mileage.</summary>
    public static string Line(ApptOutcomePreviewDto p, Core.Roster.VisitOutcome outcome, bool series)
    {
        // Server phrases that begin a clause are lowered so they read on after the outcome name
        // and colon.
        static string Lead(string pay) => pay.StartsWith("Nobody is on", StringComparison.Ordinal)
            || pay.StartsWith("Nobody holds", StringComparison.Ordinal) ? Lower(pay) : pay;
        // An empty string is returned as it is, so indexing the first character cannot fail.
        static string Lower(string s) => s.Length == 0 ? s : char.ToLowerInvariant(s[0]) + s[1..];
        var parts = new List<string> { Lead(p.Pay) };
        if (p.Charge is { Length: > 0 } ch) parts.Add(ch.StartsWith("Not", StringComparison.Ordinal) ? Lower(ch) : ch);
        if (p.Km is { Length: > 0 } km) parts.Add(km.StartsWith("No km", StringComparison.Ordinal)
            || km.StartsWith("Km ", StringComparison.Ordinal) ? Lower(km) : km);
        // Empty parts are dropped so no doubled commas appear; the series note is added only for a
        // repeating shift.
        return Core.Roster.OutcomeRules.Name(outcome) + ": " + string.Join(", ", parts.Where(s => s.Length > 0)) + "."
            + (series ? " Only this date; the series carries on." : "");
    }

    /// <summary>
    /// Any outcome other than a late cancel is worded as with notice; the suggested tag shows only
    /// when it matches the chosen outcome.
    /// </summary>
    public static string Notice(Core.Roster.VisitOutcome outcome, Core.Roster.VisitOutcome? suggested)
        => (outcome == Core.Roster.VisitOutcome.LateCancel ? "Late cancellation" : "With notice")
           + (suggested == outcome ? " · suggested" : "");

    /// <summary>What happens when the staff member cannot come.</summary>
    public static string CannotComeLine(string name)
        => (string.IsNullOrWhiteSpace(name) ? "The staff member" : name) + " is taken off and not paid. The shift goes ahead, open for cover, and the client's funding is claimed only for whoever covers it.";

    /// <summary>The sick-leave line for this shift, naming what becomes of the shift.</summary>
    public static string SickLine(string name, Core.Roster.LeaveFormRules.ShiftTake? take)
    {
        string outcome = take switch
        {
            null => "",
            Core.Roster.LeaveFormRules.ShiftTake.Covered => "The shift opens for cover. ",
            Core.Roster.LeaveFormRules.ShiftTake.Taken => "The shift stays with them as the public holiday taken, so it does not open for cover. ",
            _ => "The shift comes off the roster. ",
        };
        return "Sick leave is recorded for " + (string.IsNullOrWhiteSpace(name) ? "the staff member" : name) + " over this shift, approved. "
            + outcome + "For more days, use Off sick on their roster.";
    }

    public static string ReasonHint(bool organisation)
        => organisation ? "Why the organisation cancelled" : "What the client or family said";
}

public sealed record DetailFootItem(DetailFootAct Act, string Label, string? Why, bool Primary = false);
/// <summary>The kilometre choices as they go to the server: which manual figure and which extra-mileage decision.</summary>
public static class DetailFenceKm
{
    public static Raldalio.Application.DTOs.AppointmentCentre.ApptFenceKmDto Request(
        Raldalio.Application.DTOs.AppointmentCentre.ApptMileageDto m, Core.Roster.KmMethod? method,
        string manual, Core.Roster.ExtraKmDecision? extra, string part)
    {
        // No mileage data means no request.
        if (m == null) return null;
        decimal? approved = Number(part);
        bool changedExtra = m.ExtraKm is > 0m && extra != null
            && (extra != m.ExtraDecision || (extra == Core.Roster.ExtraKmDecision.Partial
                                             && approved != m.ExtraApprovedKm));
        // With no method chosen and no changed extra-km decision, nothing goes to the server, so
        // an untouched form leaves the mileage as it was.
        if (method == null && !changedExtra) return null;
        return new Raldalio.Application.DTOs.AppointmentCentre.ApptFenceKmDto
        {
            Method = method,
            ManualKm = method == Core.Roster.KmMethod.Manual ? (decimal?)Number(manual) : null,
            Extra = changedExtra ? extra : null,
            ExtraKm = changedExtra && extra == Core.Roster.ExtraKmDecision.Partial ? approved : null,
        };
    }

    /// <summary>A decimal, or none if it is not one.</summary>
    public static decimal? Number(string text)
        => decimal.TryParse(text?.Trim().Replace(',', '.'),
            System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : null;
}
