using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Modules;

namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// User query service interface — read-only staff lookups, search, facets.
    /// Split from the former UserService; the cross-domain resolver
    /// (GetAssignableRoles) remains on IUserService to preserve the
    /// circular-dependency manager-detection path via lazy resolution.
    /// </summary>
    public interface IUserQueryService
    {
        /// <summary>
        /// A paged search. For a full export use GetUsersExportAsync, which has a row cap.
        /// </summary>
        Task<PagedResult<UserListDto>> GetUsersAsync(UserSearchCriteria criteria);

        /// <summary>
        /// Every row the filter matches, for exporting — the one async call the
        /// synchronous user export makes, capped at <paramref name="cap"/> rows
        /// (newest first) so a huge directory cannot be fetched in one go.
        /// </summary>
        Task<UserExportDto> GetUsersExportAsync(UserSearchCriteria criteria, int cap);

        /// <summary>
        /// Smart finder search — live PERSON matches for the header search box.
        /// <paramref name="onlyIds"/> null = whole person universe; a set = scoped to people
        /// the caller self-serves (finds people being closed or reopened without widening
        /// anyone's view). Each hit carries how the person was reached.
        /// </summary>
        Task<List<Raldalio.Application.DTOs.Search.PersonSearchHitDto>> SearchPeopleAsync(
            string term, int take, IReadOnlyCollection<int>? onlyIds = null);

        /// <summary>
        /// Per-field distinct values + counts for the quick-filter panel — one
        /// call replaces the old load-every-row facet scan.
        /// </summary>
        Task<UserFacetsDto> GetUserFacetsAsync(UserSearchCriteria criteria);

        /// <summary>
        /// Enrollment counts per staff team for a given group-by name (profiles /
        /// childcare / mental-health / workloads / terminated) — one trip replacing the
        /// grid loading every staff row just to build the team groups. The mental-health
        /// group omits the team when the caller lacks staff-audit view permission.
        /// </summary>
        Task<List<UserGroupCountDto>> GetUserGroupCountsAsync(UserSearchCriteria criteria, string groupBy);
        /// <summary>
        /// Statistics are worked out over the same search criteria as the list, facets and group
        /// counts, so all of them describe one filtered set.
        /// </summary>
        Task<UserStatisticsDto> GetUserStatisticsAsync(UserSearchCriteria criteria);

        /// <summary>
        /// Returns null for an unknown id. This overload holds nothing back, whereas
        /// GetUserByIdForViewerAsync withholds the carer arrangement from a caller who may not view
        /// alerts.
        /// </summary>
        Task<UserDetailDto?> GetUserByIdAsync(int id);

        /// <summary>
        /// The person the caller may open, with the carer arrangement held back unless
        /// the caller may view staff alerts — so a carer carrying their next-of-kin link
        /// doesn't reach a caller who couldn't read an alert they hold (SU 9.10). Callers
        /// pass their per-key view decision (users.alerts / users.careror.*).
        /// </summary>
        Task<UserDetailDto?> GetUserByIdForViewerAsync(
            int id, bool canViewAlerts, bool canViewMentalHealth);

        /// <summary>
        /// The work history the caller may see of the account an imported IRD number matches, or
        /// null. That account may hold payroll records the importer has no right to see at all, so
        /// only its employment — substantive changes never shown on the staff card, Noted only — is
        /// returned, and the caller must have 04 beyond the subject's own records.
        /// </summary>
        Task<Raldalio.Application.DTOs.Users.IrdHolderDto?> FindIrdHolderAsync(string irdNumber);

        /// <summary>
        /// The work history the caller may see of the account an imported NHI number matches, or
        /// null — the employment side of the check above, for the reason it exists: a po
        /// describing a person to the regulator was made from what that one system said, so a
        /// matching holder is surfaced where the profile is being entered, never blocked.
        /// </summary>
        Task<Raldalio.Application.DTOs.Users.NhiHolderDto?> FindNhiHolderAsync(string nhi);

        /// <summary>
        /// The signed-in user's record, dressed the way a staff profile is.
        /// Null when the session no longer has an account behind it.
        /// </summary>
        Task<UserDetailDto?> GetCurrentUserAsync();

        /// <summary>
        /// Whether an email is already on a person's record anywhere in the tenant.
        /// Nothing here remembers the email, so
        /// the answer is computed again on the server that decides — one that would otherwise
        /// create a record never having asked, and now arrives as a dead letter.
        /// <paramref name="excludeUserId"/> keeps a person's own email from counting
        /// against them when their record is being corrected.
        /// </summary>
        Task<bool> IsEmailInUseAsync(string email, int? excludeUserId = null);

        /// <summary>
        /// Scope-filtered in-manager staff data for the HR dashboard
        /// lifecycle / leave-mix / groups / org-activity panes — one trip replacing the
        /// grid loading every visible staff row and aggregating it client-side.
        /// </summary>
        Task<HRDashboardDto> GetHRDashboardDataAsync(int days = 90, IReadOnlySet<int>? people = null);

        /// <summary>
        /// Period, Day and Night service workers in staff categories 07 or 09 (Support
        /// or Childcare) whose employment ends within the next 30 days — the rosters
        /// they're on must be re-planned, or their employment extended.
        /// </summary>
        Task<List<PendingTerminationDto>> GetPendingTerminationsAsync();

        /// <summary>
        /// What the staff card's termination and rehire actions read their preset fields from —
        /// the worker's last live employment facts, and the careers they have left. A person who
        /// is employed resolves neither.
        /// </summary>
        Task<LifecycleFactsDto> GetLifecycleFactsAsync(int userId);
    }
}
