/*
 * Checks how plan coverage settings from several types combine, and how ratings are parsed and
 * formatted. It also checks the note written for a coverage row.
 */
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using static Raldalio.Application.Plan.PlanCoverageRules;

namespace Raldalio.Tests.Application;

public class PlanCoverageRulesTests
{
    [Fact]
    public void Combining_types_takes_required_over_optional_and_unites_the_ratings()
    {
        var a = new TypeSettings(new Dictionary<int, PlanDomainCoverage> { [1] = PlanDomainCoverage.NotUsed, [2] = PlanDomainCoverage.Required }, [4, 2]);
        var b = new TypeSettings(new Dictionary<int, PlanDomainCoverage> { [2] = PlanDomainCoverage.Optional }, [1]);
        // Domain 2 is listed twice and comes out once. Domain 1 is NotUsed in a and unset in b,
        // and comes out Optional, as does domain 3, which is unset in both. Required wins over
        // Optional for domain 2. Ratings [4, 2] and [1] unite sorted as [1, 2, 4].
        var c = Combine([1, 2, 3, 2], [a, b]);
        Assert.Equal(PlanDomainCoverage.Optional, c.Domains[1]);
        Assert.Equal(PlanDomainCoverage.Required, c.Domains[2]);
        Assert.Equal(PlanDomainCoverage.Optional, c.Domains[3]);
        Assert.Equal([1, 2, 4], c.ObjectiveRatings);
    }

    [Theory]
    [InlineData(" 3, 1,x,9,3 ", "1,3")]
    [InlineData(null, "")]
    public void Ratings_keep_one_to_five_in_order(string? csv, string formatted)
        => Assert.Equal(formatted, FormatRatings(ParseRatings(csv)));

    [Theory]
    [InlineData(3, "All 3 domains · 1 required · objective required at 1 and 2")]
    [InlineData(8, "3 domains · 1 required · objective required at 1 and 2")]
    public void A_row_note_counts_only_needed_domains(int domainCount, string note)
        => Assert.Equal(note, RowNote(domainCount,
            [PlanDomainCoverage.Required, PlanDomainCoverage.Optional, PlanDomainCoverage.Optional, PlanDomainCoverage.NotUsed], [1, 2]));
}
