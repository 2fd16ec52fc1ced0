/*
 * Checks how the who-sees-what page words one person's reach and groups the teams in it. The reach
 * maps team ids to the reason each team is reached, and the person's own team list sets the
 * display order.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client.Admin;

namespace Raldalio.Tests.Client.Rules;

/// <summary>How far one person sees, and the reason each team is in it.</summary>
public class WhoSeesWhatPersonRulesTests
{
    /// <summary>
    /// Everyone wins over all counts. A depth of 0 gives the "work with" wording. Otherwise teams
    /// and people are counted, singular for one and plural for more.
    /// </summary>
    [Theory]
    [InlineData(true, 0, 1, 1, "Everyone")]
    [InlineData(false, 0, 2, 5, "Only the people they work with")]
    [InlineData(false, null, 1, 3, "1 team, 3 people")]
    [InlineData(false, 2, 2, 1, "2 teams, 1 person")]
    public void The_reach_line_says_the_widest_fact(bool everyone, int? depth, int teams, int people, string expected)
    {
        var reach = new WhoSeesWhatReachDto
        {
            Everyone = everyone, Depth = depth, People = people,
            Teams = Enumerable.Range(1, teams).ToDictionary(i => i, _ => "Member"),
        };
        Assert.Equal(expected, WhoSeesWhatPersonRules.ReachLine(reach));
    }

    [Fact]
    public void Teams_are_grouped_by_the_reason_they_are_reached_in_the_persons_order()
    {
        // Team 9 is in the person's list but not in the reach, so it gets no reason.
        var person = new WhoSeesWhatPersonDto { Teams = [new() { Id = 3 }, new() { Id = 1 }, new() { Id = 2 }, new() { Id = 9 }] };
        var reach = new WhoSeesWhatReachDto { Teams = new() { [1] = "Leads", [2] = "Member", [3] = "Leads" } };

        // Groups names each reason once, Member before Leads. TeamsFor keeps the person's order,
        // so it gives team 3 before team 1.
        Assert.Equal(new[] { "Member", "Leads" }, WhoSeesWhatPersonRules.Groups(reach));
        Assert.Equal(new[] { 3, 1 }, WhoSeesWhatPersonRules.TeamsFor(person, reach, "Leads").Select(t => t.Id));
        // The tree follows the person's teams 3, 1, 2 and 9. Leads reads "Leads it", Member reads
        // "In it", and an unreached team has a null reason.
        Assert.Equal(new string?[] { "Leads it", "Leads it", "In it", null }, WhoSeesWhatPersonRules.Tree(person, reach).Select(t => t.Why));
    }
}
