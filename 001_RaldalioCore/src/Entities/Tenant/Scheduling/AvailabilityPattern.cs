/*
 * Describes one user's recurring available or unavailable time window and decides whether a given
 * moment falls inside it. MatchesDateTime first rejects moments outside the pattern's date range
 * or daily time window, then dispatches on RecurrenceType to one private check for each recurrence
 * kind. DaysOfWeek holds comma-separated DayOfWeek names that SetDaysOfWeek writes and
 * GetDaysOfWeek parses back for the weekly check. GetDescription builds a readable summary from
 * the same fields. MatchesDateTime reads only the date range, time window and recurrence fields.
 */
using System;
using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Scheduling
{
    public class AvailabilityPattern
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public virtual Users.User User { get; set; }

        /// <summary>
        /// GetDescription labels every value other than Available as "Unavailable".
        /// </summary>
        public AvailabilityPatternType PatternType { get; set; }
        public AvailabilityPriority Priority { get; set; } = AvailabilityPriority.Medium;

        public string Reason { get; set; }
        public string Notes { get; set; }

        // Time range
        public TimeSpan StartTimeOfDay { get; set; }
        public TimeSpan EndTimeOfDay { get; set; }

        // Recurrence
        public RecurrenceType RecurrenceType { get; set; }
        public string DaysOfWeek { get; set; } // Comma-separated: "Monday,Wednesday,Friday"
        /// <summary>
        /// Daily and weekly matching take a remainder by this value, so it must be at least 1; 0
        /// throws DivideByZeroException there, though BiWeekly always uses 2 instead.
        /// </summary>
        public int Interval { get; set; } = 1; // Every X days/weeks/months

        // Specific day recurrence (for monthly/yearly)
        public int? DayOfMonth { get; set; }
        /// <summary>
        /// Last picks the final occurrence of DayOfWeekMonthly in the month, whether that is the
        /// fourth or the fifth.
        /// </summary>
        public WeekOfMonth? WeekOfMonth { get; set; } // First, Second, Third, Fourth, Last
        public DayOfWeek? DayOfWeekMonthly { get; set; } // For "First Monday of month"
        public int? MonthOfYear { get; set; } // For yearly (1-12)

        // Date range
        public DateTime PatternStartDate { get; set; }
        /// <summary>
        /// Inclusive: only dates after this value's date part are rejected.
        /// </summary>
        public DateTime? PatternEndDate { get; set; } // Null = indefinite

        public string PatternName { get; set; }

        public bool IsActive { get; set; } = true;

        // Audit
        public DateTime CreatedAt { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public Guid? ModifiedBy { get; set; }

        // Navigation
        public virtual ICollection<AvailabilityPatternException> Exceptions { get; set; } = new List<AvailabilityPatternException>();

        // Helper methods
        public DayOfWeek[] GetDaysOfWeek()
        {
            // A null or empty list gives an empty array, which makes every weekly or bi-weekly
            // check fail.
            if (string.IsNullOrEmpty(DaysOfWeek))
                return Array.Empty<DayOfWeek>();

            // Names are trimmed and parsed case-sensitively, so "Monday, Friday" gives [Monday,
            // Friday], while an unknown or lower-case name throws ArgumentException.
            return DaysOfWeek.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(d => Enum.Parse<DayOfWeek>(d.Trim()))
                .ToArray();
        }

        public void SetDaysOfWeek(DayOfWeek[] days)
        {
            // An empty array stores null rather than an empty string; a null argument throws
            // NullReferenceException on Length.
            DaysOfWeek = days.Length > 0 ? string.Join(",", days.Select(d => d.ToString())) : null;
        }

        public string GetDescription()
        {
            var patternDesc = PatternType == AvailabilityPatternType.Available ? "Available" : "Unavailable";
            // The hh\:mm format prints two-digit hours and minutes and drops any days component,
            // e.g. 9 h 30 min gives "09:30".
            var timeDesc = $"{StartTimeOfDay:hh\\:mm} - {EndTimeOfDay:hh\\:mm}";

            // Day lists are inserted raw and null fields print as nothing; e.g. Available, Daily,
            // Interval 3, 09:00 to 17:00 gives "Available every 3 days 09:00 - 17:00".
            var recurrenceDesc = RecurrenceType switch
            {
                RecurrenceType.Daily => Interval == 1 ? "daily" : $"every {Interval} days",
                RecurrenceType.Weekly => Interval == 1 ? $"on {DaysOfWeek}" : $"every {Interval} weeks on {DaysOfWeek}",
                RecurrenceType.BiWeekly => $"every 2 weeks on {DaysOfWeek}",
                RecurrenceType.MonthlyByDate => $"monthly on day {DayOfMonth}",
                RecurrenceType.MonthlyByDay => $"monthly on {WeekOfMonth} {DayOfWeekMonthly}",
                RecurrenceType.Yearly => $"yearly on {MonthOfYear}/{DayOfMonth}",
                _ => "custom schedule"
            };

            return $"{patternDesc} {recurrenceDesc} {timeDesc}";
        }

        public bool MatchesDateTime(DateTime dateTime)
        {
            var date = dateTime.Date;
            var timeOfDay = dateTime.TimeOfDay;

            // Date parts only, so the time of day stored in PatternStartDate and PatternEndDate
            // has no effect.
            if (date < PatternStartDate.Date)
                return false;

            if (PatternEndDate.HasValue && date > PatternEndDate.Value.Date)
                return false;

            // The window is half-open and lies within one day: a time equal to EndTimeOfDay fails,
            // and a window such as 22:00 to 06:00 can never match.
            if (timeOfDay < StartTimeOfDay || timeOfDay >= EndTimeOfDay)
                return false;

            // Recurrence kinds not listed here never match, although GetDescription calls them
            // "custom schedule".
            return RecurrenceType switch
            {
                RecurrenceType.Daily => CheckDailyMatch(dateTime),
                RecurrenceType.Weekly or RecurrenceType.BiWeekly => CheckWeeklyMatch(dateTime),
                RecurrenceType.MonthlyByDate => CheckMonthlyByDateMatch(dateTime),
                RecurrenceType.MonthlyByDay => CheckMonthlyByDayMatch(dateTime),
                RecurrenceType.Yearly => CheckYearlyMatch(dateTime),
                _ => false
            };
        }

        private bool CheckDailyMatch(DateTime dateTime)
        {
            // Never negative, because earlier dates were already rejected; with Interval 3 the
            // start date matches, the day after does not, and three days later matches again.
            var daysSinceStart = (dateTime.Date - PatternStartDate.Date).Days;
            return daysSinceStart % Interval == 0;
        }

        private bool CheckWeeklyMatch(DateTime dateTime)
        {
            var daysOfWeek = GetDaysOfWeek();
            if (daysOfWeek.Length == 0 || !daysOfWeek.Contains(dateTime.DayOfWeek))
                return false;

            // Weeks are counted in whole 7-day blocks from the start date, not by calendar week;
            // for a bi-weekly Monday pattern starting on a Wednesday, Mondays 5 and 19 days later
            // match but 12 days later does not.
            var weeksSinceStart = (dateTime.Date - PatternStartDate.Date).Days / 7;
            // BiWeekly is fixed at 2 and ignores Interval.
            var intervalWeeks = RecurrenceType == RecurrenceType.BiWeekly ? 2 : Interval;
            return weeksSinceStart % intervalWeeks == 0;
        }

        private bool CheckMonthlyByDateMatch(DateTime dateTime)
        {
            if (!DayOfMonth.HasValue) return false;
            
            // No interval applies, so every month with that day number matches.
            return dateTime.Day == DayOfMonth.Value;
        }

        private bool CheckMonthlyByDayMatch(DateTime dateTime)
        {
            if (!WeekOfMonth.HasValue || !DayOfWeekMonthly.HasValue)
                return false;

            if (dateTime.DayOfWeek != DayOfWeekMonthly.Value)
                return false;

            // Get all occurrences of this day of week in the month
            var daysInMonth = DateTime.DaysInMonth(dateTime.Year, dateTime.Month);
            
            // Lists each date in the month that falls on the requested weekday, which gives four
            // or five dates.
            var occurrences = Enumerable.Range(1, daysInMonth)
                .Select(day => new DateTime(dateTime.Year, dateTime.Month, day))
                .Where(d => d.DayOfWeek == DayOfWeekMonthly.Value)
                .ToList();

            // Zero-based rank of the date among those weekdays, e.g. the third Tuesday of a month
            // gives 2.
            var occurrenceIndex = occurrences.IndexOf(dateTime.Date);
            if (occurrenceIndex == -1)
                return false;
            
            // In a month with exactly four such weekdays, the fourth one matches both Fourth and
            // Last; in a five-week month the fifth matches only Last.
            return WeekOfMonth switch
            {
                Enums.WeekOfMonth.First => occurrenceIndex == 0,
                Enums.WeekOfMonth.Second => occurrenceIndex == 1,
                Enums.WeekOfMonth.Third => occurrenceIndex == 2,
                Enums.WeekOfMonth.Fourth => occurrenceIndex == 3,
                Enums.WeekOfMonth.Last => occurrenceIndex == occurrences.Count - 1,
                _ => false
            };
        }

        private bool CheckYearlyMatch(DateTime dateTime)
        {
            if (!MonthOfYear.HasValue || !DayOfMonth.HasValue)
                return false;

            // Exact month and day, so a 29 February pattern matches only in leap years; Interval
            // is ignored.
            return dateTime.Month == MonthOfYear.Value && dateTime.Day == DayOfMonth.Value;
        }
    }
}
