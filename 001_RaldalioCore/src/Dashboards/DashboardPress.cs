namespace Raldalio.Core.Dashboards;

/// <summary>What pressing a dashboard card opens.</summary>
public enum DashboardPress
{
    Nothing,
    InCard,
    Content,
    Over,
    Side,
    Beside,
    Window,
    Screen,
}
