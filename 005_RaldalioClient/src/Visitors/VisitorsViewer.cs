using Raldalio.Client.Modules;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Visitors;

/// <summary>
/// What the signed-in user can do with visitors, worked out the one way the whole app
/// does — here rather than inside the page.
/// </summary>
/// <param name="CanView">The view-log permission.</param>
/// <param name="CanManageLog">The manage-log permission.</param>
/// <param name="CanManageOffices">The manage-offices permission.</param>
/// <remarks>
/// Built with the user's own permissions and the modules themselves. Answered with
/// <c>Raldalio.Core</c>'s <see cref="ModuleSet.Everything"/> when no modules are given.
/// </remarks>
public sealed record VisitorsViewer(bool CanView, bool CanManageLog, bool CanManageOffices)
{
    /// <summary>Builds it from the user's own answer to their own permissions.</summary>
    public static VisitorsViewer For(bool allAccess, Func<string, bool> holds,
        ModuleSet? modules = null)
    {
        // When no module set is passed in, all modules are treated as present, so the answer rests
        // on the permissions alone.
        var set = modules ?? ModuleSet.Everything;
        return new VisitorsViewer(
            ModuleSurfaces.May(allAccess, holds, set, "VISITORS_VIEW_LOG"),
            ModuleSurfaces.May(allAccess, holds, set, "VISITORS_MANAGE_LOG"),
            ModuleSurfaces.May(allAccess, holds, set, "VISITORS_MANAGE_OFFICES"));
    }
}
