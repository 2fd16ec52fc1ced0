using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Comms;

namespace Raldalio.Tests.Client.Rules;

/// <summary>What a comms group may be called, and what a tidy says about who has left.</summary>
public class CommsGroupRulesTests
{
    private static readonly CommsGroupDto[] Groups = [new() { Id = 1, Name = "Choir" }, new() { Id = 2, Name = "Drivers" }];

    [Theory]
    [InlineData("  choir ", null, "There is already a group called choir.")]
    [InlineData("CHOIR", 1, null)]      // renaming a group to its own name in another case
    [InlineData("Drivers", 1, "There is already a group called Drivers.")]
    [InlineData("   ", null, CommsGroupRules.NoName)]
    [InlineData("Walkers", null, null)]
    public void A_group_name_must_be_given_and_not_taken(string name, int? self, string? expected) =>
        Assert.Equal(expected, CommsGroupRules.NameProblem(name, Groups, self));

    [Theory]
    [InlineData(0, 0, null)]
    [InlineData(1, 0, "1 person on Choir has left")]
    [InlineData(2, 1, "2 people on Choir have left · 1 is not on your list")]
    public void A_tidy_says_only_what_it_found(int left, int notOnList, string? expected) =>
        Assert.Equal(expected, CommsGroupRules.GoneLine("Choir", left, notOnList));
}
