namespace EvtaRel.UI.Services.Diagnostics;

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
}
