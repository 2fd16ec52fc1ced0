using System.Globalization;
using System.Linq;

namespace Raldalio.Core.Roster;

/// <summary>
/// How a shift that is running late is carried on past its booked finish, and the words that say so.
/// Extending a shift is editing its booking: the finish moves, and the check-out is asked for again
/// at the new finish.
/// </summary>
public static class ExtendRules
{
    /// <summary>How long past its booked finish a shift may be carried on.</summary>
    public const int MaxHoursPastEnd = 12;

    /// <summary>
    /// The most characters the extension's reason may hold.
    /// </summary>
    public const int ReasonMax = 300;

    /// <summary>"Extend…": the act's label.</summary>
    public const string ActLabel = "Extend…";

    /// <summary>Why a shift that has not begun cannot be extended.</summary>
    public const string NotStartedWords = "It has not started: change its finish in Edit";

    /// <summary>
    /// Shown from midnight two days after the finish's date, as WindowWhy decides.
    /// </summary>
    public const string TooLongAgoWords = "It finished too long ago: what happened is decided at review";
    public const string NeedsWorkerWords = "An open shift has nobody to extend it for";

    /// <summary>The reason the record keeps.</summary>
    public const string ReasonNeededWords = "Say why it is extended.";

    /// <summary>
    /// Any new finish at or before now gets this, even one after the booked finish.
    /// </summary>
    public const string PastWords = "That time has passed. A finish in the past is decided at Variance review, from what happened.";

    /// <summary>Why a worker does not extend their own shift.</summary>
    public const string OwnWords = "Your own shift is extended by your manager.";

    /// <summary>The sentence a manager confirms when the worker had already checked out.</summary>
    public const string ReopensWords = "They had checked out. Their check-out is set aside and the phone asks them to check out again when they leave.";

    /// <summary>The minutes the quick picks add to their base: +30, +60 and +120.</summary>
    public static IReadOnlyList<int> QuickMinutes { get; } = [30, 60, 120];

    /// <summary>
    /// Why an extension cannot stand for this shift at this time: before the start the act does not
    /// exist, and from the second day after the finish's date it is decided at review.
    /// </summary>
    public static string WindowWhy(DateTime start, DateTime end, DateTime now)
    {
        if (now < start) return NotStartedWords;
        // Counted from the finish's date, not its time: a finish at 23:00 Monday may be extended
        // until midnight Wednesday.
        if (now >= end.Date.AddDays(2)) return TooLongAgoWords;
        return null;
    }

    /// <summary>
    /// Where the quick picks count from: now, or the booked finish when that is still ahead, rounded
    /// up to the next five minutes.
    /// </summary>
    public static DateTime PickBase(DateTime now, DateTime end)
    {
        // The later of now and the booked finish, so a pick never lands before either.
        var from = now > end ? now : end;
        // Any seconds or milliseconds push a minute that is already on five to the next one:
        // 10:45:10 gives 10:50, and 10:47 gives 10:50.
        var drift = from.Minute % 5 == 0 && from.Second == 0 && from.Millisecond == 0 ? 0 : 5 - from.Minute % 5;
        // Seconds are dropped before the drift is added, keeping the clock's Kind.
        return new DateTime(from.Year, from.Month, from.Day, from.Hour, from.Minute, 0, from.Kind).AddMinutes(drift);
    }

    /// <summary>
    /// The rows the Extend sheet offers: +30, +60 and +120 off the pick base, each with the words the
    /// row reads.
    /// </summary>
    public static IReadOnlyList<(DateTime At, string Words)> QuickPicks(DateTime now, DateTime end)
    {
        var from = PickBase(now, end);
        // Picks under an hour read in minutes, the rest in whole hours: "+2 h · 12:30 pm".
        return QuickMinutes.Select(m => (from.AddMinutes(m), (m < 60 ? "+" + m + " min" : "+" + (m / 60) + " h") + " · " + SeriesRules.Clock(from.AddMinutes(m)))).ToList();
    }

    /// <summary>Why a finish will not stand, or null when it will.</summary>
    public static string EndProblem(DateTime newEnd, DateTime end, DateTime now)
    {
        // Checked first, so a past time never gets the earlier-finish or too-long wording.
        if (newEnd <= now) return PastWords;
        if (newEnd <= end) return "Pick a time after its booked finish, " + SeriesRules.Clock(end) + ". To finish it earlier, use Edit.";
        // Exactly 12 hours past the booked finish still stands.
        if (newEnd > end.AddHours(MaxHoursPastEnd)) return $"An extension is at most {MaxHoursPastEnd} hours past its booked finish. Book a new shift for the rest.";
        return null;
    }

    /// <summary>The custom hh:mm the Extend sheet offers, on the day of the booked finish, or the next day when that is not after it.</summary>
    public static DateTime EndFromClock(TimeSpan clock, DateTime end)
    {
        // Seconds and days of the clock are dropped; a clock equal to the finish moves to the next
        // day.
        var onEnd = end.Date + new TimeSpan(clock.Hours, clock.Minutes, 0);
        return onEnd > end ? onEnd : onEnd.AddDays(1);
    }

    /// <summary>The line the shift's history keeps.</summary>
    public static string HistoryWords(DateTime from, DateTime to, string reason, bool reopened) =>
        $"Extended to {When(to, from)} (booked to {SeriesRules.Clock(from)}): {reason}" + (reopened ? " · their check-out was set aside" : "");

    /// <summary>The words the worker's just-extended screen reads.</summary>
    public static string PhoneWords(DateTime to, bool checkOutAgain) =>
        "Extended to " + SeriesRules.Clock(to) + (checkOutAgain ? " · check out when you leave" : "");

    /// <summary>The line a manager's extension leaves on the worker's phone.</summary>
    public static string NoticeLine(DateTime to, bool checkOutAgain) =>
        "Your shift is extended to " + SeriesRules.Clock(to) + "." + (checkOutAgain ? " Check out when you leave." : "");

    /// <summary>
    /// A finish carried past midnight names its day, so the line does not read as earlier than its
    /// booking.
    /// </summary>
    private static string When(DateTime to, DateTime from) =>
        to.Date == from.Date ? SeriesRules.Clock(to) : to.ToString("ddd", CultureInfo.InvariantCulture) + " " + SeriesRules.Clock(to);
}
