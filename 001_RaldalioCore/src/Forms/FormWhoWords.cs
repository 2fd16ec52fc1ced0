namespace Raldalio.Core.Forms;

/// <summary>
/// Wording shown to the people filling forms in, kept in one place so the designer and the form
/// read the same.
/// </summary>
public static class FormWhoWords
{
    /// <summary>The limiting of who can do a step to the step's own team, after "Only those who lead,".</summary>
    public const string InTheirTeamsSuffix = " in their teams";

    /// <summary>The switch that asks for it.</summary>
    public const string InTheirTeamsLabel = "Only in their teams";

    /// <summary>What it does not mean, next to the switch.</summary>
    public const string InTheirTeamsHint =
        "Only those who lead, or belong to, the team of the person who filled it in or a team above it. " +
        "Teams side by side never see each other's.";

    /// <summary>One of the kinds of who, when there is only ever one person to do it.</summary>
    public const string ManagerHint =
        "One person: the client's manager when the form is about a client, otherwise the manager of whoever filled it in.";

    /// <summary>
    /// What a step can be done by, written for the people who fill it in rather than for
    /// the people who design it. <c>null</c> when the choice says this in its own label.
    /// </summary>
    public static string? ReachHint(FormWho who) => who.Kind switch {
        FormWhoKind.AuthorsManager or FormWhoKind.ClientsTeamLeader => ManagerHint,
        FormWhoKind.Positions => who.InTheirTeams
            ? "Everyone who holds one of these positions in the teams of whoever filled it in. Any one of them can do it."
            : "Everyone who holds one of these positions, in every team. Any one of them can do it.",
        FormWhoKind.Administrators => "Every administrator. Any one of them can do it.",
        _ => null,
    };
}
