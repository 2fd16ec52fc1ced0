namespace Raldalio.Application.DTOs.Meetings;

/// <summary>
/// What came of asking, the stage a person is at. Away lets a setting away show on a
/// roll without counting against anyone.
///
/// The numbers are stored, so they must keep their meaning.
/// </summary>
public enum MeetingRegisterStanding
{
    /// <summary>
    /// The numbers are stored; add new standings with new numbers and never reuse one.
    /// </summary>
    Came = 1,
    Followed = 2,
    DidNotCome = 3,
    Excused = 4,
    WalkIn = 5,
    Away = 6,
    Attended = Came,
    CoveredAnother = Followed,
    NotAttended = DidNotCome,
    WalkedIn = WalkIn,
}
