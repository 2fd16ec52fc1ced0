namespace Raldalio.Core.Roster;

/// <summary>
/// The state of one appointment's attendance at a moment that is given, never
/// the clock — the world's (D81.7.1, D81.7.3): where an honest absent phone
/// reads as not started rather than as a part-run appointment. No level of
/// this type is stored (D81.7.3).
/// <para>
/// Replaces the 2C values the structure plan invented (C22.1) — Closed,
/// Removed and Pending are not this platform's set (part-4 V23.10.3,
/// Decisions D90.7.2, cohort redemption BG3.4.1).
/// </para>
/// </summary>
public enum AttendanceStatus : byte
{
    /// <summary>
    /// Before the arrival window opens: nothing is due and the board shades
    /// it quietly (part-4 V23.10.3 5B.2.2, X-59.2, D90.7.2).
    /// </summary>
    NotYetOpen = 1,
    /// <summary>
    /// The window is open and the record still empty: the board gives it
    /// pre-arrival shading before the covered start, amber after it
    /// (5B.4, X-44, pinned D100.1).
    /// </summary>
    Open = 2,
    /// <summary>Checked in, still on site — inside the arrival window, or the no-check-out waiting (D81.7.5).</summary>
    CheckedIn = 3,
    /// <summary>Checked in and out — the good complete one (D81.7.5).</summary>
    CheckedOut = 4,
    /// <summary>The evening has passed and there is no record at all (D81.7.5, D71.2.9.2).</summary>
    Missed = 5,
    /// <summary>Checked in, never checked out, the shift's day is past, and something was due to be written at check-out — the trigger of the no-check-out exception (D81.7.6); upgrades through Ready to close to No check-out accepted 2A.</summary>
    NoCheckOut = 6,
    /// <summary>A pre-arrival phone of either kind (D81.7.4, Decisions 2D.14, 2D.17).</summary>
    NotGoingAhead = 7,
    /// <summary>Nothing was due at check-out, so there is no closing fact to gather (D81.7.4).</summary>
    NoCheckInNeeded = 8,
    /// <summary>A correction withdrew the only record there was (D81.7.4).</summary>
    Removed = 9,
    Cancelled = NotGoingAhead,
    Declined = Removed,
    ForgotToCheckOut = NoCheckOut,
    Signed = NoCheckInNeeded,
    TellWhenLeft = 10,
    Left = CheckedOut,
}
