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
    Cover,

    // The tabs TeamCentreRules builds and the Teams centre shows, in its own order.
    Teams,
    Requests,
    Access,
    History,
    Archived,

    /// <summary>The name the Teams centre reads for <see cref="Teams"/>, its hierarchy and detail.</summary>
    Hierarchy = Teams,
}

/// <summary>One pill on the Teams section's tab bar — its key, route segment, label, icon, hint and tone.</summary>
public sealed record TeamsTabItem(TeamsTab Key, string RouteKey, string Label, string Icon, string Note, bool IsDanger = false);
