namespace Raldalio.Core.Enums
{
    /// <summary>
    /// Defines how a support plan item repeats over time.
    /// </summary>
    public enum RecurrenceType
    {
        /// <summary>Repeats every day.</summary>
        Daily = 1,
        /// <summary>Repeats on a specific day of the week.</summary>
        Weekly = 2,
        /// <summary>Repeats every two weeks on a specific day.</summary>
        BiWeekly = 3,
        /// <summary>Repeats on a specific date each month.</summary>
        MonthlyByDate = 4,
        /// <summary>Repeats on a specific weekday within a month (e.g. second Wednesday).</summary>
        MonthlyByDay = 5,
        /// <summary>Repeats on a specific date each year.</summary>
        Yearly = 6
    }

    /// <summary>
    /// Which week of the month a monthly-by-day item falls in.
    /// </summary>
    public enum WeekOfMonth
    {
        /// <summary>
        /// No member is 0, so default(WeekOfMonth) matches no name and has to be set explicitly.
        /// </summary>
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        /// <summary>
        /// There is no Fifth member; the value 5 is taken by Last.
        /// </summary>
        Last = 5
    }
}
