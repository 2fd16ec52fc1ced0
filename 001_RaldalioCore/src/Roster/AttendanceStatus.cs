namespace Raldalio.Core.Roster;

/// <summary>
/// The state of one appointment's attendance at a moment that is given, never
/// the clock — the world's: where an honest absent phone
/// reads as not started rather than as a part-run appointment. No level of
/// this type is stored.
/// <para>
/// Replaces the 2C values the structure plan invented — Closed,
/// Removed and Pending are not this platform's set.
/// </para>
/// </summary>
public enum AttendanceStatus : byte
{
    /// <summary>
    /// Before the arrival window opens: nothing is due and the board shades
    /// it quietly.
    /// </summary>
    NotYetOpen = 1,
    /// <summary>
    /// The window is open and the record still empty: the board gives it
    /// pre-arrival shading before the covered start, amber after it.
    /// </summary>
    Open = 2,
    /// <summary>Checked in, still on site — inside the arrival window, or the no-check-out waiting.</summary>
    CheckedIn = 3,
    /// <summary>Checked in and out — the good complete one.</summary>
    CheckedOut = 4,
    /// <summary>The evening has passed and there is no record at all.</summary>
    Missed = 5,
    /// <summary>Checked in, never checked out, the shift's day is past, and something was due to be written at check-out — the trigger of the no-check-out exception; upgrades through Ready to close to No check-out accepted 2A.</summary>
    NoCheckOut = 6,
    /// <summary>A pre-arrival phone of either kind.</summary>
    NotGoingAhead = 7,
    /// <summary>Nothing was due at check-out, so there is no closing fact to gather.</summary>
    NoCheckInNeeded = 8,
    /// <summary>A correction withdrew the only record there was.</summary>
    Removed = 9,
    Cancelled = NotGoingAhead,
    Declined = Removed,
    ForgotToCheckOut = NoCheckOut,
    Signed = NoCheckInNeeded,
    TellWhenLeft = 10,
    Left = CheckedOut,
}
