namespace Raldalio.Core.Enums;

/// <summary>
/// Probability for risk assessments.
/// </summary>
public enum MyPlanRiskProbability
{
    /// <summary>
    /// Values from 1 to 3 are multiplied by severity; for example, Probable with Critical gives 9.
    /// </summary>
    Improbable = 1,
    Occasional = 2,
    Probable = 3,
    None = 0,
    NotRated = None,
    NotSet = None,
    Unset = None,
    Unspecified = None,
}
