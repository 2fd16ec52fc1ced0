/*
 * Works out whether a viewer may run meetings or change rosters, using ModuleSet.Everything when
 * no modules are given.
 */
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Meetings;

public sealed record MeetingsViewer(bool CanRun, bool WorksRosters)
{
    public static MeetingsViewer For(bool allAccess, Func<string, bool> holds, ModuleSet? modules = null)
    {
        var m = modules ?? ModuleSet.Everything;
        return new MeetingsViewer(
            ModuleSurfaces.May(allAccess, holds, m, "MEETINGS_RUN"),
            ModuleSurfaces.May(allAccess, holds, m, "APPOINTMENTS_ROSTER_CHANGE"));
    }

    /// <summary>
    /// True when either ability is held.
    /// </summary>
    public bool Reveals => CanRun || WorksRosters;
}
