namespace Raldalio.Core.Enums;

/// <summary>
/// What an objective is for. Goal: desired outcome, NDCA five categories apply.
/// SupportNeed: removes a barrier, nil selectable categories, excluded from Achieved by any automation.
/// MedicationTracking: functioning as intended, same lifecycle, excluded from NDCA/@Complies.
/// </summary>
public enum MyPlanObjectiveType
{
    /// <summary>
    /// Goal is zero, so an unset type is a Goal.
    /// </summary>
    Goal = 0,
    SupportNeed = 1,
    MedicationTracking = 2,
    Objective = Goal,
    None = Goal,
    Desire = Goal,
    Need = SupportNeed,
    CareSupport = SupportNeed,
    NeedForSupport = SupportNeed,
    NeedToBeSupported = SupportNeed,
}
