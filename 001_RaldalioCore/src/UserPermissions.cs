namespace Raldalio.Core;

/// <summary>Permission names the dashboard asks for by another name.</summary>
public static class UserPermissions
{
    /// <summary>Reading teams: <see cref="Permissions.Teams.View"/>.</summary>
    public const string TeamsRead = Permissions.Teams.View;
}
