namespace Raldalio.Core.Enums;

/// <summary>
/// Severity for risk assessments; rating total = probability (1-3) × severity (1-3), 1-9.
/// </summary>
public enum MyPlanRiskSeverity
{
    /// <summary>
    /// The value is used as a factor; for example, Occasional with Moderate gives 2 × 2 = 4.
    /// </summary>
    Marginal = 1,
    Moderate = 2,
    Critical = 3,
    None = 0,
    NotRated = None,
    NotSet = None,
    Unset = None,
    Unspecified = None,
}
