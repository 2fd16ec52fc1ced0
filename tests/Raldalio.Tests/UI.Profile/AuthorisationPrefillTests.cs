/*
 * Checks AuthorisationPrefillRules.Read, which fills the authorisation form from a service
 * authorisation line. It reports which fields it filled, which are missing and which it dropped.
 */
using Raldalio.Client.Import;

namespace Raldalio.Tests.UI.Profile;

/// <summary>What a dropped service authorisation fills on the form, and what it says it left out.</summary>
public class AuthorisationPrefillTests
{
    /// <summary>
    /// Every page starts on 2 March 2026, is reviewed on 1 March 2027 and awards 12 units; only the
    /// frequency varies.
    /// </summary>
    private static ServiceAuthorisationLine Page(string frequency) => new()
    {
        StartDate = new DateTime(2026, 3, 2), ReviewDate = new DateTime(2027, 3, 1), Units = 12, Frequency = frequency,
    };

    [Theory]
    [InlineData("Per week", false, PrefillState.Read, "Weekly hours", null, null)]
    [InlineData("Annual allocation", true, PrefillState.Read, "Allocation units", null, null)]
    [InlineData("Per week", true, PrefillState.Partial, "Period from", "Allocation units", "Weekly hours")]
    public void The_awarded_figure_lands_where_the_line_measures_it(string frequency, bool funded, PrefillState state,
        string filled, string? missing, string? dropped)
    {
        // A per-week line on an unfunded service fills Weekly hours. An annual allocation on a
        // funded service fills Allocation units. A per-week line on a funded service drops Weekly
        // hours and leaves Allocation units missing, so the fill is only Partial.
        var outcome = AuthorisationPrefillRules.Read(Page(frequency), funded, new DateTime(2026, 2, 20));

        Assert.Equal(state, outcome.State);
        Assert.Contains(filled, outcome.Filled);
        Assert.Equal(missing is null ? [] : new[] { missing }, outcome.Missing);
        Assert.Equal(dropped is null ? [] : new[] { dropped }, outcome.Dropped);
    }

    [Fact]
    public void No_line_reads_as_an_unreadable_file()
    {
        // A null line reads as Unreadable, but it still carries an evidence line.
        var outcome = AuthorisationPrefillRules.Read((ServiceAuthorisationLine?)null, true, null);

        Assert.Equal(PrefillState.Unreadable, outcome.State);
        Assert.NotNull(outcome.EvidenceLine);
    }
}
