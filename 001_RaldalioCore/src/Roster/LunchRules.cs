namespace Raldalio.Core.Roster;

/// <summary>When a working day needs a lunch booked, and how the lunch choice is described.</summary>
public static class LunchRules
{
    /// <summary>How long a lunch lasts.</summary>
    public static readonly TimeSpan Length = TimeSpan.FromMinutes(30);

    /// <summary>The lunch may go anywhere from 11:00.</summary>
    public static readonly TimeSpan WindowStart = TimeSpan.FromHours(11);

    /// <summary>The lunch may go anywhere until 14:00.</summary>
    public static readonly TimeSpan WindowEnd = TimeSpan.FromHours(14);

    /// <summary>Does the day need a lunch booked? No lunch booked on the day, and the shifts leave no free lunch-length gap inside the window.</summary>
    public static bool NeedsBooking(
        DateTime day,
        IEnumerable<(DateTime Start, DateTime End)> shifts,
        IEnumerable<(DateTime Start, DateTime End)> lunches)
    {
        var from = day.Date + WindowStart;
        var to = day.Date + WindowEnd;
        // Any lunch overlapping the calendar day counts, even one outside the window.
        if (lunches.Any(l => l.Start < day.Date.AddDays(1) && l.End > day.Date)) return false;
        var inWindow = shifts.Where(s => s.Start < to && s.End > from).OrderBy(s => s.Start).ToList();
        // A day with no shift inside the window needs no lunch.
        if (inWindow.Count == 0) return false;
        var cursor = from;
        foreach (var s in inWindow)
        {
            // A gap of at least the lunch length before this shift is free room, so no booking is
            // needed.
            if (s.Start - cursor >= Length) return false;
            // The cursor only moves forward, so a shift nested in an earlier one leaves it where
            // it is.
            if (s.End > cursor) cursor = s.End;
        }
        // The tail after the last shift is checked too. Shifts up to 13:40 leave 20 minutes, so a
        // booking is needed.
        return to - cursor < Length;
    }

    /// <summary>Where the lunch is suggested: from noon, for its length.</summary>
    public static (DateTime Start, DateTime End) Suggested(DateTime day) =>
        (day.Date.AddHours(12), day.Date.AddHours(12) + Length);

    /// <summary>Which way the lunch was taken, said in plain words.</summary>
    public static string Words(LunchChoice? choice) => choice switch
    {
        LunchChoice.WithClient => "With the client",
        LunchChoice.OwnBreak => "Own break",
        _ => "Not chosen"
    };

    /// <summary>Whether the lunch is paid: with the client it is, an own break is not.</summary>
    public static string PayWords(LunchChoice? choice) => choice switch
    {
        LunchChoice.WithClient => "Paid",
        LunchChoice.OwnBreak => "Unpaid",
        _ => null
    };
}
