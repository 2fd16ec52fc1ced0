namespace Raldalio.Core.Roster;

/// <summary>What happened on a given date to an action agreed earlier.</summary>
public enum SupervisionActionState : byte
{
    /// <summary>
    /// This starts at 1. Open is the initial state.
    /// </summary>
    Open = 1,
    Done = 2,
    CarryOn = 3,
    Dropped = 4,
    Carried = CarryOn,
}
