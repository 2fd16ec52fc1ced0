namespace Raldalio.Core.Roster;

/// <summary>
/// The five reasons a worker can record, in the order they are
/// offered. Two of them are what the client said no to or no longer needs;
/// the others are anything else — what fed a miss count in the prototype, and
/// still must. A refusal is a decision, not a shortfall, and keeps its reason's
/// words intact for the client to read (worker driver).
/// </summary>
public enum RoutineNotDoneReason : byte
{
    /// <summary>The client refused this task today — does not feed the miss count.</summary>
    ClientDeclined = 1,
    /// <summary>No longer needed for this client — does not feed the miss count.</summary>
    NotNeeded = 2,
    /// <summary>Cut short on time.</summary>
    NotEnoughTime = 3,
    /// <summary>Another worker had already done it.</summary>
    SomeoneElseDid = 4,
    /// <summary>Anything else, with the worker's own note.</summary>
    Other = 5,
}
