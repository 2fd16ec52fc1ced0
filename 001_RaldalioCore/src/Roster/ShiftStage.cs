namespace Raldalio.Core.Roster;

/// <summary>
/// Where a shift stands for its worker, in the four states decided for mobile.
/// "Upcoming" and "Recent" are windows over these, not stages.
/// </summary>
public enum ShiftStage : byte
{
    /// <summary>On the day, with attendance not started yet.</summary>
    Open = 1,
    /// <summary>Attendance locked, and not yet two hours before the start.</summary>
    Notice = 2,
    /// <summary>The shift has started.</summary>
    UnderWay = 3,
    /// <summary>Attendance has run: complete, part-done, missed or removed.</summary>
    Ended = 4
}
