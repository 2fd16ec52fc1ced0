using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// How availability is said: the zones' words and style keys, the lines of a block, a day, an
/// away and a leave, the reasons each side may pick, and the save and cancel buttons' words.
/// </summary>
public static class AvailabilityWords
{
    /// <summary>The first name, for "New block for Sam".</summary>
    public static string First(string name) =>
        name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";

    /// <summary>The short key a zone is styled by, the same keys the roster's bands use.</summary>
    public static string ZoneKey(AbsenceZone zone) => zone switch
    {
        AbsenceZone.Leave => "leave",
        AbsenceZone.LeaveAsked => "ask",
        AbsenceZone.Lunch => "lunch",
        AbsenceZone.Reserved => "hold",
        AbsenceZone.ClientAway => "away",
        AbsenceZone.Available => "can",
        AbsenceZone.CouldCover => "cover",
        AbsenceZone.NotOffered => "nooff",
        _ => "unav",
    };

    /// <summary>A zone's name.</summary>
    public static string ZoneWord(AbsenceZone zone) => zone switch
    {
        AbsenceZone.Leave => "Leave",
        AbsenceZone.LeaveAsked => "Leave requested",
        AbsenceZone.Lunch => "Lunch",
        AbsenceZone.Reserved => "Reserved",
        AbsenceZone.ClientAway => "Away",
        AbsenceZone.Available => "Available",
        AbsenceZone.CouldCover => "Could cover",
        AbsenceZone.NotOffered => "Not offered",
        _ => "Unavailable",
    };

    /// <summary>The tag a block's pane carries: its zone's name.</summary>
    public static string BlockTag(AbsenceZone zone) => ZoneWord(zone);

    /// <summary>The line above a block's title: its zone and whose it is.</summary>
    public static string BlockEyebrow(AbsenceZone zone, string label, string name) =>
        string.Equals(label, ZoneWord(zone), StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(label)
            ? name : ZoneWord(zone) + " · " + name;

    /// <summary>The zone of a weekly block: a client's is time away, else its reason's zone, else
    /// what its own enforcement and label make it.</summary>
    public static AbsenceZone WeeklyZone(ApptWeeklyBlockDto block, IEnumerable<ApptBlockReasonDto> reasons, bool isClient) =>
        isClient ? AbsenceZone.ClientAway
        : reasons.FirstOrDefault(r => r.Id == block.ReasonId)?.Zone
          ?? BlockRules.Zone(block.Enforcement, BlockAppliesTo.Worker, block.Label);

    /// <summary>How many weeks apart a weekly block repeats: 1 for every week.</summary>
    public static int WeeksApart(ApptWeeklyBlockDto block) => block.Interval is > 1 and var n ? n : 1;

    /// <summary>"Every week" or "Every 3 weeks".</summary>
    public static string RepeatsWord(int? interval) => interval is > 1 ? $"Every {interval} weeks" : "Every week";

    /// <summary>How a weekly block repeats, and until when.</summary>
    public static string RepeatsOf(ApptWeeklyBlockDto block) =>
        RepeatsWord(block.Interval) + (block.Until is { } u && !BlockRules.IsOpenEnd(u) ? " until " + Day(u) : "");

    /// <summary>Whether a weekly block may still be changed: one that has not ended.</summary>
    public static bool CanEdit(ApptWeeklyBlockDto block) =>
        block.SeriesId != 0 && (block.Until is not { } u || u.Date >= DateTime.Today);

    /// <summary>A weekly block's small line, and whether it warns: shifts booked over it.</summary>
    public static (string Meta, bool Warn) WeeklyMeta(ApptWeeklyBlockDto block, DateTime today)
    {
        if (block.BookedOver > 0) return (Shifts(block.BookedOver) + " booked over it", true);
        var since = block.From.Date > today.Date ? "From " + Day(block.From) : RepeatsWord(block.Interval);
        return (block.Until is { } u && !BlockRules.IsOpenEnd(u) ? since + " · until " + Day(u) : since, false);
    }

    /// <summary>A day block's small line, and whether it warns: shifts booked inside it.</summary>
    public static (string Meta, bool Warn) DayMeta(ApptAbsenceDto day) =>
        day.BookedInside is { Count: > 0 } booked
            ? (Shifts(booked.Count) + " booked inside", true)
            : (day.Recorded ?? "", false);

    /// <summary>What the facts list says under "Recorded": "by a manager".</summary>
    public static string RecordedFact(string recorded) =>
        recorded.StartsWith("Recorded ", StringComparison.Ordinal) ? recorded["Recorded ".Length..] : recorded;

    /// <summary>"Monday 3 March".</summary>
    public static string LongDay(DateTime day) => day.ToString("dddd d MMMM", RosterView.En);

    /// <summary>"Mon 3 Mar".</summary>
    public static string Day(DateTime day) => day.ToString("ddd d MMM", RosterView.En);

    /// <summary>A visit's times.</summary>
    public static string Span(DateTime start, DateTime end) => RosterView.Span(start, end);

    /// <summary>How long a visit lasts: "2h 30m".</summary>
    public static string Duration(DateTime start, DateTime end) => RosterView.HoursText(RosterView.Hours(start, end));

    /// <summary>A day block's line: the day and its times, or both days when it runs past midnight.</summary>
    public static string DayLine(DateTime start, DateTime end) =>
        end <= start.Date.AddDays(1)
            ? Day(start) + " · " + BlockRules.Span(start, end)
            : Day(start) + " " + BlockRules.Clock(start.TimeOfDay) + " – " + Day(end) + " " + BlockRules.Clock(end.TimeOfDay);

    /// <summary>An away's days: one day, a run of days, or from a day with no end.</summary>
    public static string AwayLine(DateTime from, DateTime end)
    {
        if (BlockRules.IsOpenEnd(end)) return "From " + Day(from) + " · no end date";
        var last = BlockRules.LastDay(end) ?? end.Date;
        return last <= from.Date ? Day(from) : Day(from) + " – " + Day(last);
    }

    /// <summary>A leave's span: whole days as days, part of a day with its times.</summary>
    public static string LeaveLine(DateTime start, DateTime end) =>
        start.TimeOfDay == TimeSpan.Zero && end.TimeOfDay == TimeSpan.Zero ? AwayLine(start, end) : DayLine(start, end);

    /// <summary>A leave's tag and its style: asked, a cancellation asked, approved (or unpaid),
    /// declined, cancelled.</summary>
    public static (string Text, string Tone) LeaveTag(ApptAbsenceDto leave) =>
        leave.CancelAsked ? ("Cancellation asked", "warn")
        : leave.State switch
        {
            AbsenceState.Requested => ("Requested", "ask"),
            AbsenceState.Declined => ("Declined", "err"),
            AbsenceState.Cancelled => ("Cancelled", "muted"),
            _ => leave.Paid ? ("Approved", "ok") : ("Unpaid", "ok"),
        };

    /// <summary>A check's mark and tone.</summary>
    public static (string Mark, string Tone) CheckMark(ApptCheckLevel level) => level switch
    {
        ApptCheckLevel.Refuse => ("✕", "err"),
        ApptCheckLevel.NeedsReason => ("?", "warn"),
        ApptCheckLevel.Warn => ("!", "warn"),
        _ => ("✓", "ok"),
    };

    /// <summary>Whether any check refuses the save.</summary>
    public static bool Refuses(IEnumerable<ApptCheckDto>? checks) =>
        checks?.Any(c => c.Level == ApptCheckLevel.Refuse) ?? false;

    /// <summary>How many of the visits inside would be cancelled.</summary>
    public static int Cancellable(IEnumerable<ApptZoneVisitDto>? visits) => visits?.Count(v => v.WillCancel) ?? 0;

    public static string CancelVisits(int count) => "Cancel " + Shifts(count);

    public static string SaveAndCancel(int count) => count > 0 ? "Save and cancel " + Shifts(count) : "Save";

    public static string SaveAndCancelVisits(int count) =>
        count > 0 ? "Save and cancel " + count + (count == 1 ? " visit" : " visits") : "Save";

    /// <summary>A button's spoken name: what it does, to which block.</summary>
    public static string ActName(string act, string title, string line) =>
        act + ": " + title + (string.IsNullOrEmpty(line) ? "" : ", " + line);

    /// <summary>The reasons a staff member's block may have.</summary>
    public static IEnumerable<ApptBlockReasonDto> WorkerReasons(IEnumerable<ApptBlockReasonDto> reasons) =>
        reasons.Where(r => r.AppliesTo != BlockAppliesTo.Client);

    /// <summary>The reasons a client's time away may have.</summary>
    public static IEnumerable<ApptBlockReasonDto> AwayReasons(IEnumerable<ApptBlockReasonDto> reasons) =>
        reasons.Where(r => r.AppliesTo != BlockAppliesTo.Worker);

    /// <summary>The reason that marks a staff member available.</summary>
    public static ApptBlockReasonDto? AvailableReason(IEnumerable<ApptBlockReasonDto> reasons) =>
        WorkerReasons(reasons).FirstOrDefault(r => r.Zone == AbsenceZone.Available);

    /// <summary>The reason that marks a staff member free to cover.</summary>
    public static ApptBlockReasonDto? CoverReason(IEnumerable<ApptBlockReasonDto> reasons) =>
        WorkerReasons(reasons).FirstOrDefault(r => r.Zone == AbsenceZone.CouldCover);

    static string Shifts(int n) => n + (n == 1 ? " shift" : " shifts");
}
