namespace Raldalio.Core.Enums;

/// <summary>
/// Preferred timing band for a routine/goal — used by the (deferred) weekly planner and nudges.
/// Migrated to MyPlan_PreferredTime.
/// </summary>
public enum MyPlanPreferredTime
{
    /// <summary>
    /// EarlyMorning is zero; AsNeeded is last and is not a time band.
    /// </summary>
    EarlyMorning = 0,
    Morning = 1,
    Midday = 2,
    Afternoon = 3,
    Evening = 4,
    Night = 5,
    AsNeeded = 6,
    LateNight = Night,
    Anytime = AsNeeded,
    Any = Anytime,
    Early = EarlyMorning,
}
