namespace Raldalio.Client.Appointments;

/// <summary>
/// Zones that fill whole days: the spans the time grid writes under its day names, the times a
/// joined leave was really taken, and the outermost of zones that lie one inside another.
/// </summary>
public static class RosterAllDay
{
    /// <summary>One all-day span under the day names: its zone key and label, the first and last
    /// column it covers (0-based, inclusive), and the row it stacks on.</summary>
    public sealed record Span(string Key, string Label, int From, int To, int Row);

    /// <summary>The times a zone was taken: the ones it carries, or else its own span.</summary>
    public static IEnumerable<LayoutTime> TakenOf(LayoutZone z) =>
        z.Taken.Count > 0 ? z.Taken : [new LayoutTime(z.Start, z.End)];

    /// <summary>The zones without those lying wholly inside another of the same kind and label,
    /// so each is painted once.</summary>
    public static IEnumerable<LayoutZone> Outer(IReadOnlyList<LayoutZone> zones) =>
        zones.Where((z, i) => !Enumerable.Range(0, zones.Count).Any(j =>
            j != i && zones[j] is var o && o.Kind == z.Kind && o.Label == z.Label
            && o.Start <= z.Start && o.End >= z.End
            // of two equal zones the first is kept
            && (o.Start < z.Start || o.End > z.End || j < i)));

    /// <summary>One person's zones that fill whole days among the columns shown, a span per run
    /// of columns, stacked in rows so spans that share a column never overlap.</summary>
    public static IReadOnlyList<Span> Spans(IReadOnlyList<DateTime> days, int personId, bool isClient,
        IEnumerable<LayoutZone> zones)
    {
        var runs = new List<(LayoutZone Zone, int From, int To)>();
        foreach (var z in zones.Where(z => z.PersonId == personId && z.IsClient == isClient
                                           && !RosterZones.Undrawn(z.Kind)).OrderBy(z => z.Start))
        {
            int? from = null;
            for (var i = 0; i <= days.Count; i++)
            {
                var whole = i < days.Count && z.Start <= days[i].Date && z.End >= days[i].Date.AddDays(1);
                if (whole) from ??= i;
                else if (from is { } f)
                {
                    runs.Add((z, f, i - 1));
                    from = null;
                }
            }
        }

        var rows = new List<int>();   // the last column taken on each row
        var spans = new List<Span>();
        foreach (var (z, from, to) in runs.OrderBy(r => r.From).ThenByDescending(r => r.To - r.From))
        {
            var row = rows.FindIndex(last => last < from);
            if (row < 0) { rows.Add(to); row = rows.Count - 1; }
            else rows[row] = to;
            var label = string.IsNullOrWhiteSpace(z.Label) ? z.Kind.ToString() : z.Label.Trim();
            spans.Add(new Span(RosterZones.KeyOf(z.Kind), label, from, to, row));
        }
        return spans;
    }
}
