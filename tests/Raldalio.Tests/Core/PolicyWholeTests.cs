/*
 * Checks whole-policy rules: which problem a brief reports, and how a count of block kinds is
 * worded.
 */
using Raldalio.Core.Governance;

namespace Raldalio.Tests.Core;

public class PolicyWholeTests
{
    /// <summary>
    /// A blank purpose is reported first. Laws or notes one character over their maximum give a
    /// message naming them; otherwise there is no problem.
    /// </summary>
    [Theory]
    [InlineData("  ", "", "", "Say what")]
    [InlineData("Safe driving", "", "", null)]
    [InlineData("Safe driving", "x", "", "laws")]
    [InlineData("Safe driving", "", "n", "notes")]
    public void A_brief_needs_a_purpose_and_keeps_to_its_lengths(string purpose, string laws, string notes, string? problem)
    {
        var brief = new PolicyBrief
        {
            Purpose = purpose,
            Laws = laws.Length > 0 ? new string('x', PolicyWhole.MaxLaws + 1) : "",
            Notes = notes.Length > 0 ? new string('n', PolicyWhole.MaxNotes + 1) : "",
        };
        var said = PolicyWhole.BriefProblem(brief);
        if (problem is null) Assert.Null(said);
        else Assert.Contains(problem, said);
    }

    [Fact]
    public void Counts_name_each_kind_there_is()
    {
        PolicyBlock B(PolicyBlockKind k) => new(PolicyText.NewId(), k, "x");
        // Kinds are counted with plurals and joined with commas and a final "and"; no blocks reads
        // "Nothing written".
        Assert.Equal("1 heading, 2 clauses and 1 bullet",
            PolicyWhole.Counts([B(PolicyBlockKind.Heading), B(PolicyBlockKind.Clause), B(PolicyBlockKind.Clause), B(PolicyBlockKind.Bullet)]));
        Assert.Equal("Nothing written", PolicyWhole.Counts([]));
    }
}
