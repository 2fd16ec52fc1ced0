namespace Raldalio.Core.Dashboards;

/// <summary>
/// The viewer a personal dashboard is composed for.
/// </summary>
/// <param name="Role">
/// The role the dashboard belongs to, or null.
/// </param>
/// <param name="Holds">
/// Tests whether the viewer holds a named grant.
/// </param>
public sealed record DashboardViewer(PersonalDashboard? Role, Func<string, bool> Holds)
{
    /// <summary>True when the viewer leads.</summary>
    public bool Leads { get; init; }

    /// <summary>True when the viewer is a client.</summary>
    public bool Client { get; init; }
}
