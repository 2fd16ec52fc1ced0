namespace EvtaRel.UI.Teams.Workflows;

/// <summary>Who a cloned team takes over from the team it copies.</summary>
public enum CloneMembers
{
    None,
    Everyone,
    StaffOnly,
}
