/*
 * Holds where one task stands in its schedule: next due date and cycle key, days remaining, and
 * last completion.
 */
using System;

namespace Raldalio.Core.Manager
{
    public sealed record ProcessingRunState(ProcessingTask Task, DateTime NextDue, string NextCycleKey, int DueInDays,
        DateTime? LastDoneOn, int? LastDoneBy)
    {
        public bool Overdue => DueInDays < 0;
        public bool DueToday => DueInDays == 0;
    }
}
