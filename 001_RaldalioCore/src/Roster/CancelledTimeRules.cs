using System.Globalization;

namespace Raldalio.Core.Roster;

/// <summary>
/// Rules for cancelled shifts: which are paid, which span of them is paid, and how much of
/// the day's other shifts falls inside that paid time.
/// </summary>
public static partial class CancelledTimeRules
{
    /// <summary>Whether a shift with this outcome is still paid for its time.</summary>
    public static bool PaysItsTime(VisitOutcome? o)
        => o is VisitOutcome.ClientNotHome or VisitOutcome.ClientRefused or VisitOutcome.EndedEarly
            or VisitOutcome.CancelledShortNotice;

    /// <summary>
    /// The paid span of a cancelled shift. A shift that ended early is paid only from its
    /// cut (never before its start) to its scheduled end; any other paying outcome is paid
    /// for the whole shift. <c>null</c> when nothing is paid.
    /// </summary>
    public static (DateTime From, DateTime To)? PaidCancelledTime(DayShift s)
    {
        // Outcomes outside the paying set, null included, yield no span, so such shifts never
        // enter PaidTimes.
        if (!PaysItsTime(s.Outcome)) return null;
        // An early end with no cut, or a cut at or after End, pays nothing; a cut before Start is
        // clamped to Start, so a 09:00–10:00 shift cut at 08:30 pays 09:00–10:00 and one cut at
        // 09:40 pays 09:40–10:00.
        var cut = s.Outcome == VisitOutcome.EndedEarly
            ? s.Cut is { } c && c < s.End ? (c > s.Start ? c : s.Start) : (DateTime?)null
            : s.Start;
        // Zero or negative shifts are dropped only for whole-shift outcomes; for EndedEarly, cut <
        // End already guarantees a span of positive length.
        return cut is null || (s.Outcome != VisitOutcome.EndedEarly && s.End <= s.Start) ? null : (cut.Value, s.End);
    }

    /// <summary>Whether this outcome means nobody went to the visit.</summary>
    public static bool NobodyWent(VisitOutcome? o)
        => o is >= VisitOutcome.CancelledWithNotice and <= VisitOutcome.NotDelivered;

    /// <summary>The paid spans of a day's shifts, keyed by shift.</summary>
    public static IReadOnlyList<PaidTime> PaidTimes(IEnumerable<DayShift> day)
        => day.Select(s => (s.Key, Span: PaidCancelledTime(s)))
            .Where(x => x.Span.HasValue)
            .Select(x => new PaidTime(x.Key, x.Span!.Value.From, x.Span.Value.To))
            .ToList();

    /// <summary>
    /// May a claim be offered for this cancelled entry at all? Not when the organisation
    /// itself cancelled it.
    /// </summary>
    public static bool ClaimsItsTime(VisitOutcome? outcome, ApptCancelledBy? by)
        => !ShiftRules.OrganisationCancelled(outcome, by);

    /// <summary>
    /// The paid spans of a day's shifts, leaving out shifts the organisation cancelled —
    /// the same test as <see cref="ClaimsItsTime"/>.
    /// </summary>
    public static IReadOnlyList<PaidTime> ClaimedTimes(IEnumerable<DayShift> day)
        => PaidTimes(day.Where(s => !ShiftRules.OrganisationCancelled(s.Outcome, s.By)));

    /// <summary>
    /// The minutes of <c>[from, to)</c> that fall inside another shift's paid span — the
    /// shift's own key excluded, and overlapping spans unioned.
    /// </summary>
    public static int MinutesInside(DateTime from, DateTime to,
        IReadOnlyList<PaidTime> paid, string? ownKey)
        => to <= from ? 0 : UnionMinutes(
            paid.Where(c => c.Key != ownKey)
                .Select(c => (InF: c.From > from ? c.From : from, InT: c.To < to ? c.To : to))
                .Where(c => c.InT > c.InF)
                .OrderBy(c => c.InF)
                .ToList());

    /// <summary>
    /// Minutes of each shift of a day that goes ahead that fall inside another shift's paid
    /// span. Keyed by shift; a shift with none gets no entry.
    /// </summary>
    public static IReadOnlyDictionary<string, int> CoveredMinutes(
        IReadOnlyCollection<DayShift> day)
    {
        // Paid spans come from the whole day, including shifts that go ahead, such as an early end
        // whose tail is still paid.
        var paid = PaidTimes(day);
        var open = new Dictionary<string, int>(StringComparer.Ordinal);
        // With no paid time no shift can be covered, so the per-shift sweep is skipped.
        if (paid.Count == 0) return open;
        foreach (var s in day.Where(s => s.GoesAhead))
        {
            // Each span is clipped to the shift before the union, so two cancelled shifts
            // overlapping 09:00–09:30 inside a 09:00–10:00 shift count 30 minutes, not 60.
            var n = MinutesInside(s.Start, s.End,
                CoveringFor(s, day, paid), s.Key);
            // Zero results are left out, so a missing key means no covered minutes.
            if (n > 0) open[s.Key] = n;
        }
        return open;
    }


    /// <summary>
    /// The same sweep as <see cref="CoveredMinutes"/>, but keeping the keys of the shifts
    /// whose paid spans overlap each shift, ordered by the start of those spans.
    /// </summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> CoveringKeys(
        IReadOnlyCollection<DayShift> day)
    {
        var paid = PaidTimes(day);
        var open = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        if (paid.Count == 0) return open;
        foreach (var s in day.Where(s => s.GoesAhead))
        {
            // The test is strict on both ends, so a paid span that only touches the shift's start
            // or end does not count.
            var keys = CoveringFor(s, day, paid)
                .Where(c => c.Key != s.Key && c.From < s.End && c.To > s.Start)
                .OrderBy(c => c.From).Select(c => c.Key).Distinct(StringComparer.Ordinal).ToList();
            if (keys.Count > 0) open[s.Key] = keys;
        }
        return open;
    }

    /// <summary>
    /// The shifts that were paid against, in words — the worker's name and span when there
    /// is only one, the workers' names when there are several.
    /// </summary>
    public static string CoveringShiftWords(
        IReadOnlyList<(string Worker, DateTime Start, DateTime End)> shifts)
    {
        // Entries with an empty worker name are ignored for the wording.
        var named = shifts.Where(s => s.Worker.Length > 0).ToList();
        if (named.Count == 0) return "a cancelled shift";
        if (named.Count == 1)
            return named[0].Worker + "'s cancelled shift, " + BlockRules.Span(named[0].Start, named[0].End);
        // Several spans by one worker collapse to that name, so the span text is given only when
        // exactly one named shift remains.
        var workers = named.Select(s => s.Worker).Distinct(StringComparer.Ordinal).ToList();
        return workers.Count == 1
            ? workers[0] + "'s cancelled shifts"
            : "cancelled shifts for " + string.Join(", ", workers.Take(workers.Count - 1)) + " and " + workers[^1];
    }

    /// <summary>The words for a shift wholly paid with another's cancelled time.</summary>
    public static string PaidWithWords(string covering) => "No · paid with " + covering;

    /// <summary>The words naming what a shift was already paid with.</summary>
    public static string AlreadyPaidWords(string covering) => "with " + covering;

    /// <summary>
    /// The words for a shift claimed from other cancelled time: wholly, or for the given
    /// minutes, shown as hours, after <paramref name="own"/> when there is one.
    /// </summary>
    public static string ClaimedFromWords(string? own, bool whole, int coveredMinutes, string covering)
    {
        if (whole) return "No · claimed from " + covering;
        // Minutes become hours rounded to two places: 90 gives 1.5 and is shown "1.5", 50 gives
        // 0.83 and is shown "0.83".
        var hours = Math.Round(coveredMinutes / 60.0, 2);
        // The tolerance absorbs floating error when testing for a whole or half hour.
        var onHalfHour = Math.Abs(hours * 2 - Math.Round(hours * 2)) < 1e-6;
        var amount = hours.ToString(onHalfHour ? "0.0" : "0.00", CultureInfo.InvariantCulture) + " h";
        return (own is { Length: > 0 } ? own + " · " : "") + "the other " + amount + " claimed from " + covering;
    }

    /// <summary>The keys of the shifts going ahead that start inside another shift's paid span.</summary>
    public static IReadOnlySet<string> StartsInsidePaidTime(IReadOnlyCollection<DayShift> day)
    {
        var paid = PaidTimes(day);
        if (paid.Count == 0) return new HashSet<string>(StringComparer.Ordinal);
        // The start is inclusive and the end exclusive, so a shift starting exactly when a paid
        // span ends is not inside it.
        return day.Where(s => s.GoesAhead && CoveringFor(s, day, paid)
                .Any(c => c.Key != s.Key && s.Start >= c.From && s.Start < c.To))
            .Select(s => s.Key)
            .ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>
    /// The paid spans that may cover a shift: all of them, unless the shift pays its own
    /// time, in which case only those of shifts that do not go ahead.
    /// </summary>
    private static IReadOnlyList<PaidTime> CoveringFor(DayShift s, IReadOnlyCollection<DayShift> day,
        IReadOnlyList<PaidTime> paid)
    {
        // A shift that pays its own time can only be covered by shifts where nobody went, not by
        // another paid shift that still goes ahead.
        if (!PaysItsTime(s.Outcome)) return paid;
        var nobodyWent = day.Where(d => !d.GoesAhead).Select(d => d.Key).ToHashSet(StringComparer.Ordinal);
        return paid.Where(p => nobodyWent.Contains(p.Key)).ToList();
    }

    /// <summary>Minutes of one shift not covered by other clients' cancels, floored at zero.</summary>
    public static int Uncovered(int minutes, int covered) => Math.Max(0, minutes - Math.Max(0, covered));


    /// <summary>
    /// When the worker is free from a shift: its end, unless the outcome cut it short, in
    /// which case the time they left or the cut, if earlier, and never before its start.
    /// </summary>
    public static DateTime FreeFrom(DateTime start, DateTime end,
        VisitOutcome? outcome, DateTime? left, DateTime? cut, DateTime now, bool tapped = true)
    {
        // Only refusals, early ends and outcomes with a cut can free the worker before the
        // scheduled end; every other outcome keeps them until end.
        if (outcome is not (VisitOutcome.ClientRefused or VisitOutcome.EndedEarly) && !OutcomeRules.HasCut(outcome))
            return end;
        var free = end;
        // The earliest of end, the time they left and, for cut outcomes, the cut wins.
        if (left is { } l && l < free) free = l;
        if (OutcomeRules.HasCut(outcome) && cut is { } c && c < free) free = c;
        // While the shift is running and before the free time found so far, the worker counts as
        // free from now.
        if (now >= start && now < free) free = now;
        // Once the shift is over with no tap, no earlier leaving or cut, and no cut outcome, the
        // free time falls back to the start, as the trailing comment says.
        if (free == end && now >= end && !tapped && !OutcomeRules.HasCut(outcome))
            free = start; // still booked through the end of the shift → the whole hour is next START's
        // Free time is never reported before the shift starts, even when the time left or the cut
        // is earlier.
        return free < start ? start : free;
    }

    /// <summary>
    /// The coverage sentence for a shift that is partly inside cancelled time. Empty when
    /// there is none.
    /// </summary>
    public static string CoverWords(double hours, string? client, VisitOutcome? outcome, bool several = false)
    {
        if (hours <= 0) return "";
        var shown = Math.Round(hours, 2);
        // Unlike the claim wording, trailing zeros are dropped here: 1.50 h is shown "1.5" and
        // 2.00 h "2".
        var amount = shown.ToString("0.##", CultureInfo.InvariantCulture);
        if (several)
            return amount + " h of this is inside cancelled shifts, which are claimed from their own clients.";
        if (client is null)
            return amount + " h of this is inside a cancelled shift, which is claimed from its own client.";
        var reason = outcome switch
        {
            VisitOutcome.CancelledShortNotice => "late cancellation",
            VisitOutcome.ClientNotHome => "cancelled shift (not home)",
            VisitOutcome.ClientRefused => "cancelled shift (support refused)",
            VisitOutcome.EndedEarly => "shift that ended early",
            _ => "cancelled shift",
        };
        // The claim names only the first word of the client name; a name of only spaces gives no
        // word, and the whole string is used.
        var who = client.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? client;
        return $"{amount} h of this is inside {client}'s {reason}, which is claimed from {who}.";
    }

    #region Line-sweep helpers

    /// <summary>The total minutes of spans sorted by start, overlaps counted once.</summary>
    private static int UnionMinutes(IReadOnlyList<(DateTime From, DateTime To)> spans)
    {
        double total = 0;
        DateTime? runFrom = null, runTo = null;
        foreach (var (spanFrom, spanTo) in spans)
        {
            // Spans must arrive sorted by start; a span starting at or before the current run's
            // end joins that run, so touching spans merge.
            if (runTo is { } runEnd && spanFrom <= runEnd)
            {
                if (spanTo > runEnd) runTo = spanTo;
                continue;
            }
            // A closed run is added only when a gap starts a new one, and the last run is added
            // after the loop.
            if (runFrom is { } f && runTo is { } t) total += (t - f).TotalMinutes;
            runFrom = spanFrom;
            runTo = spanTo;
        }
        if (runFrom is { } lastFrom && runTo is { } lastTo) total += (lastTo - lastFrom).TotalMinutes;
        // Minutes are summed as doubles and rounded once, so spans with seconds are not each
        // truncated.
        return (int)Math.Round(total);
    }

    #endregion

    /// <summary>One shift of a day, as the cancelled-time rules read it.</summary>
    public sealed record DayShift(string Key, DateTime Start, DateTime End, VisitOutcome? Outcome,
        DateTime? Cut = null, bool GoesAhead = true, ApptCancelledBy? By = null);

    /// <summary>The paid span of one cancelled shift.</summary>
    public readonly record struct PaidTime(string Key, DateTime From, DateTime To);
}
