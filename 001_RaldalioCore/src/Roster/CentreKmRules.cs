using System.Linq;

namespace Raldalio.Core.Roster;

/// <summary>How a stop is described in the old shift record the system writes for payroll.</summary>
public static class CentreKmRules
{
    /// <summary>The agreed trio for one stop: the standing kilometres, else the decided ones, else the routed ones, beside the routed and the decided.</summary>
    public static LegacyKm Of(decimal? routedKm, decimal? decidedKm, decimal? standingKm) =>
        new(standingKm ?? decidedKm ?? routedKm, routedKm, decidedKm);

    /// <summary>The kilometres a day of this ride makes its stops answer to, and the agreed trio those stops put on its record.</summary>
    public static System.Collections.Generic.Dictionary<string, LegacyKm> ForDay(
        System.Collections.Generic.IReadOnlyList<JourneyRules.Stop> stops,
        int? homePlaceId,
        System.Func<int, int, JourneyRules.Route?> route,
        RosterSettings settings,
        System.Collections.Generic.IReadOnlyCollection<JourneyRules.Split>? splits = null)
    {
        // Keyed by stop key, so two stops sharing a key leave only the last one's trio.
        var answers = new System.Collections.Generic.Dictionary<string, LegacyKm>();
        if (stops.Count == 0) return answers;

        var ride = KmOf(stops, homePlaceId, route, settings, splits);
        for (var i = 0; i < stops.Count; i++)
        {
            var stop = stops[i];
            // The ride's own pool for this stop, with every decision in place; null when the walk
            // gave this key no kilometres.
            var pool = ride.TryGetValue(stop.Key, out var km) ? (decimal?)km : null;
            if (!Decided(stop))
            {
                // With no decision the pool is all three: the mileage, the routed and nothing
                // approved.
                answers[stop.Key] = Of(pool, null, pool);
                continue;
            }

            // The pool the centre's answer replaced: the walk over this ordering with every decision but
            // its own, so one stop's answer cannot move another stop's pool.
            var undecided = stops.Select((x, j) => j == i ? x with { Km = null, ExtraClaimedKm = null } : x).ToList();
            // The pool this stop would read if the centre had not decided it; this becomes the
            // record's mileage, not the decided figure.
            var ahead = KmOf(undecided, homePlaceId, route, settings, splits).TryGetValue(stop.Key, out var held) ? (decimal?)held : null;
            // An undecided stop never reaches here, so the approved figure is the decided pool,
            // read as 0 when the walk has none for this key.
            answers[stop.Key] = Of(ahead, pool ?? 0m, ahead);
        }
        return answers;
    }

    /// <summary>The ride's kilometres at every stop, one pool per key: what the walk over these stops reads.</summary>
    private static System.Collections.Generic.Dictionary<string, decimal> KmOf(
        System.Collections.Generic.IReadOnlyList<JourneyRules.Stop> stops,
        int? home,
        System.Func<int, int, JourneyRules.Route?> route,
        RosterSettings s,
        System.Collections.Generic.IReadOnlyCollection<JourneyRules.Split>? splits)
    {
        // Legs are walked over the stops in the order given, so reordering the list changes every
        // pool.
        var legs = JourneyRules.Legs(stops, home, route, s, splits);
        // No handover at all reads as the pairs with no driver, so this walk then costs what it always did.
        var drivers = splits is null || splits.Count == 0
            ? new System.Collections.Generic.Dictionary<string, JourneyRules.Share>()
            : JourneyRules.Shares(stops, legs, splits);
        return JourneyRules.KmByStop(legs, drivers);
    }

    /// <summary>The agreed trio this day's stops answer for their record's kilometres with.</summary>
    public readonly record struct LegacyKm(decimal? Mileage, decimal? CalculatedMileageDirect, decimal? ApprovedMileage)
    {
        /// <summary>
        /// All three null: a stop with nothing to say about kilometres.
        /// </summary>
        public static LegacyKm None { get; } = default;
    }

    /// <summary>Whether the centre has said what this stop travels.</summary>
    public static bool Decided(JourneyRules.Stop stop) => stop.Km is not null;

    /// <summary>The kilometres the day pays the worker: what the centre agreed, else the map's, else what was entered, else none.</summary>
    public static float PaidKm(decimal? approved, decimal? calculated, decimal? mileage) =>
        (float)(approved ?? calculated ?? mileage ?? 0m);
}
