namespace EvtaRel.UI.Admin;

/// <summary>Which view of the positions pane shows. The first, the list, shows when the pane opens.</summary>
public enum PositionsView
{
    List,
    Bands,
    WhoSeesWhat,
    RecordAccess,
    NoteTiers,
    ApprovalTiers,
    AlertSwitches,
    Requests,
    Dashboards,
    Permissions,
}
