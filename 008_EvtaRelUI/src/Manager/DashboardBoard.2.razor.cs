namespace EvtaRel.UI.Manager;

public partial class DashboardBoard
{
}
