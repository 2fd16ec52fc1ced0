namespace Raldalio.Core.Houses;

/// <summary>The work one change to one house's drivers asks of the team behind it.</summary>
public static class HouseTeamKeeping
{
    /// <summary>The management team that keeps the people the drivers gave a house.
    /// Only named people are kept: a role of itself, like carers, names none, and a
    /// house whose every need a role fills comes out with an empty team rather than
    /// no team at all.</summary>
    public static HouseTeamKeeping.Plan Work(int? leaderId, IReadOnlyCollection<int> members, IReadOnlyList<Need> needs, IReadOnlyCollection<Need> marked)
    {
        // The leader is counted as needed without being added, so a leader outside the team is
        // never put on it by this pass, only kept if already there.
        var needed = needs.Select(n => n.UserId).ToHashSet();
        if (leaderId is { } leader) needed.Add(leader);

        var held = members.ToHashSet();
        // Duplicates in needs collapse to one add; sorting by id gives the same plan for the same
        // input whatever order the needs came in.
        var add = needs.Select(n => n.UserId).Where(id => !held.Contains(id)).Distinct().Order().ToList();
        // Anyone held who is neither the leader nor named by a need is removed, so an empty needs
        // list with no leader removes the whole team.
        var remove = held.Where(id => !needed.Contains(id)).Order().ToList();
        // Needs are compared by record value, so a need counts as marked only when house, person,
        // kind and driver all match one in marked.
        var unmarked = needs.Where(n => !marked.Contains(n)).Distinct().ToList();
        return new(add, remove, unmarked);
    }

    /// <summary>Whether a person the team holds is still called for when one driver lets
    /// go of them, for the caller to count off the person's drivers before calling.</summary>
    public static bool StillNeeded(int userId, int? leaderId, bool anotherOpenMarker) => userId == leaderId || anotherOpenMarker;

    /// <summary>The message a person is sent for keeping them from a team.</summary>
    public static string Refusal(IReadOnlyList<string> houses) => "Residential keeps this team's members, from the residents and staff of "
        + Join(houses) + ". Add or end them on the house in Residential.";
    /// <summary>The line that says who keeps a member of a house's team, where the house has one.</summary>
    public static string KeptLine(IReadOnlyList<string> houses) => "Kept by Residential: " + Join(houses);

    /// <summary>
    /// With no names the text still reads as a sentence; three names give "A, B and C", with no
    /// comma before "and".
    /// </summary>
    private static string Join(IReadOnlyList<string> names) => names.Count switch
    {
        0 => "its houses",
        1 => names[0],
        _ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1],
    };

    /// <summary>What one house in a team asks of the team's people: a person, the kind
    /// of work that asks for them, and the driver that gave it.</summary>
    public sealed record Need(int HouseId, int UserId, MembershipDriver Kind, int DriverId);

    /// <summary>What a pass asks of a house's team: who to add, who to remove, and
    /// which needs are not yet marked.</summary>
    public sealed record Plan(IReadOnlyList<int> Add, IReadOnlyList<int> Remove, IReadOnlyList<Need> Unmarked)
    {
        /// <summary>True when the change asks nothing of this house's team.</summary>
        public bool UpToDate => Add.Count == 0 && Remove.Count == 0 && Unmarked.Count == 0;
    }
}
