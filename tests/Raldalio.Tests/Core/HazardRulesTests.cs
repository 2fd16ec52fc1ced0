/*
 * Checks how HazardRules.OverallRisk combines a likelihood and a consequence into one risk level.
 */
using Raldalio.Core;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Core;

public class HazardRulesTests
{
    /// <summary>
    /// The table is not symmetric: Low likelihood with Medium consequence gives Low, while High
    /// likelihood with Low consequence gives Medium.
    /// </summary>
    [Theory]
    [InlineData(RiskLevel.Low, RiskLevel.Low, RiskLevel.Low)]
    [InlineData(RiskLevel.Low, RiskLevel.Medium, RiskLevel.Low)]
    [InlineData(RiskLevel.Medium, RiskLevel.Medium, RiskLevel.Medium)]
    [InlineData(RiskLevel.Medium, RiskLevel.High, RiskLevel.High)]
    [InlineData(RiskLevel.High, RiskLevel.Low, RiskLevel.Medium)]
    public void OverallRisk_combines_likelihood_and_consequence(RiskLevel likelihood, RiskLevel consequence, RiskLevel expected)
    {
        Assert.Equal(expected, HazardRules.OverallRisk(likelihood, consequence));
    }
}
