namespace Raldalio.Core.Dashboards;

/// <param name="Id">The shortcut's id, and the route's <c>do</c> value where it has one.</param>
/// <param name="Label">What the person sees on the shortcut button.</param>
/// <param name="Icon">The name of the button's icon.</param>
/// <param name="Route">Where the button goes.</param>
/// <param name="Allowed">Whether this viewer may use it, by the keys they hold.</param>
public sealed record DashboardAction(
    string Id,
    string Label,
    string Icon,
    string Route,
    Func<DashboardViewer, bool> Allowed)
{
    /// <summary>True when the route opens something with its own dialog, so the page is told to open it.</summary>
    public bool Starts => Route.Contains("do=", StringComparison.Ordinal);

    /// <summary>The screen the shortcut runs on; null for the dashboard's own.</summary>
    public string? Screen { get; init; }
}
