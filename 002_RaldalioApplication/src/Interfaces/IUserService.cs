using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Users;

namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// User cross-domain service interface. The People side used to host CRUD,
    /// query, statistics, lifecycle, and the cross-domain resolvers in one
    /// god-class; the god-class split split it.
    /// </summary>
    /// <remarks>
    /// Historically kept the cross-domain resolver (<see cref="GetAssignableRolesAsync"/>)
    /// here. It still lives on this interface for
    /// backwards compatibility while the split settled, but new callers should inject
    /// the focused peer:
    /// <list type="bullet">
    ///   <item>Resolvers — where they belong in concept.</item>
    ///   <item><see cref="IUserManagementService"/> — create / update / contacts / approvals.</item>
    ///   <item><see cref="IUserQueryService"/> — read-only lookups, search, facets, statistics.</item>
    ///   <item><see cref="IUserLifecycleService"/> — deactivate, terminate, reactivate, rehire.</item>
    /// </list>
    /// </remarks>
    public interface IUserService
    {
        /// <summary>
        /// The roles that may be ASSIGNED to someone — administrative (Core/Advanced) functions,
        /// not the caring-staff categories, which admin/system functions (e.g. Workload
        /// Management) don't apply to. Driven off RLT.CATEGORY just like the roles grid's
        /// group-by-caring-category toggle — the same data, not a new classification.
        /// </summary>
        Task<List<RoleDto>> GetAssignableRolesAsync();
    }
}
