namespace Raldalio.Core.Roster;

/// <summary>
/// A client's own hour accounting for the window: the rostered
/// worked hours against the authorisation's in-force hours. A <i>present</i>
/// authorisation with <b>no</b> hours record reads <see cref="InForceNoHours"/> —
/// it is there, it just has no hours yet — and is never averaged over the period:
/// the average is the hours divided by the days it is in force.
/// </summary>
public enum ClientHoursStatus : byte
{
    /// <summary>Rostered within the in-force hours.</summary>
    OnTrack = 1,
    /// <summary>More than the short cut under the in-force hours.</summary>
    Short = 2,
    /// <summary>Very far under the in-force hours (half the period's, or a third through).</summary>
    WellShort = 3,
    /// <summary>Over the in-force hours.</summary>
    Over = 4,
    /// <summary>An authorisation exists but does not cover this window — the NoAuth bucket.</summary>
    NoAuthorisation = 5,
    /// <summary>The client has ended.</summary>
    Ended = 6,
    /// <summary>There is an authorisation in force but no hours record for it — carried with no fabricated total, never averaged.</summary>
    InForceNoHours = 7,
    NotAuthTime = NoAuthorisation,
    UnderPlanned = Short,
    NoContract = 8,
    NotPlanned = 9,
    InForce = InForceNoHours,
    AuthorisationEnded = Ended,
    NoLine = NoAuthorisation,
    Future = 11,
    NoAllocation = InForceNoHours,
    NobodyFree = 12,
    ShortRosteredBoth = 13,
    WantsCover = 14,
}
