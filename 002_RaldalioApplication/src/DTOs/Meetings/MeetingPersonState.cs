namespace Raldalio.Application.DTOs.Meetings;

/// <summary>
/// Where someone in the meeting dialog stands.
/// </summary>
public enum MeetingPersonState
{
    /// <summary>
    /// Numbered from 1, so a default zero is not a valid state.
    /// </summary>
    Clear = 1,
    ToCall = 2,
    Settled = 3,
    Excused = 4,
    OnRoster = 5,
    Away = 6,
    Covered = Settled,
    OnRota = OnRoster,
    StillNeedsRota = ToCall,
    Booked = Away,
    Overridden = Excused,
    /// <summary>On the roster: their Meeting shift is booked.</summary>
    CalledOff = OnRoster,
    Rostered = OnRoster,
    Unchanged = Clear,
}
