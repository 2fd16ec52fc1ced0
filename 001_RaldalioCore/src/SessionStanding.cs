namespace Raldalio.Core;

/// <summary>Where a session stands.</summary>
public enum SessionStanding
{
    Valid,
    Absent,
    Invalid,
    Ended,
    TimedOut,
    Blocked = 5,
    Removed = 6
}
