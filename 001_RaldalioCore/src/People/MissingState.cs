namespace Raldalio.Core.People;

/// <summary>
/// Missing is 0 and is the default state.
/// </summary>
public enum MissingState
{
    Missing = 0,
    Expired = 1,
    Expiring = 2,
    Failed = 3,
    /// <summary>Set aside for now, so it is not chased.</summary>
    Suspended = 4,
    /// <summary>Let off; read the same as suspended.</summary>
    Waived = 5,
}
