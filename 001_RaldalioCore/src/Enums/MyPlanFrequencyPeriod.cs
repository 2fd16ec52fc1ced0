namespace Raldalio.Core.Enums;

/// <summary>
/// The period over which a routine or daily-checkpoint goal repeats.
/// </summary>
public enum MyPlanFrequencyPeriod
{
    /// <summary>
    /// Day is zero, so an unset period repeats daily.
    /// </summary>
    Day = 0,
    Week = 1,
    Fortnight = 2,
    Month = 3,
}
