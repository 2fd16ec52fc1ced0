using System.Linq;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Modules;

/// <summary>The live part of the module guard: the modules switched on, and where the person is.</summary>
/// <remarks>
/// The pure guard — a route, the modules a record wears, the answer — is in
/// <see cref="ModuleRouteGuard"/>; this holds the state it is asked with.
/// </remarks>
/// <param name="Main">The app is idle in the shell's router.</param>
/// <param name="Phone">The small-screen layout.</param>
/// <param name="Modules">The switched-on modules, or null while they are unread.</param>
/// <param name="ReadFailed">The read of the modules has gone for good.</param>
/// <param name="Centres">The nav centres already working, or null while they are unread.</param>
/// <param name="IsClient">The patient site — the one without staff or the people list.</param>
/// <param name="Owners">Which modules guard which nav centre and page; null means the catalogue.</param>
public sealed record GuardedWindow(
    bool Main,
    bool Phone,
    ModuleSet? Modules,
    bool ReadFailed,
    IReadOnlySet<string>? Centres,
    bool IsClient,
    ModuleLookups? Owners = null)
{
    /// <summary>Whether a record's own module being off keeps it unread on screen, until a fresh read confirms it is off.</summary>
    public static bool KeepsUnread(bool kept, bool setRead, bool reading, bool slow)
        => !setRead && (kept || (reading && slow));

    /// <summary>What each module says about a route — <paramref name="path"/>, across the whole router.</summary>
    public RouteAnswer Here(string path)
        => ModuleRouteGuard.ForRoute(path, Modules!, ReadFailed, Owners);

    /// <summary>Whether the people list is on offer at all.</summary>
    /// <remarks>
    /// While the centres are unread, the list is taken as there on the staff site and as absent
    /// on the patient site.
    /// </remarks>
    public bool HasPeople => Centres?.Contains("people") ?? !IsClient;

    /// <summary>Whether the dashboard is on offer — see <see cref="HasPeople"/>.</summary>
    public bool HasDashboard => Centres?.Contains("dashboard") ?? IsClient;

    /// <summary>The best surface to leave for — null while the modules are unread, or nothing remains.</summary>
    public string? Landing => Modules is { } set
        ? ModuleRouteGuard.Landing(Phone, HasPeople, HasDashboard, set, Owners)
        : null;

    /// <summary>Whether the app, idle in the shell, has a <see cref="Landing"/> to leave for.</summary>
    public bool LeavesForLanding => Main && Landing is not null;

    /// <summary>Whether the route shown is a module surface that is off without the router leaving it.</summary>
    /// <remarks>
    /// <c>Here(path) == Off</c> and not <see cref="LeavesForLanding"/>.
    /// </remarks>
    public bool OffInPlace(string path)
        => Here(path) == RouteAnswer.Off && !LeavesForLanding;
}
