namespace Raldalio.Core.Roster;

/// <summary>
/// Leave added in the roster grid by the employer by hand. Deleting it takes the approval back
/// and says so on the timeline.
/// </summary>
public static class LeaveByHandRules
{
    /// <summary>What leave added by hand is called, in sentence case to begin a line.</summary>
    public const string Words = "Added by hand";

    /// <summary>A day, the most that can be added at a time.</summary>
    public const int MaxHours = 24;

    /// <summary>
    /// The words it keeps: a reason she typed is kept after "Added by hand:", cut to 500 characters.
    /// </summary>
    public static string NoteOf(string? why)
    {
        // A reason that is only spaces trims to empty and leaves just the plain words, with no
        // trailing colon.
        var why2 = why?.Trim();
        var note = string.IsNullOrEmpty(why2) ? Words : Words + ": " + why2;
        // The cut counts the "Added by hand: " prefix, so the typed reason itself keeps at most
        // 485 characters.
        return note.Length <= 500 ? note : note[..500];
    }

    /// <summary>What is wrong with a day of leave, or <c>null</c> if it may be added.</summary>
    /// <param name="lockedTo">Payroll has run through this, so no time is taken from a pay period closed.</param>
    public static string? Problem(DateTime start, DateTime end, DateTime windowStart, DateTime windowEnd,
        DateTime? lockedTo, bool holidayIsHoliday, bool ownLeave, bool shift)
    {
        // A zero-length span is refused here, as well as one that runs backwards.
        if (end <= start) return "The finish must be after the start.";
        // Exactly 24 hours passes; anything longer must be split into separate days.
        if ((end - start).TotalHours > MaxHours) return "Add one day at a time.";
        // The end may reach midnight after the last day of the window, so a leave ending at 00:00
        // the next day still fits.
        if (start.Date < windowStart.Date || end > windowEnd.Date.AddDays(1))
            return $"Pick a day inside the leave, {Day(windowStart)} to {Day(windowEnd)}.";
        // A start that falls exactly at the locked moment is refused too, as that time is already
        // paid.
        if (lockedTo is { } locked && start <= locked)
            return "That day is in a pay period payroll has closed. Ask payroll to correct it in the pay run.";
        // The checks run in a fixed order and only the first problem found is reported, so a
        // closed pay period shows before a holiday or a clash.
        if (holidayIsHoliday) return "That day is a public holiday, which is the holiday taken, not leave.";
        if (ownLeave) return "They already have leave at that time.";
        if (shift) return "They have a shift on the roster at that time. The leave takes the shifts on the roster itself.";
        return null;
    }

    /// <summary>What the timeline says about who added it and when.</summary>
    public static string AddedWords(string? by, DateTime at) =>
        (string.IsNullOrWhiteSpace(by) ? Words : "Added by " + by.Trim()) + " on " + Day(at);

    /// <summary>What the timeline says, one line to lay out, with the tone to show it in.</summary>
    public static (string Note, string Tone) TimelineLine(string kind, string span)
    {
        // An empty or blank span leaves the line without a colon and trailing text.
        var dashed = string.IsNullOrWhiteSpace(span) ? "" : ": " + span;
        return kind switch
        {
            "Leave added by hand" => ("added leave by hand" + dashed, "done"),
            "Leave added by hand removed" => ("removed leave added by hand" + dashed, "stop"),
            "Leave by hand replaced by a shift" => ("Leave added by hand replaced by the rostered shift" + dashed, ""),
            _ => (kind.ToLowerInvariant(), ""),
        };
    }

    /// <summary>
    /// Short weekday form, for example "Mon 3 Mar", in the New Zealand culture.
    /// </summary>
    private static string Day(DateTime d) => d.ToString("ddd d MMM", NzCulture.Nz);
}
