namespace Raldalio.Core.Roster;

/// <summary>
/// Pure arithmetic behind filling open holiday shifts with workers who can cover them.
/// The caller passes the day's open shifts and the workers with what they already
/// work; the rules say who takes which shift and which shifts stay open. No I/O in this file.
/// </summary>
public static class HolidayRosterRules
{
    /// <summary>
    /// How many hours one worker may work on a day at all. Sleepover hours are not
    /// counted against it.
    /// </summary>
    public const double DayCapHours = 12;

    /// <summary>A stretch of the clock, half-open: <c>[Start, End)</c>.</summary>
    public readonly record struct Span(DateTime Start, DateTime End);

    /// <summary>
    /// An open shift: a key to give it back, the client it is for, the worker it belongs
    /// to if any, the stretch, and whether it is a sleepover — sleepover hours count as
    /// work that is filled but not against the day cap.
    /// </summary>
    public sealed record Shift(string Key, int ClientId, int? WorkerId, DateTime Start, DateTime End, bool Sleepover = false);

    /// <summary>
    /// A worker: the stretches they already work, the clients they know and the hours
    /// each is known for, and whether they are already rostered — those are preferred
    /// before anyone else.
    /// </summary>
    public sealed record Worker(int Id, IReadOnlyList<Span> Busy, IReadOnlyDictionary<int, double> Knows, bool Ordinary = false);

    /// <summary>An open shift, to whom, whether that worker knows the client, whether the client's whole day went to them, whether the shift was the worker's own, and whether the worker is already rostered.</summary>
    public sealed record Pick(string Key, int ClientId, int WorkerId, DateTime Start, DateTime End, bool KnowsClient, bool WholeDay, bool OwnShift, bool Ordinary = false);

    /// <summary>The picks made and the shifts nobody could cover.</summary>
    public sealed record Plan(IReadOnlyList<Pick> Picks, IReadOnlyList<Shift> Unfilled)
    {
        /// <summary>
        /// Only workers who are not already rostered are counted, each once, however many shifts
        /// they took.
        /// </summary>
        public int Workers => Picks.Where(p => !p.Ordinary).Select(p => p.WorkerId).Distinct().Count();
    }

    /// <summary>Hours by the clock, nested and overlapping alike counted once.</summary>
    public static double Hours(IEnumerable<Span> spans) => Merge(spans).Sum(s => (s.End - s.Start).TotalHours);

    /// <summary>Hours of <paramref name="need"/> the <paramref name="covered"/> spans reach.</summary>
    public static double Hours(IEnumerable<Span> need, IEnumerable<Span> covered)
    {
        var have = Merge(covered);
        // Both sides are merged so nothing is counted twice. For example, a need of 9–12 against
        // cover of 8–10 and 11–13 gives 1 + 1 = 2 hours.
        return Merge(need).Sum(n => have.Sum(c => Math.Max(0, (Min(n.End, c.End) - Max(n.Start, c.Start)).TotalHours)));
    }

    public static List<Span> Merge(IEnumerable<Span> spans)
    {
        var merged = new List<Span>();
        // Spans of zero or negative length are dropped and add no hours.
        foreach (var span in spans.Where(s => s.End > s.Start).OrderBy(s => s.Start))
        {
            // Touching spans join too (<=). This leaves the hours unchanged and keeps the list
            // short.
            if (merged.Count > 0 && span.Start <= merged[^1].End)
                merged[^1] = new(merged[^1].Start, Max(merged[^1].End, span.End));
            else
                merged.Add(span);
        }
        return merged;
    }

    /// <summary>
    /// Who works each open stretch, given what the workers already have on. Clients are
    /// taken by open hours, most first; each client's shifts go to one worker if one can
    /// take them all, otherwise shift by shift, always within the day cap and without
    /// overlapping anything the worker already has. Whatever nobody can cover stays unfilled.
    /// </summary>
    public static Plan Suggest(IReadOnlyList<Shift> open, IReadOnlyList<Worker> workers, double capHours = DayCapHours)
    {
        // ToDictionary throws if two workers share an Id.
        var given = workers.ToDictionary(w => w.Id, _ => new List<Shift>());
        var used = new HashSet<int>();
        var picks = new List<Pick>();
        var unfilled = new List<Shift>();

        void Place(Worker w, List<Shift> shifts, bool wholeDay)
        {
            // Marking the worker as used makes Best prefer them for later clients, which keeps the
            // number of extra workers down.
            used.Add(w.Id);
            given[w.Id].AddRange(shifts);
            // KnowsClient is true only when the known hours are above zero.
            picks.AddRange(shifts.Select(s => new Pick(s.Key, s.ClientId, w.Id, s.Start, s.End, w.Knows.GetValueOrDefault(s.ClientId) > 0, wholeDay, s.WorkerId == w.Id, w.Ordinary)));
        }

        // Clients with the most open hours go first, while the most workers are still free. The
        // client id breaks ties so the result is repeatable.
        foreach (var group in open.GroupBy(s => s.ClientId).OrderByDescending(g => Hours(g.Select(SpanOf))).ThenBy(g => g.Key))
        {
            // The ordinal key tie-break makes the order the same on every run, whatever the
            // culture.
            var shifts = group.OrderBy(s => s.Start).ThenBy(s => s.Key, StringComparer.Ordinal).ToList();
            // First, one worker is sought who can take the client's whole day.
            var w = Best(workers.Where(w => CanTake(w, given[w.Id], shifts, capHours)), group.Key, shifts, given, used);
            if (w is not null)
            {
                Place(w, shifts, wholeDay: true);
                continue;
            }
            // If nobody can take it all, each shift is placed alone, so a client's day may be
            // split across workers. Each placement updates given before the next check.
            foreach (var s in shifts)
            {
                var one = Best(workers.Where(w => CanTake(w, given[w.Id], [s], capHours)), group.Key, [s], given, used);
                if (one is not null) Place(one, [s], wholeDay: false);
                else unfilled.Add(s);
            }
        }
        return new(picks, unfilled);
    }

    /// <summary>Rostered workers first, then those already given work, then those whose own shifts these are, then those who know the client best; among equals the one with the fewest hours given, then the lowest id.</summary>
    private static Worker? Best(IEnumerable<Worker> candidates, int clientId, List<Shift> shifts, Dictionary<int, List<Shift>> given, HashSet<int> used) =>
        candidates.OrderByDescending(w => w.Ordinary).ThenByDescending(w => used.Contains(w.Id)).ThenByDescending(w => shifts.Count(s => s.WorkerId == w.Id)).ThenByDescending(w => w.Knows.GetValueOrDefault(clientId)).ThenBy(w => Hours(given[w.Id].Select(SpanOf))).ThenBy(w => w.Id).FirstOrDefault();

    /// <summary>Nothing of this worker's own already on this stretch, and the cap still leaves room for the work put on it.</summary>
    private static bool CanTake(Worker w, List<Shift> already, IReadOnlyList<Shift> shifts, double capHours)
    {
        foreach (var s in shifts)
            if (w.Busy.Any(b => b.Start < s.End && s.Start < b.End) || already.Any(a => a.Start < s.End && s.Start < a.End))
                return false;
        // The cap counts only shifts handed out here, not the worker's Busy stretches, and
        // sleepovers are left out. Merging counts overlapping shifts once. The 0.001 allows for
        // rounding in TotalHours, so exactly 12.0 hours still fits.
        return Hours(already.Concat(shifts).Where(s => !s.Sleepover).Select(SpanOf)) <= capHours + 0.001;
    }

    private static Span SpanOf(Shift s) => new(s.Start, s.End);

    private static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;

    private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;
}
