namespace Raldalio.Core.Dashboards;

/// <summary>
/// A named area of a dashboard's role.
/// </summary>
/// <param name="Page">The dashboard the area belongs to.</param>
/// <param name="Name">The area's name.</param>
public sealed record RoleArea(PersonalDashboard Page, string Name);
