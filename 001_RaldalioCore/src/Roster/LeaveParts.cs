using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Roster;

/// <summary>
/// Works out how a shift is labelled by the leave that overlaps it. Name is the leave that
/// names the shift; UnpaidFrom is where unpaid leave begins within the shift (the shift's start
/// when it is unpaid throughout), null when no unpaid leave overlaps; UnpaidName is that unpaid
/// leave's name. Returns null when no leave overlaps the shift.
/// </summary>
public static class LeaveParts
{
    public sealed record Piece(string Name, bool Paid, DateTime Start, DateTime End);

    public sealed record Split(string Name, DateTime? UnpaidFrom, string UnpaidName)
    {
        /// <summary>
        /// A null UnpaidFrom compares false, so a split with no unpaid leave is never wholly
        /// unpaid; unpaid time starting exactly at the shift's start counts as wholly unpaid.
        /// </summary>
        public bool WhollyUnpaid(DateTime shiftStart) => UnpaidFrom <= shiftStart;
    }

    public static Split? Of(DateTime start, DateTime end, IEnumerable<Piece> pieces)
    {
        // Half-open overlap: leave ending exactly when the shift starts, or starting when it ends,
        // is ignored.
        var overlapping = pieces.Where(p => p.Start < end && start < p.End).ToList();
        if (overlapping.Count == 0) return null;
        var firstUnpaid = overlapping.Where(p => !p.Paid).OrderBy(p => p.Start).FirstOrDefault();
        if (firstUnpaid == null)
        {
            // All paid: a leave already running at the shift's start names it, otherwise the
            // earliest one to begin.
            var lead = overlapping.OrderBy(p => p.Start <= start ? 0 : 1).ThenBy(p => p.Start).First();
            return new Split(lead.Name, null, null);
        }
        // Unpaid time is clamped to the shift's start, never the earlier leave start.
        if (firstUnpaid.Start <= start) return new Split(firstUnpaid.Name, start, firstUnpaid.Name); // unpaid from the first second
        var unpaidFrom = firstUnpaid.Start;
        // A paid leave beginning before the unpaid one names the shift, preferring one already
        // running at the shift's start; without one the shift counts as unpaid throughout.
        var paidClean = overlapping.Where(p => p.Paid && p.Start < unpaidFrom)
            .OrderBy(p => p.Start <= start ? 0 : 1).ThenBy(p => p.Start)
            .FirstOrDefault();
        // Paid leave starting at or after the unpaid one is skipped, so for a 09:00 shift with
        // unpaid leave from 12:00 and paid from 13:00, the unpaid leave names it and UnpaidFrom is
        // 09:00.
        return paidClean == null
            ? new Split(firstUnpaid.Name, start, firstUnpaid.Name)
            : new Split(paidClean.Name, unpaidFrom, firstUnpaid.Name);
    }
}
