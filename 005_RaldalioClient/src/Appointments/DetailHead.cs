using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>What the panel says before the card – the span, the long date, and in what state.</summary>
public sealed record DetailHeadWords(string Eyebrow, string Title, string Sub, string Tag, string Tone, string? InPlaceOf = null);

/// <summary>What the card's own head says – its eyebrow, title, subtitle (the span · duration · kind ·
/// place), and the state tag.</summary>
public static class DetailHead
{
    public static DetailHeadWords Of(ApptShiftDetailDto d, ApptKindDto? kind, DateTime now)
    {

        var d2 = d.Card;

        // Empty parts are dropped, so a shift with no kind or place leaves no doubled " · ". For
        // example, "09:00–11:00 · 2h".
        var sub   = string.Join(" · ", new[] { RosterView.Span(d2.Start, d2.End), DetailWords.Dur(d2.Start, d2.End), kind?.Name, DetailWords.Place(d2) }.Where(s => !string.IsNullOrEmpty(s)));
        var tag   = DetailHead.Tag(d, now);
        return new DetailHeadWords(
            DetailWords.Day(d2.Start) + " · " + (d2.OpenLapsed ? OpenShiftCause.Who(d2.VacatedWorkerName, d2.WorkerName) : d2.WorkerName ?? "Open shift"),
            DetailHead.Title(d, kind), sub, tag.text, tag.tone, DetailStory.InPlaceOf(d));
    }

    /// <summary>The client's name – and for a shared shift, how many times over.</summary>
    public static string Title(ApptShiftDetailDto d, ApptKindDto? kind)
    {
        var d2 = d.Card;
        var who = d2.Clients.FirstOrDefault()?.ClientName;
        // A shared shift without a group name, and with fewer than two clients listed, falls back
        // to the single client's name below.
        if (DetailWords.SharedShift(d))
        {
            var n = DetailWords.ClientCount(d2);
            if (d2.GroupName is { Length: > 0 } group) return group + " · " + n + " clients";
            if (d2.Clients.Count >= 2)             return "Shared shift · " + n + " clients";
        }
        // The fallback order is the first client, then the meeting title, then the kind's name,
        // then "Shift", so the title is never null.
        return who ?? d2.MeetingTitle ?? kind?.Name ?? "Shift";
    }

    /// <summary>The state, in one word – what the manager would otherwise have to work out at a
    /// glance out of the blocks below.</summary>
    public static (string text, string tone) Tag(ApptShiftDetailDto d, DateTime now)
    {
        var c = d.Card;

        // Order matters: each check returns, so an earlier state hides every later one. For
        // example, a cleared shift that was also cancelled reads "Cleared".
        if (c.State == ShiftState.Removed) return ("Removed", "");

        // Still yours to change – awaiting your sign-off as the reviewer, or under supervision –
        // said plainly, since "approved" then would be true and wrong in the same word.
        if (c.AwaitsReview) return ("Awaiting " + (d.Module is not null ? "sign-off" : "review"), "warn");
        // Awaiting review is checked before this line, so a shift waiting on sign-off never reads
        // Cleared, Cancelled or Approved.
        if (c.Cleared) return ("Cleared", "");
        if (c.CancelledWhy is not null) return ("Cancelled", "");
        if (c.OpenLapsed) return ("Did not go ahead", "");

        // The absent outcome reads "Did not go ahead" where on-the-day corrections apply, and "Did
        // not attend" otherwise. Any outcome that is not matched reads "Cancelled".
        if (DetailWords.NotGoing(c)) return DetailWords.WholeOutcome(c) switch
        {
            VisitOutcome.ClientStoodDown => ("Stood down", ""),
            VisitOutcome.ClientAbsent    => (c.OnTheDayCorrections ? "Did not go ahead" : "Did not attend", ""),
            _                            => ("Cancelled", ""),
        };

        if (c.Fenced) return ("Pay period closed", "");
        if (c.State == ShiftState.Worked || c.Auto) return ("Approved", "ok");

        // Check-out outranks check-in. An early check-out is the only attendance state given the
        // warn tone.
        if (d.Attendance is { OutAt: { } o } att)
            return (att.OutEarly ? "Checked out early " + RosterView.Clock(o) : "Checked out " + RosterView.Clock(o), att.OutEarly ? "warn" : "");
        if (d.Attendance?.InAt is { } i) return ("Checked in " + RosterView.Clock(i), "");

        // Only a shift with no attendance recorded reaches this point, so "On now" is worked out
        // from the clock and not from a check-in.
        if (DetailWords.OnNow(c, now)) return ("On now", "");

        return ("Planned", "");
    }
}
