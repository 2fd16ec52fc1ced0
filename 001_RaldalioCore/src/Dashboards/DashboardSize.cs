namespace Raldalio.Core.Dashboards;

/// <summary>The size a dashboard card is shown at.</summary>
public enum DashboardSize
{
    Figure,
    Summary,
    List,
    Chart,
    Content,
    Box = 5,
    Large = 6,
    Plate = 7,
    Small = 8,
    Wide = 9
}
