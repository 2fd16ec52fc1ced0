using System.Text.Json.Serialization;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Teams;

/// <summary>What a viewer may do with teams. It is decided once and then shared by the page and the
/// actions inside it.</summary>
public sealed record TeamsAccess(
    bool Structure,
    bool Members,
    bool Cover,
    bool Observe = false,
    bool Grants = false
)
{
    /// <summary>Nobody. A control that needs permission has to earn its place rather than assume it.</summary>
    public static readonly TeamsAccess None = new(false, false, false, false, false);

    /// <summary>An administrator passes every check, so they get every control.</summary>
    public static readonly TeamsAccess Everything = new(true, true, true, true, true);

    /// <summary>Whether the viewer may change either the structure of teams or who is in them.</summary>
    public bool ManagesTeams { get => Structure || Members; }

    /// <summary>Reads each right through the module surfaces, given the viewer's administrator flag,
    /// the permissions they hold and the modules that are switched on.</summary>
    public static TeamsAccess For(
        bool administrator,
        Func<string, bool> holds,
        ModuleSet? modules = null,
        ModuleLookups? owners = null)
    {
        // Without a module set every module counts as switched on, so rights then rest only on the
        // administrator flag and held permissions.
        var set = modules ?? ModuleSet.Everything;
        // Every right goes through the same module check, so a switched-off module removes its
        // controls even from an administrator if the module surface says so.
        bool May(string key) => ModuleSurfaces.May(administrator, holds, set, key, owners);

        // Each right is decided once here; pages and actions share this record rather than asking
        // again.
        return new TeamsAccess(
            Structure: May("TENANT_ADMIN_MANAGE_TEAMS"),
            Members: May("TEAMS_MANAGE"),
            Cover: May("LEAVE_COVER_CHANGE"),
            Observe: May("TEAMS_OBSERVE"),
            Grants: May("TEAMS_ACCESS_CHANGE")
        );
    }
}
