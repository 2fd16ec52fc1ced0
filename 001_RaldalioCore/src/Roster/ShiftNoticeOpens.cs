namespace Raldalio.Core.Roster;

/// <summary>
/// The cohort's two popup triggers (5.3.5; part-4 Decisions 5.5), switchable by any ticker — so at the cohort that choice
/// is settled already (D81.7.12's pool reading, the mirrors' opens-the-shift reading);
/// exposed on the document because the reading IS the choice
/// over the shared popup trigger (OJF247-1957, 5.31) and every reader reads it.
/// The cut-off is always these values.
/// </summary>
public enum ShiftNoticeOpens : int
{
    /// <summary>The connection is supporting (EffectiveFrom/Until) — “opens the shift” (default).</summary>
    Shift = 0,
    /// <summary>The work week — “opens the roster” (5.31): a still-NotYetOpen visit inside midnight's overnight window, from the decision's instant through level change + 1:00, and through the then-current supporting roster's supports (what the page's insert chose from those three's grades). Arrival modules signal change through this too (5.31 P6, Diag-5.31-S2-2); calls, text and the item surfaces still use session dates — the named rungs (D12.8).</summary>
    Roster = 1,
}
