using Raldalio.Core.Enums;

namespace Raldalio.Core.Teams;

/// <summary>
/// The teams the system builds, the same for every organisation, and the rules for who may
/// be in one.
/// </summary>
public static class SystemTeams
{
    /// <summary>
    /// The most people one system team holds.
    /// </summary>
    public const int MaxMembers = 50;

    /// <summary>The line both the save and the page say when a member is not current staff.</summary>
    public const string StaffOnly = "Only current staff can be in a system team.";

    /// <summary>The line for a team that is not a system team.</summary>
    public const string NotOne = "That is not a system team.";

    /// <summary>
    /// Whether a team is kept apart from the people fields.
    /// </summary>
    public static bool IsApart(SystemTeamRole role) => Apart.Contains(role);

    /// <summary>The team's name as the pages show it.</summary>
    public static string Name(SystemTeamRole role) =>
        role switch
        {
            SystemTeamRole.Payroll => "Payroll",
            _ => role.ToString(),
        };

    /// <summary>
    /// What the team does, shown under its name. Empty where the page shows none.
    /// </summary>
    public static string Job(SystemTeamRole role) =>
        role switch
        {
            SystemTeamRole.Payroll => "Who does the pays",
            _ => string.Empty,
        };

    /// <summary>The short mark a team's chip wears: a chip line has no width for the name.</summary>
    public static string Badge(SystemTeamRole role) =>
        role switch
        {
            SystemTeamRole.Payroll => "PY",
            _ => "ST",
        };

    /// <summary>The line a save stamps when it would put more than <see cref="MaxMembers"/> in a team.</summary>
    public static string TooMany => $"A system team can have up to {MaxMembers} people.";

    /// <summary>
    /// Why a full member set would be refused, from its size and how many are not staff.
    /// Null when both are satisfied.
    /// </summary>
    public static string? MembersRefusal(int members, int notStaff) =>
        notStaff > 0 ? StaffOnly
        : members > MaxMembers ? TooMany
        : null;

    /// <summary>The teams kept apart from the people fields.</summary>
    public static readonly IReadOnlyList<SystemTeamRole> Apart =
    [
        SystemTeamRole.Payroll,
    ];
}
