using Raldalio.Client;
using Raldalio.Client.Teams;

namespace EvtaRel.UI.Services;

/// <summary>
/// Extension methods that route a team-scope load through the kept list under "teams.scope", so the
/// last scope shows at once and a fresh one replaces it.
/// </summary>
public static class KeptTeamScope
{
    /// <summary>
    /// Restores the signed-in person's scope and keeps it for the next open.
    /// </summary>
    public static async Task LoadAsync(this TeamScopeState scope, IRaldalioApiClient api, KeptLoad kept, Action? refreshed = null)
    {
        try
        {
            await kept.ShowAsync(
                "teams.scope",
                async () =>
                {
                    // A separate state is loaded so a failed load never leaves the caller's scope
                    // half-filled; only a taken scope reaches Restore.
                    var current = new TeamScopeState();
                    await current.LoadAsync(api);
                    // A load with no scope throws with its note, so nothing empty is kept and the
                    // catch below loads directly.
                    return current.Taken ?? throw new InvalidOperationException(current.Note);
                },
                scope.Restore,
                refreshed);
        }
        catch
        {
            // Any failure of the kept path falls back to a plain load into the caller's own scope.
            await scope.LoadAsync(api);
        }
    }

    /// <summary>Restores both screens of the menu, so each one's last team is ready when opened.</summary>
    public static Task LoadAsync(this TeamScopeTabs tabs, IRaldalioApiClient api, KeptLoad kept, Action? refreshed = null) =>
        LoadAsync(tabs.Menu, api, kept, () =>
        {
            // The tabs are told first, then the caller's callback runs.
            tabs.Refreshed();
            refreshed?.Invoke();
        });
}
