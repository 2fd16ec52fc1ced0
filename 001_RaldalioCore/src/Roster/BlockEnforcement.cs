namespace Raldalio.Core.Roster;

/// <summary>
/// How a conflict rule bites when the arrangement window crosses it.
/// Personal blocks are always Warn in 2D's UI.
/// </summary>
public enum BlockEnforcement : byte
{
    /// <summary>
    /// Values rise in strictness.
    /// </summary>
    Warn = 1,
    Block = 2,
    BlockWithOverride = 3,
    AutoDecline = BlockWithOverride,
    Booked = 5,
    BreakBarrier = 6,
    HardSlot = 7,
    WarnOnBook = Warn,
}
