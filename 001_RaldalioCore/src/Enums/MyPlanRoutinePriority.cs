namespace Raldalio.Core.Enums;

/// <summary>
/// Priority of a recurring daily routine. Migrated to MyPlan_Routine_Priority.
/// </summary>
public enum MyPlanRoutinePriority
{
    /// <summary>
    /// MustDo is zero and the most pressing, so a lower value means a higher priority.
    /// </summary>
    MustDo = 0,
    ShouldDo = 1,
    NiceToHave = 2,
    /// <summary>Not used by this agency: it sets no target, so nothing falls short of it.</summary>
    NotUsed = 3,
    Required = MustDo,
    MustOpen = MustDo,
    EveryMark = MustDo,
    High = MustDo,
    TeamLeaderMustKnow = MustDo,
    Normal = ShouldDo,
}
