namespace Raldalio.Core.Houses;

/// <summary>
/// Where a staff member's association with a house is. Two of these are
/// manager holds rather than timed states: <see cref="Starting"/> until someone opens
/// it, and <see cref="Ending"/> while the handover note is written. The dates deliver
/// each one.
/// </summary>
public enum StintState : byte
{
    /// <summary>In hand — when it opens, who is supporting which residents and people see it is their house.</summary>
    Starting = 1,
    /// <summary>Live — someone's own house.</summary>
    Open = 2,
    /// <summary>In hand — until the handover note is written, which closes it.</summary>
    Ending = 3,
    /// <summary>Done — never shown, because you never supported from somewhere you had already left.</summary>
    Ended = 4,
    Upcoming = Starting,
    Removed = Ended,
}
