namespace Raldalio.Core.Dashboards;

/// <summary>The size a dashboard card is shown at.</summary>
public enum DashboardSize
{
    Figure,
    Summary,
    List,
    Chart,
    Content,
}
