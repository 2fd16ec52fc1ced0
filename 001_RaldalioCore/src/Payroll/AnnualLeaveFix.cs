namespace Raldalio.Core.Payroll;

/// <summary>
/// Puts a holiday right when it overlaps the annual leave on the worker's Nexus
/// roster that should pay for it: the leave is cut back from the end of the
/// period or wholly paid away, and the working day keeps its pay.
/// </summary>
/// <remarks>
/// Server twin: fix_AnnualLeaveOnHolidays in Fixes. The SQL fills the step's
/// output tables and the Nexus mirror does the writing; the allocation below is
/// the whole rule, and the two are kept identical by hand.
/// </remarks>
public static class AnnualLeaveFix
{
    private const int QuarterMinutes = 15;       // time is kept in quarters of an hour

    /// <summary>
    /// Fills the outputs for one person. `read` is the whole holiday-relative
    /// conflict read; the annual leave in the pay period and everything else
    /// that touched the calendar come out of it.
    /// </summary>
    public static void Apply(IReadOnlyList<FixAppointment> leave,
        IReadOnlyList<LeaveCalcAppointment> read,
        DateTime from, DateTime to,
        bool salaried, double earnedOpening, double accruedTaken,
        int unpaidTypeId,
        List<int> updatedAppointmentIds, List<FixSplit> splits)
    {
        // No leave in the period means nothing to trim and no outputs are written.
        if (leave.Count == 0) return;

        // Annual leave inside the period is the leave being sized; annual leave outside it counts
        // only as "other" for the week checks.
        var others = read.Where(a => !(a.TypeFlags.HasFlag(LeaveAdjustmentRules.SubAppointmentType.AnnualLeave)
            && a.Start >= from && a.End <= to)).ToList();
        var otherPaid = others.Where(a => a.TypeFlags.HasFlag(LeaveAdjustmentRules.SubAppointmentType.Payable)
            && !a.TypeFlags.HasFlag(LeaveAdjustmentRules.SubAppointmentType.UnpaidLeave))
            .Select(a => (a.Start, a.Duration.TotalHours)).ToList();
        var otherLeave = others.Where(a => a.TypeFlags.HasFlag(LeaveAdjustmentRules.SubAppointmentType.AnnualLeave))
            .Select(a => a.Start).ToList();

        // Each entry counts at least one quarter, so a short entry can still be kept or cut;
        // leftover minutes below a quarter are dropped from the count.
        var quarters = leave.Select(a => Math.Max(1, (int)Math.Floor((a.End - a.Start).TotalMinutes / QuarterMinutes))).ToList();
        var count = quarters.Sum();

        // Bisect for the most leave that still balances its own week on the
        // opening balances - monotone in how much is kept - then back it off
        // past a gap the balance only settles after several weeks.
        bool FitsWith(int kept)
        {
            var hours = new List<double>(leave.Count);
            for (var i = 0; i < leave.Count; i++)
            {
                // Kept quarters fill entries in list order; kept goes negative once spent and
                // later entries get zero.
                var q = Math.Min(quarters[i], Math.Max(0, kept));
                // A fully kept entry uses its exact hours so sub-quarter remainders are not lost.
                hours.Add(q == quarters[i] ? (leave[i].End - leave[i].Start).TotalHours : q * QuarterMinutes / 60d);
                kept -= quarters[i];
            }
            var paid = leave.Select((a, i) => (a.Start, hours[i]))
                .Where(l => l.Item2 > 0).ToList();
            double Spent(DateTime monday) => otherPaid.Where(p => p.Item1 >= monday && p.Item1 < monday.AddDays(7)).Sum(p => p.Item2)
                + leave.Select((a, i) => (a, i)).Where(x => x.a.TypeFlags.HasFlag(LeaveAdjustmentRules.SubAppointmentType.Payable)
                    && x.a.Start >= monday && x.a.Start < monday.AddDays(7)).Sum(x => hours[x.i]);
            bool Touched(DateTime monday) => otherLeave.Any(s => s >= monday && s < monday.AddDays(7))
                || paid.Any(l => l.Item1 >= monday && l.Item1 < monday.AddDays(7));

            var spent = Math.Round(AnnualLeaveWeek.Spent(paid, Spent, Touched, salaried), 3);
            // Leave worth nothing against the balance always fits.
            if (spent <= 0) return true;
            var usedEarned = Math.Min(earnedOpening, spent);
            var usedAccrued = Math.Min(accruedTaken, spent - usedEarned);
            // Fits only when the opening earned balance plus accrued taken covers the weeks spent.
            return spent - (usedEarned + usedAccrued) <= 0;
        }

        int Search()
        {
            int lo = 0, hi = count;
            while (lo < hi)
            {
                // Rounding up keeps mid above lo, so the loop ends when lo equals hi.
                var mid = (lo + hi + 1) / 2;
                if (FitsWith(mid)) lo = mid; else hi = mid - 1;
            }
            // Walks down from the bisected value because a later multi-week effect can make a
            // larger value fail where the search assumed it fits.
            for (; lo > 0 && !FitsWith(lo); lo--) { }
            return lo;
        }

        var keptQuarters = Search();
        // Keeping every quarter means no change, so both output lists are left untouched.
        if (keptQuarters == count) return;

        // Hand the kept quarters out strictly in order, so a clipped or cut out
        // entry is always the trailing one.
        var remaining = keptQuarters;
        for (var i = 0; i < leave.Count; i++)
        {
            var a = leave[i];
            var keptHere = Math.Min(quarters[i], Math.Max(0, remaining));
            remaining -= quarters[i];
            // Fully kept entries are left as they are.
            if (keptHere == quarters[i]) continue;
            if (keptHere == 0)
            {
                // Entirely unkept leave is retyped to unpaid rather than removed.
                a.AppointmentTypeId = unpaidTypeId;
                updatedAppointmentIds.Add(a.Id);
                continue;
            }
            // The leave is cut back, not cancelled: the tail becomes unpaid
            // leave and shows on that day's timesheet.
            var cut = a.Start.AddMinutes(keptHere * QuarterMinutes);
            splits.Add(LeaveAdjustmentRules.SplitForPayroll(a, cut, a.End, unpaidTypeId));
            // The kept head ends at the cut; the split carries cut to the old end as unpaid.
            a.End = cut;
            // Added under the appointment's own id so the shortened end is written.
            updatedAppointmentIds.Add(a.Id);
        }
    }
}
