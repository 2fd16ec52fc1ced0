/*
 * Checks how the parts a plan holds (goals, support needs, risks) are settled and reported.
 */
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Application;

public class PlanHoldsRulesTests
{
    [Fact]
    public void Unset_or_undefined_parts_take_the_seed_and_a_set_part_stays()
    {
        // Goals are unset and risks hold the undefined value 99, so both take the Residential seed
        // (Required and Optional). Support needs were set to Optional and keep it.
        var h = PlanHoldsRules.Of(null, PlanDomainCoverage.Optional, (PlanDomainCoverage)99, ServiceCategory.Residential);
        Assert.Equal(PlanDomainCoverage.Required, h.Goals);
        Assert.Equal(PlanDomainCoverage.Optional, h.SupportNeeds);
        Assert.Equal(PlanDomainCoverage.Optional, h.Risks);
    }

    [Theory]
    [InlineData("facilitated", false, null)]
    [InlineData("direct", true, "Day and Home")]
    public void An_overview_only_route_holds_nothing_and_required_parts_name_their_services(string route, bool holds, string? goalsBy)
    {
        var req = new PlanHoldsRules.Holds(PlanDomainCoverage.Required, PlanDomainCoverage.Optional, PlanDomainCoverage.NotUsed);
        var opt = new PlanHoldsRules.Holds(PlanDomainCoverage.Optional, PlanDomainCoverage.Optional, PlanDomainCoverage.NotUsed);
        // Day and Home require goals and Club only allows them. On the direct route,
        // GoalsRequiredBy names just "Day and Home". The facilitated route holds nothing and names
        // no one.
        var dto = PlanHoldsRules.ForAssessment([new("Day", req), new("Home", req), new("Club", opt)], route);
        Assert.Equal(holds, PlanHoldsRules.FromDto(dto).HoldsAny);
        Assert.Equal(goalsBy, dto.GoalsRequiredBy);
    }
}
