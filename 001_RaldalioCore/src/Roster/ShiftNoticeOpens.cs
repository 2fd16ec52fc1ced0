namespace Raldalio.Core.Roster;

/// <summary>
/// The cohort's two popup triggers, switchable by any ticker — so at the cohort that choice
/// is settled already (the pool reading, the mirrors' opens-the-shift reading);
/// exposed on the document because the reading IS the choice
/// over the shared popup trigger and every reader reads it.
/// The cut-off is always these values.
/// </summary>
public enum ShiftNoticeOpens : int
{
    /// <summary>The connection is supporting (EffectiveFrom/Until) — “opens the shift” (default).</summary>
    Shift = 0,
    /// <summary>The work week — “opens the roster”: a still-NotYetOpen visit inside midnight's overnight window, from the decision's instant through level change + 1:00, and through the then-current supporting roster's supports (what the page's insert chose from those three's grades). Arrival modules signal change through this too; calls, text and the item surfaces still use session dates — the named rungs.</summary>
    Roster = 1,
}
