namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// A person as the access workflows carry them: one identity shape for every grid on this surface, so a row
/// never has to be translated between control vocabularies.
/// <para>Flag is a short caption printed in the grid's flag column.</para>
/// </summary>
public sealed record AccessPerson(int UserId, string Name, string Abbr, string Role, string? Flag, bool HasNoPrimaryTeam);

/// <summary>
/// A team member as a grid row; <see cref="Tag"/> names a leader or a terminated member.
/// </summary>
public sealed record ReturningPerson(
    int UserId, string Name, string Abbr, string Role, bool IsLeader, bool IsTerminated)
{
    /// <summary>
    /// Leader is checked first, so a member who is both leader and terminated is tagged Leader.
    /// </summary>
    public string? Tag => IsLeader ? "Leader" : IsTerminated ? "Terminated" : null;
}

/// <summary>
/// A grid row for <see cref="ManageWorkflow"/>'s restore-primary pass.
/// </summary>
public sealed class RestorePrimary
{
    public required int UserId { get; init; }

    public required string Name { get; init; }

    public required string Abbr { get; init; }

    public required string Role { get; init; }

    /// <summary>The member's current primary line.</summary>
    public required string CurrentLine { get; init; }

    /// <summary>
    /// Mutable, unlike the other members, so the grid can toggle the pick on the row itself.
    /// </summary>
    public bool IsPicked { get; set; }

    /// <summary>Whether this member was primary before.</summary>
    public bool WasPrimaryBefore { get; init; }
}
