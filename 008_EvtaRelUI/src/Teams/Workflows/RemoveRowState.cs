namespace EvtaRel.UI.Teams.Workflows;

/// <summary>How a member's row shows when members are removed from a team.</summary>
public enum RemoveRowState
{
    Member,
    Leader,
    OnlyTeam,
    Terminated,
}
