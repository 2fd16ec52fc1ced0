using Raldalio.Core.Enums;

namespace Raldalio.Core;

/// <summary>
/// Decides WHO manages the organisation (General Manager or above), independent of any UI.
/// </summary>
public static class ManagerRules
{
    /// <summary>
    /// A super admin counts even when the rank maps to a lower level. Any rank FromRank maps to
    /// SuperAdmin or GeneralManager also counts, without the flag.
    /// </summary>
    public static bool IsGeneralManager(bool isSuperAdmin, int rank)
        => isSuperAdmin || AuthorityLevelExtensions.FromRank(rank) is AuthorityLevel.SuperAdmin or AuthorityLevel.GeneralManager;

    /// <summary>A super admin, or the holder of a position that administers.</summary>
    public static bool IsAdministrator(bool isSuperAdmin, bool positionAdministers)
        => isSuperAdmin || positionAdministers;

    /// <summary>Whether the viewer approves exits: a general manager or administrator who is also
    /// an administrator or holds the exit key.</summary>
    public static bool ApprovesExits(bool isSuperAdmin, bool administers, int rank, bool holdsExit)
        => (IsGeneralManager(isSuperAdmin, rank) || administers) && (IsAdministrator(isSuperAdmin, administers) || holdsExit);

    /// <summary>The dashboard the viewer lands on, or null when none applies.</summary>
    public static PersonalDashboard? DashboardFor(bool isSuperAdmin, bool administers, int rank,
                                                  Func<string, bool>? holds = null)
        => IsAdministrator(isSuperAdmin, administers) ? PersonalDashboard.Administrator
        : IsGeneralManager(isSuperAdmin, rank) ? PersonalDashboard.GeneralManager
        : holds?.Invoke("PLAN_JOURNALS_REVIEW") == true ? PersonalDashboard.ServiceManager
        : holds is not null && AssistantKeys.Any(holds) ? PersonalDashboard.AdminAssistant
        : null;

    /// <summary>The administrative work an administrative assistant carries: training requirements
    /// (SERVICES_AUTHORISATIONS_ADD) and the agreements being sent (AGREEMENTS_SEND). Holding any
    /// of them chooses the assistant dashboard, whatever the job title.</summary>
    public static readonly IReadOnlyList<string> AssistantKeys =
        ["SERVICES_AUTHORISATIONS_ADD", "AGREEMENTS_SEND"];
}
