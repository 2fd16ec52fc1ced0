namespace Raldalio.Core.Plan;

/// <summary>
/// Where one step of an arc stands against its own clock and the arc's:
/// Ok inside the step's period, Soon inside the thirty days, Late
/// after — count from when the step came due, never from when it happened.
/// Nothing is ever late of its own accord.
/// </summary>
public enum ChainState
{
    /// <summary>
    /// Ok is 0 and is the default. Values rise with lateness.
    /// </summary>
    Ok = 0,
    Soon = 1,
    Late = 2,
    Done = Ok,
    AttentionSoon = Soon,
    Overdue = Late,
    /// <summary>No step to show: the cell stays uncoloured.</summary>
    None = 3
}
