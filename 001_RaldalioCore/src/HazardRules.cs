using Raldalio.Core.Enums;

namespace Raldalio.Core;

/// <summary>
/// Risk-matrix verdicts for hazard identification.
/// </summary>
public static class HazardRules
{
    /// <summary>Combine likelihood and consequence into an overall risk.</summary>
    public static RiskLevel OverallRisk(RiskLevel likelihood, RiskLevel consequence)
    {
        // The cast relies on the enum's numeric values. If the levels are 1, 2 and 3, then Low
        // with Low scores 1 (Low), Low with Medium scores 2 (Low), Medium with Medium scores 3
        // (Medium), and Medium with High scores 4 (High). Renumbering the enum changes every
        // verdict.
        var score = (int)likelihood + (int)consequence - 1;
        return score switch
        {
            <= 2 => RiskLevel.Low,
            <= 3 => RiskLevel.Medium,
            _ => RiskLevel.High,
        };
    }
}
