namespace Raldalio.Core.Enums;

/// <summary>
/// How much support is offered for a goal/need.
/// </summary>
public enum MyPlanSupportLevel
{
    /// <summary>
    /// IndependenceBuilding is zero, so an unset level reads as IndependenceBuilding.
    /// </summary>
    IndependenceBuilding = 0,
    Supervised = 1,
    FullAssistance = 2,
    PreferenceOnly = 3,
    PersonManaged = 4,

    /// <summary>The assessment's words for the middle level: staff are there while they do it.</summary>
    Moderate = Supervised,
    SomeSupport = Supervised,
    Participates = Supervised,
}
