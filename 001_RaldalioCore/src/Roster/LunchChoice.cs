namespace Raldalio.Core.Roster;

/// <summary>
/// Raldalio Skywire's two columns: 'Lunch' (client away) and 'Break' (worker's own time) — presentation's words for the
/// worker's choice (the new roster's own strings). The
/// break rows and lunch rows in the data are the same shape (worker driver);
/// what the choice says is who is elsewhere and which break applies to them.
/// </summary>
public enum LunchChoice : byte
{
    /// <summary>Lunch — the client goes away and that block is the worker's own.</summary>
    WithClient = 1,
    /// <summary>Break — both stay and the worker's own (unpaid) break applies.</summary>
    OwnBreak = 2,
    Paid = WithClient,
    Unpaid = OwnBreak,
    One = WithClient,
    Two = OwnBreak,
}
