namespace Raldalio.Client.Teams;

/// <summary>The four lenses on the Teams section, in the order they are read left to right.</summary>
public enum TeamsTab
{
    /// <summary>
    /// The order of these members sets the left-to-right order of the tab bar.
    /// </summary>
    Setup,
    Roster,
    Coverage,
    Cover
}

/// <summary>One pill on the Teams section's tab bar — its key, route segment, label, icon, hint and tone.</summary>
public sealed record TeamsTabItem(TeamsTab Key, string RouteKey, string Label, string Icon, string Note, bool IsDanger = false);
