using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>The per-shift slice computation the drawer uses to show every client's share.</summary>
public static class DrawerSplit
{
    /// <summary>An even split of <paramref name="spanMinutes"/> across <paramref name="clients"/>,
    /// in <paramref name="stepMinutes"/>-unit minutes.</summary>
    /// <remarks>The arithmetic lives in Core (<see cref="ShiftRules.EvenSplit"/>).</remarks>
    public static IReadOnlyList<int> Even(int spanMinutes, int clients, int stepMinutes)
        => clients <= 0 || spanMinutes <= 0
            ? new List<int>()
            : ShiftRules.EvenSplit(spanMinutes, clients, Math.Max(1, stepMinutes));

    /// <summary>The cut list of a slices list — the form a drag steps.</summary>
    public static IReadOnlyList<int> CutsOf(IReadOnlyList<int> slices)
    {
        var cuts = new List<int>();
        var acc = 0;
        // N slices give N-1 running totals. For example, [30,30,30] gives cuts [30,60], and an
        // empty or single-slice list gives no cuts.
        for (var i = 0; i < slices.Count - 1; i++) { acc += slices[i]; cuts.Add(acc); }

        return cuts;
    }

    /// <summary>The inverse: slices from cuts over a <paramref name="spanMinutes"/> span.</summary>
    public static IReadOnlyList<int> SlicesOf(IReadOnlyList<int> cuts, int spanMinutes)
    {
        var slices = new List<int>();
        var prev = 0;
        foreach (var c in cuts) { slices.Add(c - prev); prev = c; }

        // The last slice is whatever remains of the span. For example, cuts [30,60] over 90 give
        // [30,30,30].
        slices.Add(spanMinutes - prev);
        return slices;
    }

    /// <summary>Whether the hand-shaped minutes still describe this booking: two or more clients,
    /// one slice per client, each at least the floor and on the grid step — and together covering
    /// the span.</summary>
    public static bool Fits(
        IReadOnlyList<int?> minutes,
        int clients,
        int spanMinutes,
        int stepMinutes,
        int leastMinutes)
    {
        // The step is at least 1, so a zero or negative step cannot cause a modulo by zero.
        var step = Math.Max(1, stepMinutes);
        return minutes.Count == clients
               && clients >= 2
               && minutes.All(m => m is { } min && min >= leastMinutes && min % step == 0)
               && minutes.Sum(m => m ?? 0) == spanMinutes;
    }

    /// <summary>Moves cut <paramref name="cut"/> to <paramref name="share"/> of the span, snapped
    /// to the grid and clamped clear of the booking's ends and neighbouring cuts.</summary>
    public static IReadOnlyList<int> MoveTo(
        IReadOnlyList<int> slices, int cut, double share, int stepMinutes, int leastMinutes)
    {
        // The span is taken from the slices themselves, so the cuts stay consistent with whatever
        // list is passed in, even if it no longer matches the booking.
        var span = slices.Sum();
        var step = Math.Max(1, stepMinutes);
        // The target is snapped before the clamp. For example, share 0.4 of 90 minutes on a
        // 15-minute step gives 36/15 = 2.4, which rounds to 2 and so to 30. Math.Round on a double
        // rounds halves to even, so 2.5 steps becomes 2.
        var want = (int)Math.Round(Math.Clamp(share, 0d, 1d) * span / step) * step;

        return Place(slices, cut, want, leastMinutes);
    }

    /// <summary>Moves cut <paramref name="cut"/> one step along <paramref name="dir"/> — what an
    /// arrow key does. The same clamp as <see cref="MoveTo"/> applies: never passing the
    /// neighbouring cut or the booking's ends.</summary>
    public static IReadOnlyList<int> MoveBy(
        IReadOnlyList<int> slices, int cut, int dir, int stepMinutes, int leastMinutes)
    {
        var cuts = CutsOf(slices);
        if (cut < 0 || cut >= cuts.Count) return slices;

        // Math.Sign makes any positive or negative dir exactly one step, and a zero dir re-places
        // the cut where it is.
        return Place(slices, cut, cuts[cut] + (Math.Sign(dir) * Math.Max(1, stepMinutes)), leastMinutes);
    }

    /// <summary>The minutes range cut <paramref name="cut"/> may be placed across without
    /// passing its neighbouring cut or the booking's ends, each side keeping at least
    /// <paramref name="leastMinutes"/>. Returned as the pair; <c>lo == hi</c> where it cannot move,
    /// and the whole span for a cut that does not exist.</summary>
    public static (int Lo, int Hi) Reach(IReadOnlyList<int> slices, int cut, int leastMinutes)
    {
        var cuts = CutsOf(slices);
        var span = slices.Sum();
        if (cut < 0 || cut >= cuts.Count) return (0, span);

        var lo = (cut == 0 ? 0 : cuts[cut - 1]) + leastMinutes;
        var hi = (cut == cuts.Count - 1 ? span : cuts[cut + 1]) - leastMinutes;
        // When the floor leaves no room between the neighbours, the range collapses to the cut's
        // current position rather than returning an inverted pair.
        return hi >= lo ? (lo, hi) : (cuts[cut], cuts[cut]);
    }

    /// <summary>Carries cut <paramref name="cut"/> to the far end it can reach — <c>End</c> moves
    /// it all the way along, leaving the next client the smallest slice the floor allows; <c>Home</c>
    /// the reverse. No grid snap, unlike a key press.</summary>
    public static IReadOnlyList<int> MoveToEnd(
        IReadOnlyList<int> slices, int cut, bool toEnd, int leastMinutes)
    {
        var cuts = CutsOf(slices);
        if (cut < 0 || cut >= cuts.Count) return slices;

        var (lo, hi) = Reach(slices, cut, leastMinutes);
        // Reach and Place share the same bounds, so the clamp in Place keeps the target exactly.
        // The result lands on the grid only if the neighbours and the floor do.
        return Place(slices, cut, toEnd ? hi : lo, leastMinutes);
    }

    /// <summary>A slice's width as a fraction of the whole span; zero for an empty span.</summary>
    public static double Width(int sliceMinutes, int spanMinutes)
        => spanMinutes > 0 ? (double)sliceMinutes / spanMinutes : 0;

    /// <summary>The fitted slice list the drawer should show now.</summary>
    /// <remarks>A per-client booking keeps its persisted hand shapes while they still fit the span
    /// passed in. A shared booking takes the minutes reported by <paramref name="check"/> when they
    /// are all positive and cover the span. Anything else falls back to the even split.</remarks>
    public static IReadOnlyList<int> Current(
        ApptBookRequest booking,
        ApptBookCheckDto? check,
        int spanMinutes,
        int stepMinutes,
        int leastMinutes)
    {
        var clients = booking.Clients.Count;
        var cur = booking.Clients.Select(c => c.Minutes).ToList();
        if (booking.BillingSplit == ApptBillingSplit.PerClient
            && Fits(cur, clients, spanMinutes, stepMinutes, leastMinutes))
            return cur.Select(m => m!.Value).ToList();

        // Reported minutes are matched by ClientId, so they follow the booking's client order. A
        // client absent from the check, or a null check, yields null, which the test below
        // rejects.
        var reported = booking.Clients
            .Select(c => check?.Clients.FirstOrDefault(x => x.ClientId == c.ClientId)?.Minutes)
            .ToList();
        if (booking.BillingSplit == ApptBillingSplit.Shared)
        {
            // Only the total and positivity are checked here. Reported minutes are not held to the
            // grid or the floor.
            if (reported.Sum(m => m ?? 0) == spanMinutes
                && reported.All(m => m is > 0)) return reported.Select(m => m!.Value).ToList();
        }

        return Even(spanMinutes, clients, stepMinutes);
    }

    /// <summary>Re-derives the booking's hand shapes against its current span.</summary>
    /// <remarks>A single client has no per-client split, so the booking is set back to shared and
    /// the shapes are dropped. A booking that is not split per client has its shapes dropped too.
    /// A per-client booking keeps its shapes while they still describe the span, and is rewritten
    /// with the even split once they no longer do.</remarks>
    public static void Refit(ApptBookRequest booking, int stepMinutes, int leastMinutes)
    {
        if (booking.Clients.Count < 2)
        {
            booking.BillingSplit = ApptBillingSplit.Shared;
            foreach (var c in booking.Clients) c.Minutes = null;
            return;
        }

        if (booking.BillingSplit != ApptBillingSplit.PerClient)
        {
            foreach (var c in booking.Clients) c.Minutes = null;
            return;
        }

        // TotalMinutes is truncated, so a span with leftover seconds loses them before the fit
        // test.
        var span = (int)(booking.End - booking.Start).TotalMinutes;
        if (!Fits(booking.Clients.Select(c => c.Minutes).ToList(), booking.Clients.Count, span,
                stepMinutes, leastMinutes))
            Write(booking, Even(span, booking.Clients.Count, stepMinutes));
    }

    /// <summary>Expresses the drag's slices as the booking's per-client minutes.</summary>
    public static void Write(ApptBookRequest booking, IReadOnlyList<int> slices)
    {
        booking.BillingSplit = ApptBillingSplit.PerClient;
        for (var i = 0; i < booking.Clients.Count; i++)
            booking.Clients[i].Minutes = i < slices.Count ? slices[i] : null;
    }

    /// <summary>Returns a booking to a shared split, dropping its per-client minutes.</summary>
    public static void Share(ApptBookRequest booking)
    {
        booking.BillingSplit = ApptBillingSplit.Shared;
        foreach (var c in booking.Clients) c.Minutes = null;
    }

    private static IReadOnlyList<int> Place(
        IReadOnlyList<int> slices, int cut, int minutes, int leastMinutes)
    {
        var cuts = CutsOf(slices).ToList();
        if (cut < 0 || cut >= cuts.Count) return slices;

        var span = slices.Sum();
        var lo = (cut == 0 ? 0 : cuts[cut - 1]) + leastMinutes;
        var hi = (cut == cuts.Count - 1 ? span : cuts[cut + 1]) - leastMinutes;
        // When the neighbours are closer than two floors apart, the slices are returned unchanged
        // rather than forced into a placement that breaks the floor.
        if (hi < lo) return slices;

        // Clamping keeps both adjacent slices at least leastMinutes. No grid snap happens here;
        // callers that want the grid snap before calling.
        cuts[cut] = Math.Clamp(minutes, lo, hi);
        return SlicesOf(cuts, span);
    }
}
