using Raldalio.Core.Modules;

namespace Raldalio.Client.Modules;

/// <summary>Whether the notice that a module is off is on screen — so it is shown once when the switch goes, and once when it comes back.</summary>
/// <remarks>
/// The band is this tab's, raised only when the app leaves for a landing, and it remembers the
/// page it is heading for.
/// </remarks>
public sealed class ModuleOffBand
{
    /// <summary>Whether the notice is on screen.</summary>
    public bool Shown { get; private set; }

    /// <summary>The page the notice is heading for, from the moment it is raised.</summary>
    private string? _goingTo;

    /// <summary>The landing to take the person to, raising the notice, when the route is off and the app is idle in the shell.</summary>
    /// <remarks>Null when the route is not off, the app is not idle in the shell, or there is no landing.</remarks>
    public string? Guard(string path, GuardedWindow window)
    {
        ArgumentNullException.ThrowIfNull(window);
        // Main is checked here as well as by Landing, so no notice goes up while the app is away
        // from the shell.
        if (window.Here(path) == RouteAnswer.Off && window.Main
            && window.Landing is { } landing)
        {
            Leave(landing);
            return landing;
        }

        return null;
    }

    /// <summary>A navigation to <paramref name="path"/> having completed; true when the notice was taken down.</summary>
    /// <remarks>
    /// Reaching the page the band heads for keeps the notice up; any later navigation clears it.
    /// </remarks>
    public bool Went(string path)
    {
        // Arriving on the page the notice was raised for uses up the heading, but keeps the notice
        // up; the next navigation then takes it down.
        if (_goingTo is { } heading && ModuleRouteGuard.SamePage(path, heading))
        {
            _goingTo = null;
            return false;
        }

        // When nothing is shown and nothing is pending, there is nothing to take down, so false
        // comes back and no redraw is needed.
        if (!Shown && _goingTo == null) return false;

        Shown = false;
        _goingTo = null;
        return true;
    }

    /// <summary>The landing to take the person to when the centres changed under a route that is not off, raising the notice only when a module went.</summary>
    /// <remarks>Null when the app is not idle in the shell, the route is off, or there is no landing.</remarks>
    public string? CentreWent(string path, GuardedWindow window, bool moduleWent)
    {
        ArgumentNullException.ThrowIfNull(window);
        if (window.Main && window.Here(path) != RouteAnswer.Off
            && window.Landing is { } landing)
        {
            // A change of centres with no module going takes the person to the landing without
            // raising the notice.
            if (moduleWent) Leave(landing);
            return landing;
        }

        return null;
    }

    private void Leave(string landing)
    {
        Shown = true;
        _goingTo = landing;
    }
}
