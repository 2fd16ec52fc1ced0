using Raldalio.Core.Enums;

namespace Raldalio.Core.Plan;

/// <summary>
/// How a routine is written down when seeding one, and how what somebody wrote
/// is read back.
/// </summary>
/// <remarks>
/// Stored names are the names already written, so a file worked on earlier is
/// already in the form this enum reads. Display text is not a stored value,
/// and accepting it here would give common words two meanings.
/// </remarks>
public static class PlanRoutineVocabulary
{
    /// <summary>
    /// Each priority, the name it is stored under, and what it means.
    /// </summary>
    public static readonly IReadOnlyList<(
        MyPlanRoutinePriority Value, string Stored, string Meaning)> Priorities =
    [
        (MyPlanRoutinePriority.MustDo, "Must do",
            "Critical. Every miss tells the client's team leader straight away, with a pop-up."),
        (MyPlanRoutinePriority.ShouldDo, "Standard",
            "Told only when it slips past the gauge set on the routine."),
    ];

    /// <summary>
    /// Only Stored and the enum name are matched when reading back. Window is display text and is
    /// never matched. Night runs across midnight.
    /// </summary>
    public static readonly IReadOnlyList<(
        MyPlanPreferredTime Value, string Stored, string Window)> Whens =
    [
        (MyPlanPreferredTime.EarlyMorning, "Early morning", "6am – 8am"),
        (MyPlanPreferredTime.Morning, "Morning", "8am – 12pm"),
        (MyPlanPreferredTime.Midday, "Midday", "12pm – 2pm"),
        (MyPlanPreferredTime.Afternoon, "Afternoon", "2pm – 5pm"),
        (MyPlanPreferredTime.Evening, "Evening", "5pm – 9pm"),
        (MyPlanPreferredTime.Night, "Night", "9pm – 6am"),
        (MyPlanPreferredTime.AsNeeded, "As needed", "No set time"),
    ];

    /// <summary>
    /// The days a routine is done on, one name per day. Named day sets are
    /// <see cref="DayGroups"/>.
    /// </summary>
    public static readonly IReadOnlyList<(MyPlanDaysOfWeek Value, string Stored)> Days =
    [
        (MyPlanDaysOfWeek.Monday, "Mon"),
        (MyPlanDaysOfWeek.Tuesday, "Tue"),
        (MyPlanDaysOfWeek.Wednesday, "Wed"),
        (MyPlanDaysOfWeek.Thursday, "Thu"),
        (MyPlanDaysOfWeek.Friday, "Fri"),
        (MyPlanDaysOfWeek.Saturday, "Sat"),
        (MyPlanDaysOfWeek.Sunday, "Sun"),
    ];

    /// <summary>
    /// Day sets whose name is not chosen from <see cref="Days"/>. Reading one
    /// back searches for its name before falling back to day by day.
    /// </summary>
    public static readonly IReadOnlyList<(MyPlanDaysOfWeek Value, string Stored)> DayGroups =
    [
        (MyPlanDaysOfWeek.Daily, "Daily"),
        (MyPlanDaysOfWeek.Weekdays, "Weekdays"),
        (MyPlanDaysOfWeek.Weekend, "Weekend"),
    ];

    /// <summary>
    /// Matched ignoring case and punctuation, and never on what a choice
    /// <i>means</i>: that reading is <see cref="PlanRoutineSemantics"/>'
    /// job, and reading it again here would give one string two answers.
    /// </summary>
    public static MyPlanRoutinePriority? Priority(string? text) =>
        Find(text, Priorities.Select(p => (p.Value, p.Stored))
            .Concat<(MyPlanRoutinePriority, string)>(
            [
                // Other spellings of the standard priority read back as it too.
                (MyPlanRoutinePriority.ShouldDo, "Should do"),
                (MyPlanRoutinePriority.ShouldDo, "Nice to have"),
            ]));

    /// <summary>
    /// Matching is on the collapsed stored name or enum name, so "early-morning" finds EarlyMorning
    /// and "6am – 8am" finds nothing.
    /// </summary>
    public static MyPlanPreferredTime? When(string? text) =>
        Find(text, Whens.Select(w => (w.Value, w.Stored)));

    /// <summary>
    /// The days a routine falls on, or none when the text names none.
    /// </summary>
    /// <remarks>
    /// A named day set is tried first, then "every day" or "each day", then
    /// each day's short name anywhere in the text.
    /// </remarks>
    public static MyPlanDaysOfWeek DaysFrom(string? text)
    {
        // Blank or null text yields None, not Daily.
        if (string.IsNullOrWhiteSpace(text))
        {
            return MyPlanDaysOfWeek.None;
        }

        var clean = text.Trim();

        // Groups are searched as substrings before single days, in list order. So "Weekend plus
        // Mon" returns Weekend alone, and any text containing "daily" returns Daily.
        foreach (var (value, name) in DayGroups)
        {
            if (clean.Contains(name, StringComparison.OrdinalIgnoreCase))
            {
                return value;
            }
        }

        // "Every day" and "each day" name the whole week.
        if (clean.Contains("every day", StringComparison.OrdinalIgnoreCase) ||
            clean.Contains("each day", StringComparison.OrdinalIgnoreCase))
        {
            return MyPlanDaysOfWeek.Daily;
        }

        // Day names also match as substrings, so "Monday" is found through "Mon".
        var result = MyPlanDaysOfWeek.None;
        foreach (var (value, name) in Days)
        {
            if (clean.Contains(name, StringComparison.OrdinalIgnoreCase))
            {
                // Days accumulate as flags: "Mon and Wed" gives Monday | Wednesday.
                result |= value;
            }
        }

        // None here means no day name appeared anywhere in the text.
        return result;
    }

    /// <summary>
    /// The option whose spelling - or whose own name - the text matches once
    /// both are stripped to their letters and digits.
    /// </summary>
    /// <remarks>
    /// Stripping rather than trimming is what lets "Early morning",
    /// "early-morning" and "EarlyMorning" all mean the same option.
    /// </remarks>
    private static TValue? Find<TValue>(string? text, IEnumerable<(TValue Value, string Label)> options)
        where TValue : struct, Enum
    {
        // Blank text reads as no choice rather than the first option.
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var needle = Collapse(text);
        foreach (var (value, label) in options)
        {
            // The first matching option in sequence order wins. Priority's extra spellings come
            // after the stored names, so they never shadow them.
            if (Collapse(label) == needle || Collapse(value.ToString()) == needle)
            {
                return value;
            }
        }

        return null;
    }

    /// <summary>
    /// Lowercases with the invariant culture and drops everything but letters and digits. "Early
    /// morning" and "EarlyMorning" both become "earlymorning".
    /// </summary>
    private static string Collapse(string text) =>
        new(text.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
}
