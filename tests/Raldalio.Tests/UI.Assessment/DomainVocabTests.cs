/*
 * Checks DomainVocab.RiskLevel, which turns a likelihood and a severity into "Low", "Medium" or
 * "High". A risk with either axis left at its default value gets null.
 */
using EvtaRel.UI.Profile.Assessment.Domain;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.UI.Assessment;

public class DomainVocabTests
{
    [Theory]
    [InlineData(MyPlanRiskProbability.Improbable, MyPlanRiskSeverity.Marginal, "Low")]
    [InlineData(MyPlanRiskProbability.Occasional, MyPlanRiskSeverity.Critical, "High")]
    [InlineData(MyPlanRiskProbability.Probable, MyPlanRiskSeverity.Marginal, "Medium")]
    public void Risk_level_reads_the_likelihood_by_severity_matrix(MyPlanRiskProbability likelihood, MyPlanRiskSeverity severity, string level)
        => Assert.Equal(level, DomainVocab.RiskLevel(likelihood, severity));

    [Fact]
    public void A_risk_with_an_axis_not_rated_has_no_level()
    {
        // The enum's default value counts as not rated, and either axis left at that value gives
        // null.
        Assert.Null(DomainVocab.RiskLevel(default, MyPlanRiskSeverity.Critical));
        Assert.Null(DomainVocab.RiskLevel(MyPlanRiskProbability.Probable, default));
    }
}
