namespace Raldalio.Core.Roster;

/// <summary>
/// How much of an own-roster item a person may see — the face level.
/// Three levels only: the organisation reads in
/// full like every other 2D surface. Per client + kind columns only ever replace
/// these entries, default to them exactly, and never grant more than Owner.
/// </summary>
public enum OwnRosterReach : byte
{
    /// <summary>
    /// None is 0, so the default grants no reach. Owner is the most a per-client column may grant.
    /// </summary>
    None = 0,
    Owner = 1,
    SeesAll = 2,
    /// <summary>Work only — the manager of staff.</summary>
    OwnWork = 3,
    /// <summary>Facilitator with Buddy — the order he gave to work it out (carried, 1959-1996).</summary>
    Helps = 4,
    /// <summary>A roster shared to look at: all of it, changing none.</summary>
    ShareView = SeesAll,
    /// <summary>A roster shared to book and change on.</summary>
    ShareWrite = Helps,
    /// <summary>A contractor: their own shifts only.</summary>
    Contractor = OwnWork,
}
