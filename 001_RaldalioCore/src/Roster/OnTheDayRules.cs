using System;

namespace Raldalio.Core.Roster;

/// <summary>
/// <b>Not gone ahead</b> and <b>Times corrected</b> on the Attendance review: marking a shift as
/// not gone ahead, and correcting its times on its own day within what was booked.
/// </summary>
public static class OnTheDayRules
{
    /// <summary>The action recorded when a shift is marked as not gone ahead.</summary>
    public const string NotGoneAheadAction = "Did not go ahead";

    /// <summary>The action recorded when a not-gone-ahead mark is taken back.</summary>
    public const string WentAheadAction = "Went ahead after all";

    /// <summary>The action recorded when a shift's times are corrected.</summary>
    public const string TimesCorrectedAction = "Times corrected";
    /// <summary>
    /// Labels for the actions on a shift; NotGoneAheadLabel ends in an ellipsis because it asks for
    /// more.
    /// </summary>
    public const string NotGoneAheadLabel  = "Did not go ahead…";
    public const string WentAheadLabel     = "It went ahead after all";
    public const string CorrectTimesLabel  = "Correct the times…";

    public const string NotGoneAheadWords = "Did not go ahead";

    /// <summary>
    /// Messages returned by NotGoneAheadWhy and CorrectTimesWhy.
    /// </summary>
    public const string NotThisTypeWords    = "Only a shift of a type put right on the day can be marked like this";
    public const string BeforeTheDayWords   = "Its day has not come: remove it instead";
    public const string NotTheDayWords      = "Its times are corrected on its own day only: after that, change the decision or query the pay";
    public const string NeedsWorkerWords    = "An open shift has nobody on it";
    public const string RemovedWords        = "That shift was removed";
    public const string ApprovedWords       = "It is approved: change the decision to change it";
    public const string NotGoingWords       = "It is already not going ahead";
    public const string NotMarkedWords      = "It was not marked as did not go ahead";
    public const string SupervisionWords    = "A supervision is put right in the supervision itself";
    public const string NotYoursWords       = "Only the staff member on it, or someone who may change it, can do that";
    public const string ReasonNeededWords   = "Say why the times change.";

    /// <summary>The reason a decision records when the person gave none.</summary>
    public const string DefaultReason = "Did not go ahead";

    /// <summary>The longest reason accepted.</summary>
    public const int ReasonMax = 300;

    /// <summary>
    /// Why marking this shift as not gone ahead is not available, or <see langword="null"/> when
    /// it is.
    /// </summary>
    public static string? NotGoneAheadWhy(bool kindOn, bool supervision, ShiftState state, bool staffed, bool notGoing,
        DateTime start, DateTime today) =>
        !kindOn ? NotThisTypeWords
        : supervision ? SupervisionWords
        : state == ShiftState.Removed ? RemovedWords
        : !staffed ? NeedsWorkerWords
        : notGoing ? NotGoingWords
        : state == ShiftState.Approved ? ApprovedWords
        : (start.Date > today) ? BeforeTheDayWords
        : null;

    /// <summary>Why times on this shift cannot be put right on the day, or <see langword="null"/>.</summary>
    public static string? CorrectTimesWhy(bool kindOn, bool supervision, ShiftState state, bool staffed, bool notGoing,
        DateTime start, DateTime today) =>
        !kindOn ? NotThisTypeWords
        : supervision ? SupervisionWords
        : state == ShiftState.Removed ? RemovedWords
        : !staffed ? NeedsWorkerWords
        : notGoing ? NotGoingWords
        : state == ShiftState.Approved ? ApprovedWords
        : (start.Date != today) ? NotTheDayWords
        : null;

    /// <summary>
    /// Whether these are usable times for the shift they put right, and the sentence when not:
    /// the finish after the start, inside what was booked, and not the booked times themselves.
    /// </summary>
    public static string? TimesProblem(DateTime start, DateTime end, DateTime bookedStart, DateTime bookedEnd)
    {
        // Checked first, so a zero-length or reversed span gets this message even when it also
        // lies outside the booking.
        if (end <= start) return "The finish must be after the start.";
        // A correction may only shorten or shift within the booking; making it longer needs a
        // manager.
        if (start < bookedStart || end > bookedEnd)
            return $"Pick times inside the time booked, {SeriesRules.Clock(bookedStart)} to {SeriesRules.Clock(bookedEnd)}. To make it longer, ask a manager to extend or edit it.";
        // Unchanged times are refused so the history records no empty correction.
        if (start == bookedStart && end == bookedEnd) return "Those are the times it already has.";
        return null;
    }

    /// <summary>
    /// The part of a planned visit that falls inside the times a shift was changed to, or
    /// <see langword="null"/> when nothing of it falls inside.
    /// </summary>
    public static (DateTime start, DateTime end)? Clip(
        DateTime visitStart, DateTime visitEnd, DateTime start, DateTime end)
    {
        // The later of the two starts and the earlier of the two ends: a 9:00 to 11:00 visit on a
        // shift changed to 10:00 to 12:00 keeps 10:00 to 11:00.
        DateTime clipStart = visitStart < start ? start : visitStart;
        DateTime clipEnd   = visitEnd   > end   ? end   : visitEnd;
        // A visit that only touches the edge, ending exactly at the new start, has nothing inside
        // and gives null.
        return clipEnd > clipStart ? (clipStart, clipEnd) : null;
    }

    /// <summary>How a not-gone-ahead event reads on the event history, with the reason when one
    /// was given.</summary>
    public static string NotGoneAheadHistory(string? reason) =>
        string.IsNullOrWhiteSpace(reason)
            ? "Did not go ahead: not paid or claimed"
            : "Did not go ahead: " + reason + " · not paid or claimed";

    /// <summary>How a time correction reads on the event history: the new times, the booked times
    /// and the reason.</summary>
    public static string TimesHistory(DateTime fromStart, DateTime fromEnd, DateTime start, DateTime end, string reason) =>
        $"Times corrected to {SeriesRules.Clock(start)} to {SeriesRules.Clock(end)} (booked {SeriesRules.Clock(fromStart)} to {SeriesRules.Clock(fromEnd)}): {reason}";
}
