/*
 * Checks that HelpGuideSearch.Terms drops filler words, punctuation and repeats, and falls back to
 * the filler when nothing else is left.
 */
using Raldalio.Application.Help;

namespace Raldalio.Tests.Application;

public class HelpGuideSearchTests
{
    [Theory]
    [InlineData("How do I \"book\" a shift?", new[] { "book", "shift" })]
    [InlineData("how do I", new[] { "how", "do", "I" })]
    [InlineData("Shift shift", new[] { "Shift" })]
    [InlineData("   ", new string[0])]
    public void Terms_drop_filler_unless_nothing_else_is_left(string words, string[] terms)
        => Assert.Equal(terms, HelpGuideSearch.Terms(words));

    [Fact]
    public void Terms_read_only_the_first_characters()
        => Assert.Equal(["roster", "ca"], HelpGuideSearch.Terms("roster cancel", most: 9));
}
