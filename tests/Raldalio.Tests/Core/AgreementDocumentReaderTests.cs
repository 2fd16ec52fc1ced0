/*
 * Checks how stored sections and goals are read into printed goal groups. Each goal section type
 * maps to one group and title. A goal is kept under a section only when its group number matches,
 * and, for domain sections, its domain does too.
 */
using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Core;

public class AgreementDocumentReaderTests
{
    /// <summary>
    /// The goal's group is the section type cast to int and its number equals its id, so asserting
    /// the number shows which goal was kept.
    /// </summary>
    static StoredGoal Goal(int id, SaSectionType group, int? domain = null) =>
        new(id, (int)group, id, "Goal " + id, "", "", "", domain);

    [Theory]
    [InlineData(SaSectionType.ActiveGoals, AgreementGoalGroup.Current, "Active goals")]
    [InlineData(SaSectionType.AchievedGoals, AgreementGoalGroup.Achieved, "Achieved goals")]
    [InlineData(SaSectionType.EndedGoals, AgreementGoalGroup.Stopped, "Goals no longer being worked on")]
    public void A_goal_section_prints_its_stored_goals_under_its_group(SaSectionType type, AgreementGoalGroup group, string title)
    {
        // The second goal's group is ActiveGoals plus 100, which matches no section, so it must be
        // dropped from the single block.
        var doc = AgreementDocumentReader.Read("P", "S", "A",
            [new StoredSection(type, 1, "Goals", null!, "")], [Goal(1, type), Goal(2, SaSectionType.ActiveGoals + 100)]);
        var block = Assert.Single(doc.Groups);
        Assert.Equal((group, title), (block.Group, block.Title));
        Assert.Equal(1, Assert.Single(block.Goals).Number);
    }

    [Fact]
    public void A_domain_goal_section_keeps_only_its_domain_goals()
    {
        var doc = AgreementDocumentReader.Read("P", "S", "A",
            [new StoredSection(SaSectionType.DomainActiveGoals, 1, "Health", null!, "", DomainId: 7)],
            [Goal(1, SaSectionType.DomainActiveGoals, 7), Goal(2, SaSectionType.DomainActiveGoals, 8)]);
        Assert.Equal(new[] { 1 }, Assert.Single(doc.Groups).Goals.Select(g => g.Number));
    }
}
