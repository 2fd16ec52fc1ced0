namespace Raldalio.Core.Roster;

/// <summary>
/// The bands drawn behind a timeline row. Where They Are's zone click wrote the
/// "single unavailable reason" directly — the only place a 2C
/// write simplified rather than resolved — the view states it
/// and the click opens the editor. A different rendering of the same
/// underlying data than 2C's, which is the point.
/// <para>
/// Bands 1-6 the old calendar already drew (2C's ROSTER_TIMELINE code,
/// RosteringDataObject.vb:5233-5293).
/// </para>
/// </summary>
public enum AbsenceZone : byte
{
    /// <summary>
    /// Bands 1-6 are the old calendar's bands. Values 7 and above are new.
    /// </summary>
    Leave = 1,
    LeaveAsked = 2,
    Unavailable = 3,
    Lunch = 4,
    Reserved = 5,
    ClientAway = 6,
    Available = 7,
    /// <summary>Available, but the worker is asking for more work — could cover for someone.</summary>
    CouldCover = 8,
    NotOffered = 9,
    ApprovedLeave = Leave,
    PendingLeave = LeaveAsked,
    Avoid = Reserved,
    OfferedCover = CouldCover,
    OutsideHours = NotOffered,
    Other = Unavailable,
    Leaving = ClientAway,
    Mandatory = 11,
    Optional = 12,
    Availability = Available,
    AvailabilityHold = CouldCover,
    Break = Lunch,
}
