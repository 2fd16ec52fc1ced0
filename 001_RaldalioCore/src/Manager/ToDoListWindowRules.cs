namespace Raldalio.Core.Manager;

/// <summary>
/// The first day a task appears in the Team To-Do List: a set number of days before its deadline,
/// compared date to date.
/// </summary>
public static class ToDoListWindowRules
{
    /// <summary>
    /// The day a task enters the list: its deadline day less <paramref name="windowDays"/>, but no
    /// later than <paramref name="today"/>.
    /// </summary>
    public static DateTime EnteredOn(DateTime deadline, int windowDays, DateTime today)
    {
        // Only the dates are compared, so the times of day never matter. For example, a deadline
        // on the 20th with a 5-day window gives the 15th.
        var entered = deadline.Date.AddDays(-windowDays);
        // A day still ahead is clamped to today. With the 15th as the entry day and today the
        // 10th, the result is the 10th. A negative window moves the day past the deadline before
        // this clamp.
        return entered > today.Date ? today.Date : entered;
    }
}
