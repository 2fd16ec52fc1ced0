using System;
using System.Collections.Generic;

using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Identifies the visit a travel time ends at, for marking the selected one.
/// </summary>
public sealed record TravelGapAt(string Key, DateTime Day);

/// <summary>
/// A selected travel gap, keyed by the gap itself so the panel stays when several
/// clicks resolve to the same one. Steps is what the coloured path shows - every
/// walk along the day, in order, straight line then driving - each with its own way
/// back and forth; Day pins the pair of trips the selected walk rode (its departure,
/// its arrival). OffRoster marks a walk the day's settings leave off the map, set in
/// the panel rather than at creation because it changes with a rule that outlived it.
/// </summary>
public sealed record TravelGapSlide(int WorkerId, TravelGapAt At,
    IReadOnlyList<TravelGapAt>? Steps = null, bool OffRoster = false)
    : RosterSlide
{
    /// <summary>
    /// Returns null when the band carries no gap, so a click on a band without one leaves nothing
    /// selected. The gap is pinned to the date of the next start, the visit it ends at, not to the
    /// day it leaves from; a gap running past midnight belongs to the following day.
    /// </summary>
    public static TravelGapSlide? Of(GridSpare.Band band) => band.Gap is { } gap
        ? new TravelGapSlide(gap.WorkerId, new TravelGapAt(gap.Key, gap.NextStart.Date))
        : null;
}
