namespace Raldalio.Core;

/// <summary>Where a leave cover stands on a day.</summary>
public enum LeaveCoverState
{
    Asked,
    Accepted,
    Declined,
    Lapsed,
    EndedEarly,
    Finished,
    Ended = EndedEarly
}
