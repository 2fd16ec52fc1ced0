namespace Raldalio.Core.Dashboards;

/// <summary>
/// One figure of a role: a key and what it opens.
/// </summary>
/// <param name="Page">The dashboard the figure belongs to.</param>
/// <param name="Key">The figure's key.</param>
/// <param name="Opens">What the figure opens.</param>
public sealed record RoleFigure(PersonalDashboard Page, string Key, string Opens);
