using System;

using Raldalio.Core.Roster;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// A 'zone' on a person's roster - an availability pattern, a full-absence range or an
/// excluded day - opened from its bar on the grid. Key is the bar that was
/// clicked, kept so the clicked copy can be marked; IsClient says whose roster it
/// is; PersonId whose whoever-is-shown is, for the visits within it.
/// </summary>
public sealed record ZoneSlide : RosterSlide
{
    /// <summary>
    /// Null leaves no copy of the bar marked; the zone still opens from Zone, Start and End.
    /// </summary>
    public string? Key { get; init; }
    /// <summary>
    /// Required, since every zone belongs to someone's roster.
    /// </summary>
    public required int PersonId { get; init; }
    public bool IsClient { get; init; }
    public AbsenceZone? Zone { get; init; }
    public DateTime? Start { get; init; }
    public DateTime? End { get; init; }
}
