namespace Raldalio.Core.Funding;

/// <summary>
/// Pure matching of agency invoice lines against the roster. Rules, in pass order:
///   • exact start+end               → Same         (verify)
///   • same day, overlap &gt; 0         → TimesDiffer  (verify — review the diff)
///   • same day, nearest start        → TimesDiffer
///   • adjacent day, closest duration, then closest start time → DifferentDay (verify)
///   • none                           → NotOnRoster  (manual)
/// Roster shifts not claimed by any invoice line and inside the range come out as
/// RosteredNotInvoiced, or as PossibleDuplicate when another roster shift has the
/// same start and end. Each roster shift is claimed at most once.
/// <para>
/// Each pass handles the still unmatched invoice lines in order of their start.
/// </para>
/// </summary>
public static class AgencyRosterMatcher
{
    public static AgencyMatch Match(
        IReadOnlyList<AgencyInvoiceLine> lines,
        IReadOnlyList<AgencyRosterShift> shifts,
        DateTime from, DateTime to)
    {
        // Shifts already invoiced are never offered to any pass. Sorting by start means ties in
        // the stable OrderBy calls below fall to the earlier shift.
        var roster = shifts.Where(s => s.InvoicedBy == null).OrderBy(s => s.Start).ToList();
        // Every pass checks and fills this set, so a shift claimed in an earlier pass is never
        // reused later.
        var used = new HashSet<string>(StringComparer.Ordinal);   // shift keys already claimed
        var rows = new AgencyMatchRow[lines.Count];

        // 1) overlap pass
        foreach (var (line, i) in lines.Select((l, i) => (l, i)).OrderBy(x => x.l.Start))
        {
            // The largest overlap wins, and ties go to the nearest start. A 9:00–17:00 line
            // against shifts 13:00–21:00 and 8:00–12:00 takes the first (4h against 3h).
            var s = roster
                .Where(s => !used.Contains(s.Key) && s.Start.Date == line.Start.Date && Overlap(line, s) > TimeSpan.Zero)
                .OrderByDescending(s => Overlap(line, s))
                .ThenBy(s => Gap(line, s))
                .FirstOrDefault();
            // Leaving rows[i] null hands the line to the next pass.
            if (s == null) continue;
            used.Add(s.Key);
            rows[i] = new(Same(line, s) ? AgencyLineState.Matched : AgencyLineState.TimesDiffer, line, s);
        }

        // 2) same-day nearest
        foreach (var (line, i) in lines.Select((l, i) => (l, i)).Where(x => rows[x.i] == null).OrderBy(x => x.l.Start))
        {
            var s = roster
                .Where(s => !used.Contains(s.Key) && s.Start.Date == line.Start.Date)
                .OrderBy(s => Gap(line, s))
                .FirstOrDefault();
            if (s == null) continue;
            used.Add(s.Key);
            rows[i] = new(AgencyLineState.TimesDiffer, line, s);
        }

        // 3) adjacent-day: closest duration, then closest start time
        foreach (var (line, i) in lines.Select((l, i) => (l, i)).Where(x => rows[x.i] == null).OrderBy(x => x.l.Start))
        {
            // Only shifts exactly one calendar day away qualify, judged by date with the time
            // dropped. A line of 8h against a shift of 7.5h scores 30 minutes on duration.
            var s = roster
                .Where(s => !used.Contains(s.Key) && Math.Abs((s.Start.Date - line.Start.Date).TotalDays) == 1)
                .OrderBy(s => Math.Abs((s.End - s.Start - (line.End - line.Start)).TotalMinutes))
                .ThenBy(s => Math.Abs((s.Start.TimeOfDay - line.Start.TimeOfDay).TotalMinutes))
                .FirstOrDefault();
            if (s == null) continue;
            used.Add(s.Key);
            rows[i] = new(AgencyLineState.DifferentDay, line, s);
        }

        // Rows keep the input order of lines, not the start order used in the passes.
        var result = lines.Select((line, i) => rows[i] ?? new AgencyMatchRow(AgencyLineState.NotOnRoster, line, null)).ToList();

        // 4) leftover roster shifts inside the range = on the roster, not charged
        var missed = new List<AgencyMatchRow>();
        // The from/to range only limits the leftover list. Matching above ignores it, and both
        // ends are inclusive by date.
        foreach (var s in roster.Where(s => !used.Contains(s.Key) &&
                                            s.Start.Date >= from.Date && s.Start.Date <= to.Date))
        {
            // possible duplicate: another roster shift with the same start and end
            // under a different key
            var twin = roster
                .Where(o => o.Key != s.Key && o.Start == s.Start && o.End == s.End)
                .OrderByDescending(o => used.Contains(o.Key))
                .ThenBy(o => o.ShiftId ?? int.MaxValue)
                .ThenBy(o => o.Key, StringComparer.Ordinal)
                .FirstOrDefault();

            // Prefer the one claimed by an invoice; if neither, the earlier id.
            var twinIsClaimed = twin != null && (used.Contains(twin.Key) || Earlier(twin, s));

            // A leftover is flagged only when its twin was invoiced or sorts first under Earlier.
            // Otherwise the first copy of a pair is reported as not invoiced.
            missed.Add(twinIsClaimed
                ? new AgencyMatchRow(AgencyLineState.PossibleDuplicate, null, s, twin)
                : new AgencyMatchRow(AgencyLineState.RosteredNotInvoiced, null, s));
        }

        return new AgencyMatch(result, missed);
    }

    /// <summary>
    /// The tolerance is under one minute at each end, so a 59-second difference still counts as
    /// Same.
    /// </summary>
    public static bool Same(AgencyInvoiceLine line, AgencyRosterShift shift) =>
        Math.Abs((line.Start - shift.Start).TotalMinutes) < 1 &&
        Math.Abs((line.End - shift.End).TotalMinutes) < 1;

    /// <summary>
    /// Returns zero when the two intervals don't intersect or only touch.
    /// </summary>
    private static TimeSpan Overlap(AgencyInvoiceLine line, AgencyRosterShift s)
    {
        var a = line.Start > s.Start ? line.Start : s.Start;
        var b = line.End < s.End ? line.End : s.End;
        return b > a ? b - a : TimeSpan.Zero;
    }

    /// <summary>
    /// Compares start times only; end times play no part.
    /// </summary>
    private static double Gap(AgencyInvoiceLine line, AgencyRosterShift s) =>
        Math.Abs((line.Start - s.Start).TotalMinutes);

    /// <summary>Deterministic "which copy is the original" ordering: lower shift id,
    /// then key ordinal.</summary>
    private static bool Earlier(AgencyRosterShift a, AgencyRosterShift b) =>
        (a.ShiftId ?? int.MaxValue) == (b.ShiftId ?? int.MaxValue)
            ? string.CompareOrdinal(a.Key, b.Key) < 0
            : (a.ShiftId ?? int.MaxValue) < (b.ShiftId ?? int.MaxValue);
}
