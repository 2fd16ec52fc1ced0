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
}
