namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// One person who needs a destination team chosen, with the details shown for them.
/// </summary>
public sealed class PrimaryReassign
{
    public required int UserId { get; init; }
    public required string Name { get; init; }
    /// <summary>The avatar's letters.</summary>
    public required string Abbr { get; init; }
    public required string Role { get; init; }
    public bool IsLeader { get; init; }

    /// <summary>The team picked for this person. Null while none is chosen.</summary>
    public TeamOption? Destination { get; set; }

    /// <summary>
    /// Becomes true as soon as any destination is set. It goes back to false if Destination is
    /// cleared.
    /// </summary>
    public bool IsResolved => Destination is not null;
}
