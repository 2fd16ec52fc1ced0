namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>The parts of the app that draw — each counted where it is
/// actually re-rendered, rather than inferred from what it is asked
/// for.</summary>
public enum RenderedPart
{
    AppLayout,
    DsShellRail,
    DsDataGrid,
    RosterPane,
    TeamRows,
    UserProfile,
    PhoneLayout,
    KitList,
    KitListRow,
    // the parts RenderAudit.cs held
    Workspace,
    Sidebar,
    Form,
    Status,
    ModalHost,
}
