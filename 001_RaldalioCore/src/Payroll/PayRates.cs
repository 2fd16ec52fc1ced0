namespace Raldalio.Core.Payroll;

/// <summary>
/// Which rate a worker holds on a given day.
///
/// A rate is a point with a start date; it holds until the next one starts.
/// </summary>
public static class PayRates
{
    public sealed record Row(int StaffId, decimal Rate, DateTime StartsOn, int Id = 0);

    /// <summary>
    /// The rate in force on <paramref name="day"/>: the latest point whose start
    /// is on or before that day, with ties to the record with the higher id.
    /// Before the first point, the earliest rate. Null when the worker has none.
    /// </summary>
    public static decimal? On(IEnumerable<Row> rows, int staffId, DateTime day)
    {
        // Same-start rows are ordered by Id, so the last match below is the higher id.
        var mine = rows.Where(r => r.StaffId == staffId).OrderBy(r => r.StartsOn).ThenBy(r => r.Id).ToList();
        if (mine.Count == 0) return null;
        // Only calendar dates are compared here; times of day are ignored. A day before every
        // start falls back to the earliest row.
        var current = mine.LastOrDefault(r => r.StartsOn.Date <= day.Date) ?? mine[0];
        return current.Rate;
    }

    /// <summary>A rate and the stretch of time it holds.</summary>
    public sealed record Span(decimal Rate, DateTime StartsOn, DateTime? EndsOn, int Id, bool Replaced);

    /// <summary>
    /// One span per rate row of the worker, each ending the day before the next
    /// start date. A row followed by another on the same day is marked replaced
    /// and has no end. Newest first.
    /// </summary>
    public static IReadOnlyList<Span> History(IEnumerable<Row> rows, int staffId)
    {
        // Ordering by date, not by the full timestamp, makes same-day rows sort purely by Id.
        var mine = rows.Where(r => r.StaffId == staffId).OrderBy(r => r.StartsOn.Date).ThenBy(r => r.Id).ToList();
        // The dates are made distinct so an end is taken from the next different date, never from
        // the same day.
        var starts = mine.Select(r => r.StartsOn.Date).Distinct().ToList();

        var entries = new List<Span>(mine.Count);
        for (var i = 0; i < mine.Count; i++)
        {
            var day = mine[i].StartsOn.Date;
            // The same day twice is ONE rate edited after saving, not a change —
            // the entry it leaves would hold no weeks at all.
            bool replaced = i + 1 < mine.Count && mine[i + 1].StartsOn.Date == day;
            DateTime? ends = replaced ? null
                : (DateTime?)starts.Where(d => d > day).Cast<DateTime?>().FirstOrDefault()?.AddDays(-1);
            entries.Add(new Span(mine[i].Rate, day, ends, mine[i].Id, replaced));
        }
        // The list is built oldest first so the next start is easy to find, then reversed so the
        // newest comes first.
        entries.Reverse();
        return entries;
    }

    /// <summary>
    /// Whether a rate lies in the sane band: above zero and below 1000.
    /// </summary>
    public static bool Sane(decimal rate) => rate > 0m && rate < 1000m;
}
