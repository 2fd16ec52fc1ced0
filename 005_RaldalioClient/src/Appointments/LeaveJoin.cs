using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// A leave joined to the work it interrupts.
///
/// The leave bands of each person are put back together with the shifts that
/// person works: pieces of one leave are joined where nothing lies between
/// them, widened to the edges of their days where no work or other leave
/// stands in the way, and paid leave is cut around unpaid leave.
/// </summary>
public static class LeaveJoin
{
    public static IReadOnlyList<LayoutZone> Joined(
        IReadOnlyList<LayoutZone> zones,
        IReadOnlyList<ApptShiftCardDto> shifts)
    {
        // With no shifts or no leave there is nothing to join or cut, so the input list is handed
        // back as it was.
        if (shifts == null || !zones.Any(IsLeave)) return zones;

        // WorkerId is known to have a value here because Works only passes shifts that have one.
        var work = shifts.Where(Works).Select(s => (Worker: s.WorkerId!.Value, s.Start, s.End))
            .ToLookup(w => w.Worker, w => (w.Start, w.End));

        // Each person is handled on their own: their pieces are filled within each leave kind,
        // then paid leave is cut around their unpaid leave.
        var split = zones.Where(IsLeave).GroupBy(z => z.PersonId).SelectMany(person =>
        {
            var mine = person.ToList();
            // A person with no worked shifts gets an empty list from the lookup, not a failure.
            var theirs = work[person.Key].ToList();
            return Cut(
                mine.GroupBy(Leave)
                    .SelectMany(g => Fill(g
                        .OrderBy(z => z.Start)
                        .ToList(),
                        theirs,
                        mine.Where(o =>
                        {
                            // Leave that differs from this group in kind, label, paid or cancel
                            // request counts as other leave, which blocks joins and stops
                            // widening.
                            var (a, b, c, d) = Leave(o);
                            var (e, f, h, i) = g.Key;
                            return a != e || b != f || c != h || d != i;
                        })
                            .Select(o => (o.Start, o.End))
                            .ToList()))
                    .ToList());
        });

        return zones.Where(z => !IsLeave(z)).Concat(split).ToList();
    }

    /// <summary>
    /// Two pieces belong to one leave only when all four of these match.
    /// </summary>
    private static (ZoneKind, string, bool, bool) Leave(LayoutZone z) =>
        (z.Kind, z.Label, z.Paid, z.CancelAsked);

    /// <summary>
    /// The pieces of one leave, joined where they touch and no work or other
    /// leave lies between them, then each widened to the start and end of its
    /// days where nothing stands in the way.
    /// </summary>
    internal static IEnumerable<LayoutZone> Fill(
        List<LayoutZone> pieces,
        List<(DateTime Start, DateTime End)> work,
        List<(DateTime Start, DateTime End)> others = null)
    {
        // Without other leave, only work can block joining and widening.
        others ??= new List<(DateTime, DateTime)>();

        var joined = new List<(LayoutZone Zone, List<LayoutTime> Taken)>();
        foreach (var z in pieces)
        {
            var taken = RosterAllDay.TakenOf(z).ToList();
            if (joined.Count > 0)
            {
                var (last, lastTaken) = joined[^1];
                // Pieces touch when the next one starts on the day the last one ends, or when they
                // overlap.
                var touches = z.Start.Date == last.End.Date || z.Start <= last.End;
                // Work starting after the last end is not caught here, only shifts reaching across
                // both edges; other leave must lie wholly in the gap to block.
                var between = work.Any(w => w.Start < z.Start && w.End > last.End)
                    || others.Any(o => o.Start >= last.End && o.End <= z.Start);
                if (touches && !between)
                {
                    // The joined end is the later of the two, so a piece inside the last one never
                    // shortens it.
                    joined[^1] = (last with
                    {
                        End = z.End > last.End ? z.End : last.End,
                        Took = last.Took.Concat(z.Took).Distinct().ToList(),
                    }, lastTaken.Concat(taken).ToList());
                    continue;
                }
            }
            joined.Add((z, taken));
        }

        foreach (var (z, taken) in joined)
        {
            var day = z.Start.Date;
            // An end at exactly midnight belongs to the day before: 1 Mar 09:00 to 3 Mar 00:00 has
            // its last day on 2 Mar.
            var lastDay = (z.End.TimeOfDay == TimeSpan.Zero && z.End > z.Start ? z.End.AddDays(-1) : z.End).Date;
            var next = lastDay.AddDays(1);

            var start = z.Start;
            // The start is pulled back to midnight only if no work falls earlier that day; other
            // leave ending before the start stops it at that leave's end.
            if (z.Start > day && !work.Any(w => w.End > day && w.Start < z.Start))
            {
                start = others.Where(o => o.End <= z.Start && o.End > day)
                    .Select(o => o.End).DefaultIfEmpty(day).Max();
            }

            var end = z.End;
            // Widening to the next midnight is held back by any work that ends after the leave on
            // its last day.
            if (z.End < next && !work.Any(w => w.End > z.End && w.Start < next))
            {
                end = others.Where(o => o.Start >= z.End && o.Start < next)
                    .Select(o => o.Start).DefaultIfEmpty(next).Min();
            }

            // A piece keeps its own value when nothing moved and no pieces were joined.
            var changed = start != z.Start || end != z.End || taken.Count > 1;
            yield return changed ? z with { Start = start, End = end, Taken = taken } : z;
        }
    }

    /// <summary>Paid leave with the unpaid leave of the same person taken out of it.</summary>
    internal static List<LayoutZone> Cut(List<LayoutZone> bands)
    {
        var unpaid = bands.Where(z => z.Kind == ZoneKind.Leave && !z.Paid).OrderBy(z => z.Start).ToList();
        if (unpaid.Count == 0) return bands;

        return bands.SelectMany<LayoutZone, LayoutZone>(z =>
        {
            if (z.Kind != ZoneKind.Leave || !z.Paid) return new[] { z };
            // Only unpaid leave that overlaps the paid band with more than a touching edge cuts
            // it.
            var over = unpaid.Where(u => u.Start < z.End && z.Start < u.End).ToList();
            if (over.Count == 0) return new[] { z };

            var parts = new List<LayoutZone>();
            var from = z.Start;
            foreach (var u in over)
            {
                // Unpaid leave is in start order, so each gap before it becomes a paid part; paid
                // leave wholly covered yields no parts.
                if (u.Start > from) parts.Add(Part(z, from, u.Start));
                // The cursor only moves forward, so unpaid leave nested inside earlier unpaid
                // leave changes nothing.
                if (u.End > from) from = u.End;
            }
            if (z.End > from) parts.Add(Part(z, from, z.End));
            return parts;
        }).ToList();
    }

    private static LayoutZone Part(LayoutZone z, DateTime start, DateTime end) =>
        z with
        {
            Start = start,
            End = end,
            Taken = RosterAllDay.TakenOf(z).Where(t => t.Start < end && start < t.End).ToList(),
        };

    /// <summary>
    /// Client zones are never treated as staff leave, even of a leave kind.
    /// </summary>
    private static bool IsLeave(LayoutZone z) => !z.IsClient
        && z.Kind is ZoneKind.Leave or ZoneKind.Sickness;

    /// <summary>A shift that is worked: it has a worker, no leave, nobody cancelling, and is not over.</summary>
    internal static bool Works(ApptShiftCardDto s) =>
        s.WorkerId.HasValue && s.Leave == null && s.CannotComeOf == null && s.State != ShiftState.Cancelled
        && s.Outcome is not (VisitOutcome.Complete or VisitOutcome.Cancelled or VisitOutcome.Missed or VisitOutcome.Refused);

    /// <summary>What was taken out of one leave, in words, for the day on
    /// screen when one is given : overlapping runs are put back in one.</summary>
    public static string TakenWords(LayoutZone z, DateTime? day = null)
    {
        if (z.Taken.Count == 0) return null;

        var runs = new List<(DateTime Start, DateTime End)>();
        // With a day given, only taken times overlapping that calendar day are kept.
        foreach (var t in z.Taken.Where(t => day == null || (t.Start < day.Value.Date.AddDays(1) && t.End > day.Value.Date))
            .OrderBy(t => t.Start))
        {
            // Runs that touch or overlap are merged: 09:00-11:00 and 10:00-12:00 become
            // 09:00-12:00.
            if (runs.Count > 0 && t.Start <= runs[^1].End)
            {
                runs[^1] = (runs[^1].Start, t.End > runs[^1].End ? t.End : runs[^1].End);
            }
            else
            {
                runs.Add((t.Start, t.End));
            }
        }

        return runs.Count == 0 ? null : string.Join(", ", runs.Select(t => RosterView.Span(t.Start, t.End)));
    }
}
