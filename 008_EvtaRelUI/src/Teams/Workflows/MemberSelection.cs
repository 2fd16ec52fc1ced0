namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// One selectable person, for the picker that adds members to a team.
/// </summary>
public sealed class MemberPick
{
    /// <summary>How many teams the person is already in, which decides whether the picker needs to ask.</summary>
    public int TeamCount { get; init; }

    public required int UserId { get; init; }

    public required string Name { get; init; }

    public required string Abbr { get; init; }

    public required string Role { get; init; }

    public bool IsTerminated { get; init; }

    /// <summary>Teams the person already belongs to, for the note beside their name.</summary>
    public required IReadOnlyList<int> OtherTeamIds { get; init; }

    /// <summary>The same teams as names, for the ask the picker makes.</summary>
    public required IReadOnlyList<string> OtherTeamNames { get; init; }

    /// <summary>Whether the person is in no team yet.</summary>
    public bool NoTeamYet => TeamCount == 0;

    /// <summary>What is shown beside a name: the team by name when there is one, a count when
    /// there are several.</summary>
    public string ContextTag => NoTeamYet
        ? "No team yet"
        : TeamCount == 1
            ? "In " + (OtherTeamNames.FirstOrDefault() ?? "1 team")
            : $"In {TeamCount} teams";

    /// <summary>Whether the ask should be shown for this person at all.</summary>
    public bool ShowAsk => IsPicked && TeamCount > 0;

    /// <summary>The ask itself, once someone has been picked and turns out to be in other teams.</summary>
    public string AskLine => TeamCount == 1
        ? $"{Name} is already in {OtherTeamNames.FirstOrDefault() ?? "another team"}."
        : $"{Name} is already in {TeamCount} teams.";

    public string KeepLabel => TeamCount <= 1 ? "Keep both" : "Keep them all";

    /// <summary>
    /// The count, and not the list of names, decides the wording; with no names the fallback is
    /// used.
    /// </summary>
    public string RemoveLabel => TeamCount <= 1
        ? "Remove from " + (OtherTeamNames.FirstOrDefault() ?? "the other team")
        : "Remove from the others";

    public bool IsPicked { get; set; }

    /// <summary>Set from the ask, to take the person out of their other teams.</summary>
    public bool RemoveFromOthers { get; set; }
}

/// <summary>
/// One member of the team, and the consequence of removing them.
/// </summary>
public sealed class MemberRemove
{
    public required int UserId { get; init; }

    public required string Name { get; init; }

    public required string Abbr { get; init; }

    public required string Role { get; init; }

    public required RemoveRowState State { get; init; }

    public int TeamCount { get; init; }

    public bool IsTerminated { get; init; }

    public bool IsMarked { get; set; }

    public bool IsAsking { get; set; }

    public TeamOption? MoveTarget { get; set; }

    public bool IsMoving => MoveTarget is not null;

    /// <summary>Shown on an ordinary member's row, with the number of teams they are in.</summary>
    public string? CountChip =>
        State != RemoveRowState.Member || IsTerminated
            ? null
            : $"In {TeamCount} teams";

    public string? LeaderLine =>
        State == RemoveRowState.Leader
            ? $"{Name} leads this team and cannot be removed from it. Change the leader first."
            : null;

    /// <summary>Whether the row can be marked for removal: a member's or a terminated person's.</summary>
    public bool ShowRemoveToggle => State is RemoveRowState.Member or RemoveRowState.Terminated;

    /// <summary>The move button, on a row whose removal would leave the person with nothing.</summary>
    public bool ShowMove => State == RemoveRowState.OnlyTeam;

    /// <summary>
    /// The state of the row comes before its kind: a row that is moving or marked shows that,
    /// whatever its buttons would be.
    /// </summary>
    public string ButtonLabel => IsMoving ? "Moving" : IsMarked ? "Removing" : !ShowMove ? "Remove" : "Move…";

    public string AskLine => $"{Name} is in this team only, and everyone must be in at least one. Choose the team they move to.";

    /// <summary>
    /// Moving into another team also makes that team the person's primary team.
    /// </summary>
    public string? MoveLine => MoveTarget is not null ? $"{Name} moves to {MoveTarget.Name}. {MoveTarget.Name} becomes their primary team." : null;
}
