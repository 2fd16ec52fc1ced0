/*
 * Tests SmartSearchParserV2 with a lookup that has no roles, teams, regions or other entities, so
 * each result comes from the query words alone. They cover police-check phrases, a negated word,
 * text normalising and the no-op predicate extractor.
 */
using Raldalio.Application.Search;
using Raldalio.Core.People;

namespace Raldalio.Tests.Application;

public class SmartSearchParserV2Tests
{
    /// <summary>
    /// Every list comes back empty and RefreshAsync finishes at once, so no word in a query can
    /// match an entity name.
    /// </summary>
    private sealed class NoEntities : IEntityLookup
    {
        private static Task<IReadOnlyList<EntityItem>> None() => Task.FromResult<IReadOnlyList<EntityItem>>([]);
        public Task<IReadOnlyList<EntityItem>> GetRolesAsync() => None();
        public Task<IReadOnlyList<EntityItem>> GetTeamsAsync() => None();
        public Task<IReadOnlyList<EntityItem>> GetRegionsAsync() => None();
        public Task<IReadOnlyList<EntityItem>> GetDistrictsAsync() => None();
        public Task<IReadOnlyList<EntityItem>> GetEthnicitiesAsync() => None();
        public Task<IReadOnlyList<EntityItem>> GetDisabilitiesAsync() => None();
        public Task<IReadOnlyList<EntityItem>> GetLanguagesAsync() => None();
        public Task RefreshAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// The noun comes after the standing ("expired police check"), before it ("police checks
    /// expiring soon"), or with capitals and punctuation ("Police checks: up to date!"). Each form
    /// still gives one standing.
    /// </summary>
    [Theory]
    [InlineData("police checks expiring soon", PoliceCheckStanding.Expiring)]
    [InlineData("expired police check", PoliceCheckStanding.Expired)]
    [InlineData("without a police check", PoliceCheckStanding.Missing)]
    [InlineData("Police checks: up to date!", PoliceCheckStanding.Current)]
    public async Task A_police_check_phrase_sets_the_standing_either_side_of_the_noun(string query, PoliceCheckStanding standing)
    {
        var result = await new SmartSearchParserV2(new NoEntities()).ParseAsync(query);
        Assert.Equal(standing, result.PoliceCheck);
    }

    [Fact]
    public async Task A_negated_word_is_consumed_and_applies_no_filter()
    {
        // "isn't" takes "staff" with it. The result sets no user-type filter, and "staff" is not
        // left behind as a free-text term.
        var result = await new SmartSearchParserV2(new NoEntities()).ParseAsync("isn't staff");
        Assert.Null(result.UserType);
        Assert.DoesNotContain("staff", result.TextTerms);
    }

    [Fact]
    public void Normalize_keeps_email_marks_and_splits_other_punctuation()
        => Assert.Equal("ann@x.co bob", SmartSearchParserV2.Normalize("  Ann@X.co, (Bob) "));

    [Fact]
    public async Task The_no_op_extractor_falls_back_to_the_text_it_was_given()
    {
        // The no-op extractor finds no dates, even in "born after 1960", and hands back the whole
        // input as the name text.
        ISmartSearchPredicateExtractor extractor = new NoOpSmartSearchPredicateExtractor();
        var result = await extractor.ExtractAsync("born after 1960");
        Assert.False(result.Dates.HasAny);
        Assert.Equal("born after 1960", result.NameText);
    }
}
