/*
 * Holds a dashboard's tab data as a record; both lists start empty, while From and Square start
 * null.
 */
namespace Raldalio.Core.Dashboards;

/// <summary>
/// A dashboard's tabs.
/// </summary>
public sealed record DashboardTabs
{
    public List<DashboardTab> Tabs { get; init; } = new ();

    public string From { get; init; }

    public List<GivenTab> Given { get; init; } = new ();

    public int? Square { get; init; }
}
