using System.Globalization;
namespace Raldalio.Core.Roster;

/// <summary>
/// How a shift's time is shared among its clients, how its times are checked, how travel is rounded
/// and capped, and whether a visit's outcome pays the worker and charges the client.
/// </summary>
public static class ShiftRules
{
    /// <summary>
    /// Where each client is, and for how long. Clients must already be in order: each one's stay picks
    /// up where the last left off, so the sequence is the clients' order on the shift.
    ///
    /// When every client has its own offset and minutes, each slice is placed exactly there. When no
    /// client has minutes, the time is split evenly into <paramref name="stepMinutes"/> blocks, with
    /// whatever is left over going to the first; otherwise the given minutes are laid end to end.
    /// </summary>
    public static IReadOnlyList<Slice> Slices(DateTime start, int durationMinutes,
        IReadOnlyList<SliceAsk> clients, int stepMinutes)
    {
        if (clients.Count == 0)
            return Array.Empty<Slice>();
        // Offsets take effect only when every client has both an offset and minutes; if even one
        // offset is missing, all of them are ignored and the slices are laid end to end.
        if (clients.All(c => c is { OffsetMinutes: not null, Minutes: not null }))
            return clients.Select(c => new Slice(c.ClientId, start.AddMinutes(c.OffsetMinutes!.Value),
                start.AddMinutes(c.OffsetMinutes!.Value + c.Minutes!.Value))).ToList();

        // With minutes given for only some clients, the missing ones count as zero here, so those
        // clients get an empty slice at the point where the previous one ended.
        var minutes = clients.All(c => c.Minutes is null)
            ? EvenSplit(durationMinutes, clients.Count, stepMinutes)
            : clients.Select(c => c.Minutes ?? 0).ToList();
        var result = new List<Slice>(clients.Count);
        var from = start;
        for (var i = 0; i < clients.Count; i++)
        {
            var to = from.AddMinutes(minutes[i]);
            result.Add(new Slice(clients[i].ClientId, from, to));
            from = to;
        }
        return result;
    }

    /// <summary>
    /// The even split: the shift's duration in step-sized chunks, shared by the count, with whatever
    /// is left over going one step each to the first.
    /// </summary>
    public static List<int> EvenSplit(int durationMinutes, int count, int stepMinutes)
    {
        // Integer division drops any tail shorter than a step, so the slices can add up to less
        // than the duration. A step of zero throws, and a count of zero throws on the next line.
        var steps = durationMinutes / stepMinutes;
        var each = steps / count;
        var extra = steps % count;
        // For example, 120 minutes, 3 clients and a 15-minute step give 8 steps: 2 each with 2
        // left over, so the result is 45, 45 and 30.
        return Enumerable.Range(0, count).Select(i => (each + (i < extra ? 1 : 0)) * stepMinutes).ToList();
    }

    /// <summary>
    /// The part of a visit that falls inside a shift. A visit that covers the whole shift, or does not
    /// overlap it, gives no part; a visit that merely overlaps the shift gives only the overlap.
    /// </summary>
    public static (DateTime Start, DateTime End)? ClientPart(DateTime shiftStart, DateTime shiftEnd, DateTime visitStart, DateTime visitEnd)
    {
        var start = visitStart < shiftStart ? shiftStart : visitStart;
        var end = visitEnd > shiftEnd ? shiftEnd : visitEnd;
        // If the clipped span equals the shift exactly, the visit covered the whole shift, and
        // null here means there is no separate part to report.
        if (end <= start || (start == shiftStart && end == shiftEnd))
            return null;
        return (start, end);
    }

    /// <summary>
    /// The clients whose time this shift gave away: visits that are not going and either reach outside
    /// the shift or overlap one of the going visits.
    /// </summary>
    public static IReadOnlySet<int> TimeGivenAway(DateTime start, DateTime end, IReadOnlyList<VisitSpan> visits)
    {
        var going = visits.Where(v => v.Going).ToList();
        // The overlap test uses strict comparisons, so a visit that ends exactly when a going
        // visit starts does not count as overlapping it.
        return visits.Where(v => !v.Going
                && (v.Start < start || v.End > end || going.Any(g => g.Start < v.End && v.Start < g.End)))
            .Select(v => v.ClientId).ToHashSet();
    }

    /// <summary>
    /// What is wrong with these times, if anything: the shift runs in whole steps, each client has at
    /// least the minimum, and the clients' times add up to the shift. One client or none always fits;
    /// no client times at all is the even split.
    /// </summary>
    public static IReadOnlyList<string> SliceProblems(int durationMinutes, IReadOnlyList<SliceAsk> clients, RosterSettings s)
    {
        var problems = new List<string>();
        if (durationMinutes <= 0)
        {
            problems.Add("The end must be after the start.");
            // Stops here because the step and minimum checks would report misleading problems for
            // a non-positive length.
            return problems;
        }

        if (durationMinutes % s.DurationStepMinutes != 0)
            problems.Add($"A shift runs in {s.DurationStepMinutes}-minute steps.");
        // With one client or none there is nothing to share out, so only the step check applies.
        if (clients.Count < 2)
            return problems;

        var least = s.GroupMinMinutesPerClient;
        if (durationMinutes < least * clients.Count)
            problems.Add($"Each client needs at least {least} minutes, so {clients.Count} clients need {Hours(least * clients.Count)}.");
        // Every client's time, or none (the engine's even split).
        if (clients.All(c => c.Minutes is null))
            return problems;
        if (clients.Any(c => c.Minutes is null))
        {
            // A partial set of times would be filled with zeros by Slices, so it is rejected here
            // rather than laid end to end.
            problems.Add("Set every client's time, or none for an even split.");
            return problems;
        }
        if (clients.Any(c => c.Minutes!.Value % s.DurationStepMinutes != 0))
            problems.Add($"Each client's time is in {s.DurationStepMinutes}-minute steps.");
        if (clients.Any(c => c.Minutes!.Value < least))
            problems.Add($"Each client needs at least {least} minutes.");
        var total = clients.Sum(c => c.Minutes!.Value);
        // Checked even when step or minimum problems were already reported, so every problem is
        // listed together.
        if (total != durationMinutes)
            problems.Add($"The clients' times add up to {Hours(total)}; the shift is {Hours(durationMinutes)}.");
        return problems;
    }

    /// <summary>Travel, as the worker is paid for it: the drive rounded up to the organiser's whole
    /// multiple (at least one minute).</summary>
    public static int TravelMinutes(int driveMinutes, RosterSettings s)
    {
        // A drive of zero or less is paid as no travel at all, not as one rounding step.
        if (driveMinutes <= 0)
            return 0;
        // A setting of zero or less is treated as one, which leaves the drive unrounded and avoids
        // dividing by zero. For example, a 17-minute drive with a step of 5 gives 20.
        var step = Math.Max(1, s.TravelRoundUpMinutes);
        return (driveMinutes + step - 1) / step * step;
    }

    /// <summary>The gap the roster leaves before a visit: the travel, up to the cap.</summary>
    public static int MinimumGapMinutes(int travelMinutes, RosterSettings s) => Math.Min(travelMinutes, s.TravelCapMinutes);

    /// <summary>What the worker is paid for travel: the travel, up to the cap.</summary>
    public static int PaidTravelMinutes(int travelMinutes, RosterSettings s) => Math.Min(travelMinutes, s.TravelCapMinutes);

    /// <summary>The travel over the cap: the exception's minutes.</summary>
    public static int ExceptionTravelMinutes(int travelMinutes, RosterSettings s)
        => Math.Max(0, travelMinutes - s.TravelCapMinutes);

    /// <summary>Whether the client is charged for a visit's outcome: not when the organisation
    /// cancelled it, and not when it was cancelled with notice, redeployed or not delivered.</summary>
    public static bool OutcomeCharges(VisitOutcome? outcome, ApptCancelledBy? by)
        => !OrganisationCancelled(outcome, by)
            && outcome is not (VisitOutcome.CancelledWithNotice or VisitOutcome.CancelledRedeployed
                or VisitOutcome.NotDelivered);

    /// <summary>When the organisation took the shift away: cancelled, with the
    /// organisation as who cancelled.</summary>
    public static bool OrganisationCancelled(VisitOutcome? outcome, ApptCancelledBy? by)
        => by == ApptCancelledBy.Organisation && OutcomeRules.IsCancellation(outcome);

    /// <summary>Whether the worker is paid for one visit's outcome: not when it was cancelled with
    /// notice, redeployed, or not delivered.</summary>
    public static bool OutcomePays(VisitOutcome? outcome)
        => outcome is not (VisitOutcome.CancelledWithNotice or VisitOutcome.CancelledRedeployed or VisitOutcome.NotDelivered);

    /// <summary>Whether a shift pays its worker at all: a paid kind with a worker, a shift outcome that
    /// pays, and at least one client who was not away and whose outcome pays. No clients, paid.</summary>
    public static bool Paid(bool kindPaid, int? workerId, VisitOutcome? shiftOutcome,
        IEnumerable<(VisitOutcome? Outcome, bool Away)> clients)
    {
        // The shift outcome is checked first, so a shift-level outcome that does not pay overrides
        // the clients' outcomes.
        if (!kindPaid || workerId is null || !OutcomePays(shiftOutcome))
            return false;
        var cs = clients.ToList();
        // Clients who were away do not count even if their outcome pays; a shift with no clients
        // at all is paid.
        return cs.Count == 0 || cs.Any(c => !c.Away && OutcomePays(c.Outcome));
    }

    public static string Hours(int minutes)
    {
        var h = (decimal)minutes / 60;
        // Whole hours print with no decimals and others with up to two, for example 90 minutes
        // gives "1.5 h" and 100 minutes gives "1.67 h".
        return (h == decimal.Truncate(h)
            ? h.ToString("0", CultureInfo.InvariantCulture)
            : h.ToString("0.##", CultureInfo.InvariantCulture)) + " h";
    }

    /// <summary>A client's time on the shift, for splitting it in sequence (ShiftRules.Slices): how long,
    /// and optionally where it starts, in whole minutes from the shift's start.</summary>
    public sealed record SliceAsk(int ClientId, int? Minutes, int? OffsetMinutes = null);

    /// <summary>A visit's client and its span, and whether it is going.</summary>
    public sealed record VisitSpan(int ClientId, DateTime Start, DateTime End, bool Going);

    /// <summary>One client's stretch of a sliced shift.</summary>
    public sealed record Slice(int ClientId, DateTime Start, DateTime End)
    {
        /// <summary>
        /// The cast truncates, so any seconds in the span are dropped.
        /// </summary>
        public int Minutes => (int)(End - Start).TotalMinutes;
    }
}
