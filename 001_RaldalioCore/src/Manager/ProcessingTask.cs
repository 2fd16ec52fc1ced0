/*
 * Defines a recurring task and moves its due date by a count of occurrences, using calendar
 * months, fixed day spans, or a weekday list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Manager
{
    public sealed record ProcessingTask(
        string Key, string Title, string What, string Cadence, string Opens, string Route,
        Func<DateTime, ProcessingPeriod, DateTime> DueFor, int StepDays,
        Func<DateTime, string> CycleKeyOf, int Months = 1, bool Derives = false,
        IReadOnlyList<DayOfWeek> Days = null, int PayWeek = 1, bool AutoMark = true)
    {
        public DateTime Step(DateTime due, int by)
        {
            // Zero StepDays marks a monthly task, shifting Months per step.
            if (StepDays == 0) return due.AddMonths(Months * by);

            IReadOnlyList<DayOfWeek> days = Days;
            int Offset(int j) => ((int)days[j] - (int)days[0] + 7) % 7;
            if (days == null || days.Count <= 1) return due.AddDays(StepDays * by);

            while (by != 0)
            {
                // A weekday not in Days gives -1, which is clamped so it counts as the first
                // listed day.
                var i = Math.Max(0, days.ToList().IndexOf(due.DayOfWeek));
                // Forward goes to the next listed day or wraps into the next cycle: with Days
                // [Mon, Thu] and StepDays 7, Mon moves +3 to Thu and Thu moves +4 to Mon.
                if (by > 0)
                    due = i < days.Count - 1
                        ? due.AddDays(Offset(i + 1) - Offset(i))
                        : due.AddDays(StepDays - Offset(i));
                else
                    due = i > 0
                        ? due.AddDays(Offset(i - 1) - Offset(i))
                        : due.AddDays(Offset(days.Count - 1) - StepDays);
                by -= Math.Sign(by);
            }
            return due;
        }
    }
}
