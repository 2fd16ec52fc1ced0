/*
 * Wraps another IRaldalioApiClient and forwards each call to it, putting a cache in front of
 * selected reads. Cached reads check _cache first. On a miss they call the inner client, store the
 * result under a key from CacheKeys with a TTL, and return it; this covers roles, regions,
 * districts, languages, ethnicities, single users, user photos, enabled modules and the unfiltered
 * first page of users. Write operations await the inner call first and only then evict the user,
 * list, statistics, team or client entries the change affects, so the next read refetches.
 * Sign-in, search, telemetry and filtered queries pass straight through, and dashboard chart
 * getters route through Shared with a fixed string key.
 */
using System.Collections.Concurrent;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Dashboard.Charts;
using Raldalio.Application.Interfaces;
using Raldalio.Core.Enums;
using Raldalio.Core.Interfaces;
using Raldalio.Core.People;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client;

/// <summary>
/// Caching decorator for IRaldalioApiClient.
/// Caches reference data and user list queries with appropriate TTLs.
/// </summary>
public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    /// <summary>
    /// The wrapped client that does the real work; every cache miss and every uncached call ends up
    /// here.
    /// </summary>
    private readonly IRaldalioApiClient _innerClient;
    /// <summary>
    /// Shared key/value store read with TryGet, filled with Set plus a TTL, and cleared with Remove
    /// for one key or RemoveByPattern for a family of keys.
    /// </summary>
    private readonly ICacheService _cache;
    private readonly ILogger<CachedRaldalioApiClient> _logger;

    public CachedRaldalioApiClient(
        IRaldalioApiClient innerClient,
        ICacheService cacheService,
        ILogger<CachedRaldalioApiClient> logger)
    {
        _innerClient = innerClient;
        _cache = cacheService;
        _logger = logger;
    }

    #region Authentication (pass-through - no caching)

    /// <summary>
    /// Authentication and session calls are never cached, because each response depends on the
    /// request or on live session state.
    /// </summary>
    public Task<LoginResponse> LoginAsync(LoginRequest request) => _innerClient.LoginAsync(request);
    public Task<ChangePasswordResponse> ChangePasswordAsync(ChangePasswordRequest request) => _innerClient.ChangePasswordAsync(request);
    public Task<StartPasswordResetResponse> StartPasswordResetAsync(StartPasswordResetRequest request) => _innerClient.StartPasswordResetAsync(request);
    public Task<FinishPasswordResetResponse> FinishPasswordResetAsync(FinishPasswordResetRequest request) => _innerClient.FinishPasswordResetAsync(request);
    public Task<SetUpCodeResponse> CheckSetUpCodeAsync(SetUpCodeRequest request) => _innerClient.CheckSetUpCodeAsync(request);
    public Task<SetUpNameResponse> CheckSetUpNameAsync(SetUpNameRequest request) => _innerClient.CheckSetUpNameAsync(request);
    public Task<SetUpEmailResponse> SendSetUpEmailCodeAsync(SetUpEmailRequest request) => _innerClient.SendSetUpEmailCodeAsync(request);
    public Task<SetUpEmailCheckResponse> CheckSetUpEmailCodeAsync(SetUpEmailCheckRequest request) => _innerClient.CheckSetUpEmailCodeAsync(request);
    public Task<SetUpFinishResponse> FinishSetUpAsync(SetUpFinishRequest request) => _innerClient.FinishSetUpAsync(request);
    public Task<SelectTenantResponse> SelectTenantAsync(Guid userAccountId, SelectTenantRequest request) => _innerClient.SelectTenantAsync(userAccountId, request);
    public Task LogoutAsync(Guid sessionId) => _innerClient.LogoutAsync(sessionId);
    public Task<bool> ValidateSessionAsync(Guid sessionId) => _innerClient.ValidateSessionAsync(sessionId);

    #endregion

    #region Users (with caching)

    /// <summary>
    /// Caches only the default query. The result is cached when every filter is null, empty or
    /// false and paging is page 1 with pageSize 20. For example, search "" with page 1 uses the
    /// cache, while search "a", page 2 or an empty non-null teamIds list sends the call straight to
    /// the inner client.
    /// </summary>
    public async Task<PagedResult<UserListDto>> GetUsersAsync(
        IEnumerable<UserType>? userTypes = null,
        IEnumerable<int>? roleIds = null,
        bool? isActive = null,
        UserStatus? status = null,
        string? search = null,
        IEnumerable<int>? regionIds = null,
        IEnumerable<int>? ethnicityIds = null,
        Gender? gender = null,
        IEnumerable<int>? languageIds = null,
        int? supervisorId = null,
        int? assignedToId = null,
        bool filterByCurrentUserTeam = false,
        int? employmentType = null,
        DateTime? hireDateFrom = null,
        DateTime? hireDateTo = null,
        IEnumerable<int>? teamIds = null,
        string? sortBy = null,
        bool sortDescending = false,
        int page = 1,
        int pageSize = 20,
        // Tab 4: Enhanced Search
        DateTime? dateOfBirthFrom = null,
        DateTime? dateOfBirthTo = null,
        DateTime? referredFrom = null,
        DateTime? referredTo = null,
        IEnumerable<int>? disabilityIds = null,
        IEnumerable<string>? positions = null,
        IEnumerable<string>? primaryTeamLeaders = null,
        string? comingUp = null,
        IEnumerable<int>? districtIds = null,
        IEnumerable<AuthorityLevel>? authorityLevels = null,
        IEnumerable<PoliceCheckStanding>? policeChecks = null,
        string? nhiNumber = null)
    {
        // Only cache unfiltered first page
        if (userTypes == null && roleIds == null && isActive == null && positions == null
            && string.IsNullOrEmpty(nhiNumber)
            && policeChecks == null && primaryTeamLeaders == null
            && string.IsNullOrEmpty(comingUp)
            && districtIds == null && authorityLevels == null
            && status == null && string.IsNullOrEmpty(search) && regionIds == null
            && ethnicityIds == null && gender == null && languageIds == null
            && disabilityIds == null
            && supervisorId == null && assignedToId == null && !filterByCurrentUserTeam
            && employmentType == null && hireDateFrom == null && hireDateTo == null
            && dateOfBirthFrom == null && dateOfBirthTo == null
            && referredFrom == null && referredTo == null
            && teamIds == null && string.IsNullOrEmpty(sortBy) && !sortDescending
            && page == 1 && pageSize == 20)
        {
            // A single key covers the default list, since only one parameter combination ever
            // reaches this branch.
            var cacheKey = CacheKeys.UsersList;
            if (_cache.TryGet(cacheKey, out PagedResult<UserListDto>? cached)) return cached!;
            // Passing only page and pageSize is equivalent to the original call, because every
            // other argument is already at its default in this branch.
            var result = await _innerClient.GetUsersAsync(page: 1, pageSize: 20);
            // Stored with the shorter transactional TTL rather than the reference TTL, because
            // user data changes during normal use; the write methods below also evict it by
            // pattern.
            _cache.Set(cacheKey, result, TransactionalDataTTL);
            return result;
        }

        // Any filtered, sorted or non-first page query is forwarded with every argument in the
        // same order, and nothing is stored.
        return await _innerClient.GetUsersAsync(
            userTypes, roleIds, isActive, status, search, regionIds, ethnicityIds, gender,
            languageIds, supervisorId, assignedToId, filterByCurrentUserTeam, employmentType,
            hireDateFrom, hireDateTo, teamIds, sortBy, sortDescending, page, pageSize,
            dateOfBirthFrom, dateOfBirthTo, referredFrom, referredTo, disabilityIds,
            positions, primaryTeamLeaders, comingUp, districtIds, authorityLevels, policeChecks, nhiNumber);
    }

    /// <inheritdoc />
    public Task<List<UserGroupCountDto>> GetUserGroupCountsAsync(
        string groupBy,
        IEnumerable<UserType>? userTypes = null,
        bool? isActive = null,
        UserStatus? status = null,
        string? search = null,
        IEnumerable<int>? teamIds = null,
        IEnumerable<string>? positions = null,
        IEnumerable<string>? primaryTeamLeaders = null,
        IEnumerable<int>? roleIds = null,
        IEnumerable<int>? regionIds = null,
        IEnumerable<int>? ethnicityIds = null,
        IEnumerable<int>? languageIds = null,
        IEnumerable<int>? disabilityIds = null,
        Gender? gender = null,
        int? supervisorId = null,
        int? assignedToId = null,
        bool filterByCurrentUserTeam = false,
        int? employmentType = null,
        DateTime? hireDateFrom = null,
        DateTime? hireDateTo = null,
        DateTime? dateOfBirthFrom = null,
        DateTime? dateOfBirthTo = null,
        DateTime? referredFrom = null,
        DateTime? referredTo = null,
        string? comingUp = null,
        IEnumerable<int>? districtIds = null,
        IEnumerable<PoliceCheckStanding>? policeChecks = null)
    {
        // Uncached pass-through.
        return _innerClient.GetUserGroupCountsAsync(
            groupBy, userTypes, isActive, status, search, teamIds, positions, primaryTeamLeaders, roleIds,
            regionIds, ethnicityIds, languageIds, disabilityIds, gender, supervisorId, assignedToId,
            filterByCurrentUserTeam, employmentType, hireDateFrom, hireDateTo, dateOfBirthFrom,
            dateOfBirthTo, referredFrom, referredTo, comingUp, districtIds, policeChecks);
    }

    /// <summary>
    /// Forwarded uncached, because facet counts depend on the full filter set, much as filtered
    /// GetUsersAsync calls do.
    /// </summary>
    public Task<UserFacetsDto> GetUserFacetsAsync(
        IEnumerable<UserType>? userTypes = null, IEnumerable<int>? roleIds = null,
        string? search = null, IEnumerable<int>? regionIds = null, Gender? gender = null,
        int? supervisorId = null, int? assignedToId = null, bool filterByCurrentUserTeam = false,
        IEnumerable<int>? teamIds = null, DateTime? hireDateFrom = null, DateTime? hireDateTo = null,
        DateTime? dateOfBirthFrom = null, DateTime? dateOfBirthTo = null, DateTime? referredFrom = null,
        DateTime? referredTo = null, IEnumerable<int>? ethnicityIds = null, IEnumerable<int>? languageIds = null,
        IEnumerable<int>? disabilityIds = null, int? employmentType = null,
        IEnumerable<string>? positions = null, IEnumerable<string>? primaryTeamLeaders = null,
        string? comingUp = null, IEnumerable<int>? districtIds = null,
        IEnumerable<PoliceCheckStanding>? policeChecks = null)
    {
        return _innerClient.GetUserFacetsAsync(
            userTypes, roleIds, search, regionIds, gender, supervisorId, assignedToId,
            filterByCurrentUserTeam, teamIds, hireDateFrom, hireDateTo, dateOfBirthFrom,
            dateOfBirthTo, referredFrom, referredTo, ethnicityIds, languageIds, disabilityIds,
            employmentType, positions, primaryTeamLeaders, comingUp, districtIds, policeChecks);
    }

    /// <summary>
    /// Statistics are not cached here even though writes evict the AllStats pattern, so every call
    /// reaches the inner client.
    /// </summary>
    public Task<UserStatisticsDto> GetUserStatisticsAsync(
        IEnumerable<UserType>? userTypes = null,
        UserStatus? status = null,
        IEnumerable<int>? teamIds = null,
        string? search = null)
        => _innerClient.GetUserStatisticsAsync(userTypes, status, teamIds, search);

    /// <summary>
    /// Caches one user's detail per id.
    /// </summary>
    public async Task<UserDetailDto?> GetUserByIdAsync(int userId)
    {
        var cacheKey = CacheKeys.User(userId);
        if (_cache.TryGet(cacheKey, out UserDetailDto? cached)) return cached;
        var result = await _innerClient.GetUserByIdAsync(userId);
        // A null result, such as an unknown id, is not stored, so asking again for a missing user
        // always reaches the inner client.
        if (result != null) _cache.Set(cacheKey, result, TransactionalDataTTL);
        return result;
    }

    #endregion

    #region Roles and Reference Data (with caching)

    /// <summary>
    /// Reference-data getters share one pattern: on a hit return the cached list, on a miss fetch,
    /// store under ReferenceDataTTL and return. The entry lives until that TTL lapses or something
    /// removes its key.
    /// </summary>
    public async Task<List<RoleDto>> GetRolesAsync()
    {
        var cacheKey = CacheKeys.RolesList;
        if (_cache.TryGet(cacheKey, out List<RoleDto>? cached)) return cached!;
        var result = await _innerClient.GetRolesAsync();
        _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    public async Task<List<RoleNameDto>> GetRoleNamesAsync()
    {
        // Uses a literal key instead of a CacheKeys member, so it is only evicted by a pattern or
        // removal that matches this exact text.
        var cacheKey = "Roles:Names";
        if (_cache.TryGet(cacheKey, out List<RoleNameDto>? cached)) return cached!;
        var result = await _innerClient.GetRoleNamesAsync();
        _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    public async Task<List<RoleDto>> GetAssignableRolesAsync()
    {
        var cacheKey = "Roles:Assignable";
        if (_cache.TryGet(cacheKey, out List<RoleDto>? cached)) return cached!;
        var result = await _innerClient.GetAssignableRolesAsync();
        _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    public async Task<List<RegionDto>> GetRegionsAsync()
    {
        // Regions, districts, languages and ethnicities each get a separate key built by
        // CacheKeys.ReferenceData from the type name.
        var cacheKey = CacheKeys.ReferenceData("Regions");
        if (_cache.TryGet(cacheKey, out List<RegionDto>? cached)) return cached!;
        var result = await _innerClient.GetRegionsAsync();
        _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    public async Task<List<DistrictDto>> GetDistrictsAsync()
    {
        var cacheKey = CacheKeys.ReferenceData("Districts");
        if (_cache.TryGet(cacheKey, out List<DistrictDto>? cached)) return cached!;
        var result = await _innerClient.GetDistrictsAsync();
        _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    public async Task<List<LanguageDto>> GetLanguagesAsync()
    {
        var cacheKey = CacheKeys.ReferenceData("Languages");
        if (_cache.TryGet(cacheKey, out List<LanguageDto>? cached)) return cached!;
        var result = await _innerClient.GetLanguagesAsync();
        _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    public async Task<List<EthnicityDto>> GetEthnicitiesAsync()
    {
        var cacheKey = CacheKeys.ReferenceData("Ethnicities");
        if (_cache.TryGet(cacheKey, out List<EthnicityDto>? cached)) return cached!;
        var result = await _innerClient.GetEthnicitiesAsync();
        _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    #endregion

    #region Write Operations (with cache invalidation)

    /// <summary>
    /// The new id is returned only after the user lists and statistics are evicted, so a caller
    /// that refreshes right away sees the new user.
    /// </summary>
    public async Task<int> CreateUserAsync(CreateUserRequest request)
    {
        // The inner call runs before any eviction. If it throws, the cache is left untouched. If
        // eviction came first, a read running at the same time could re-cache the old data before
        // the write finished.
        var result = await _innerClient.CreateUserAsync(request);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
        return result;
    }

    /// <summary>
    /// Code availability is checked live each time, because a cached answer could be out of date
    /// once another user takes the code.
    /// </summary>
    public Task<UserCodeAvailability> CheckEmployeeCodeAsync(string code)
        => _innerClient.CheckEmployeeCodeAsync(code);

    /// <summary>
    /// Photos are cached per user under ReferenceDataTTL.
    /// </summary>
    public async Task<byte[]?> GetUserPhotoAsync(int userId)
    {
        var cacheKey = CacheKeys.UserPhoto(userId);
        if (_cache.TryGet(cacheKey, out byte[]? cached)) return cached;
        var result = await _innerClient.GetUserPhotoAsync(userId);
        // Only a non-empty byte array is stored. For example, null or a zero-length array is
        // returned but not cached, so the next call asks the inner client again.
        if (result is { Length: > 0 }) _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    public async Task<bool> UploadUserPhotoAsync(int userId, byte[] jpeg)
    {
        // Eviction runs only when the inner client reports success. A false result leaves the
        // cached photo as it was, which still matches the server.
        var ok = await _innerClient.UploadUserPhotoAsync(userId, jpeg);
        if (ok) InvalidatePhoto(userId);
        return ok;
    }

    public async Task<bool> DeleteUserPhotoAsync(int userId)
    {
        var ok = await _innerClient.DeleteUserPhotoAsync(userId);
        if (ok) InvalidatePhoto(userId);
        return ok;
    }

    /// <summary>
    /// Drops the user's photo entry and every cached user list, so a list cached before the change
    /// is refetched.
    /// </summary>
    private void InvalidatePhoto(int userId)
    {
        _cache.Remove(CacheKeys.UserPhoto(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
    }

    /// <summary>
    /// Evicts three things: the user's detail entry, all user lists and all statistics, since an
    /// edit can change what all three show.
    /// </summary>
    public async Task UpdateUserAsync(int userId, UpdateUserRequest request)
    {
        await _innerClient.UpdateUserAsync(userId, request);
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
    }

    /// <summary>
    /// Evicts the user's detail and the user lists but not statistics, unlike UpdateUserAsync.
    /// </summary>
    public async Task UpdateStaffLicensingComplianceAsync(int userId, UpdateStaffLicensingComplianceRequest request)
    {
        await _innerClient.UpdateStaffLicensingComplianceAsync(userId, request);
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
    }

    /// <summary>
    /// Returns the inner client's alert list and evicts the user and the lists; the returned list
    /// itself is not cached.
    /// </summary>
    public async Task<List<UserAlertDto>> UpdateUserAlertsAsync(int userId, UpdateUserAlertsRequest request)
    {
        var result = await _innerClient.UpdateUserAlertsAsync(userId, request);
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        return result;
    }

    /// <summary>
    /// Contact changes drop the user's detail entry and the user lists; statistics entries stay.
    /// </summary>
    public async Task SaveContactsAsync(int userId, List<ContactDto> contacts)
    {
        await _innerClient.SaveContactsAsync(userId, contacts);
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
    }

    /// <summary>
    /// Deactivate, reactivate, terminate and confirm-termination all evict the user entry, user
    /// lists and statistics, since they change the user's state and the counts.
    /// </summary>
    public async Task DeactivateUserAsync(int userId)
    {
        await _innerClient.DeactivateUserAsync(userId);
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
    }

    public async Task ReactivateUserAsync(int userId)
    {
        await _innerClient.ReactivateUserAsync(userId);
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
    }

    public async Task TerminateUserAsync(int userId, string reason)
    {
        await _innerClient.TerminateUserAsync(userId, reason);
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
    }

    /// <summary>
    /// A termination request evicts the user and the lists but not statistics;
    /// ConfirmTerminationAsync below does evict statistics.
    /// </summary>
    public async Task RequestTerminationAsync(int userId, DateTime effectiveDate, string reason)
    {
        await _innerClient.RequestTerminationAsync(userId, effectiveDate, reason);
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
    }

    public async Task ConfirmTerminationAsync(int userId)
    {
        await _innerClient.ConfirmTerminationAsync(userId);
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
    }

    /// <summary>
    /// Both cancellation overloads and RehireAsync share the broader EvictWithdrawnOrRehired, which
    /// also clears team entries.
    /// </summary>
    public async Task CancelTerminationAsync(int userId)
    {
        await _innerClient.CancelTerminationAsync(userId);
        EvictWithdrawnOrRehired(userId);
    }

    public async Task CancelTerminationAsync(int userId, CancelTerminationRequest request)
    {
        await _innerClient.CancelTerminationAsync(userId, request);
        EvictWithdrawnOrRehired(userId);
    }

    public async Task RehireAsync(int userId, RehireRequest request)
    {
        await _innerClient.RehireAsync(userId, request);
        EvictWithdrawnOrRehired(userId);
    }

    /// <summary>Withdraw/re-engage flips Terminated ↔ Active, changing the user, the staff
    /// speciality Team, the client-coordinator Allocation and every counter — evict broadly.</summary>
    private void EvictWithdrawnOrRehired(int userId)
    {
        _cache.Remove(CacheKeys.User(userId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
    }

    /// <summary>
    /// Lifecycle facts are read live on each call and never stored.
    /// </summary>
    public Task<LifecycleFactsDto> GetLifecycleFactsAsync(int userId)
        => _innerClient.GetLifecycleFactsAsync(userId);

    /// <summary>
    /// Runs the inner exit first, then applies the widest eviction in this class, which is the only
    /// one that also clears client entries.
    /// </summary>
    public async Task ExitClientServiceAsync(int userId)
    {
        await _innerClient.ExitClientServiceAsync(userId);
        EvictClientServiceChange(userId);
    }

    /// <summary>Exit/Reinstate change the client's Candidate↔Client type, their allocated staff
    /// (a client ↔ coordinator Allocation) and every counter — evict broadly.</summary>
    private void EvictClientServiceChange(int clientId)
    {
        _cache.Remove(CacheKeys.User(clientId));
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllTeams);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllClients);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllStats);
    }

    /// <summary>
    /// Pending terminations, user history, smart search and the telemetry batch senders below are
    /// forwarded unchanged. Their results depend on the moment or on the input, so none of them
    /// reads or writes the cache.
    /// </summary>
    public Task<List<PendingTerminationDto>> GetPendingTerminationsAsync()
        => _innerClient.GetPendingTerminationsAsync();

    public Task<List<UserAuditDto>> GetUserHistoryAsync(int userId, int limit = 50) =>
        _innerClient.GetUserHistoryAsync(userId, limit);

    public Task<Raldalio.Application.Search.SmartSearchParseResult?> SmartSearchAsync(string query) =>
        _innerClient.SmartSearchAsync(query);

    /// <summary>
    /// Navigation and batch telemetry calls return whatever the inner client returns, such as its
    /// bool for a batch send, with no caching or eviction.
    /// </summary>
    public Task TrackNavigationAsync(string screen, string? previousScreen, int? durationMs) =>
        _innerClient.TrackNavigationAsync(screen, previousScreen, durationMs);

    public Task<bool> SendScreenLoadsAsync(Raldalio.Application.DTOs.Management.ScreenLoadBatch batch) =>
        _innerClient.SendScreenLoadsAsync(batch);

    public Task<bool> SendScreenLagsAsync(Raldalio.Application.DTOs.Management.ScreenLagBatch batch) =>
        _innerClient.SendScreenLagsAsync(batch);

    public Task<bool> SendEditorTrailsAsync(Raldalio.Application.DTOs.Management.EditorTrailBatch batch) =>
        _innerClient.SendEditorTrailsAsync(batch);

    public Task<bool> SendFeedbackOpensAsync(Raldalio.Application.DTOs.Management.FeedbackOpenBatch batch) =>
        _innerClient.SendFeedbackOpensAsync(batch);

    public Task<bool> SendUiSignalsAsync(Raldalio.Application.DTOs.Management.UiSignalBatch batch) =>
        _innerClient.SendUiSignalsAsync(batch);

    public Task<bool> SendSittingHealthAsync(Raldalio.Application.DTOs.Management.SittingHealthBatch batch) =>
        _innerClient.SendSittingHealthAsync(batch);

    public Task<bool> SendConnectionsAsync(Raldalio.Application.DTOs.Management.ConnectionBatch batch) =>
        _innerClient.SendConnectionsAsync(batch);

    /// <summary>
    /// Enabled modules use a fixed 30-minute TTL instead of one of the named TTLs. Nothing in this
    /// class evicts the entry, so a change shows only after it expires.
    /// </summary>
    public async Task<string[]> GetEnabledModulesAsync()
    {
        var cacheKey = CacheKeys.ModulesEnabled;
        if (_cache.TryGet(cacheKey, out string[]? cached)) return cached!;
        var result = await _innerClient.GetEnabledModulesAsync();
        _cache.Set(cacheKey, result, TimeSpan.FromMinutes(30));
        return result;
    }

    /// <summary>
    /// Chart getters hand Shared a fixed key and the inner method as a delegate. Each chart has its
    /// own key, so different charts never share a result.
    /// </summary>
    public Task<CheckInsChartDto> GetCheckInsChartAsync()
        => Shared("chart-check-ins", _innerClient.GetCheckInsChartAsync);

    public Task<RoutinesDoneChartDto> GetRoutinesDoneChartAsync()
        => Shared("chart-routines-done", _innerClient.GetRoutinesDoneChartAsync);

    public Task<HoursTrendChartDto> GetHoursTrendChartAsync()
        => Shared("chart-hours-trend", _innerClient.GetHoursTrendChartAsync);

    public Task<RosterHoursByKindDto> GetRosterHoursByKindChartAsync()
        => Shared("chart-roster-hours-by-kind", _innerClient.GetRosterHoursByKindChartAsync);

    public Task<RosterCancellationsDto> GetRosterCancellationsChartAsync()
        => Shared("chart-roster-cancellations", _innerClient.GetRosterCancellationsChartAsync);

    /// <summary>
    /// The cancellation-shifts query takes a week argument and is forwarded directly rather than
    /// through Shared, since a single fixed key could not tell weeks apart.
    /// </summary>
    public Task<RosterCancellationShiftsDto> GetRosterCancellationShiftsAsync(DateTime week)
        => _innerClient.GetRosterCancellationShiftsAsync(week);

    /// <summary>
    /// Follows the same Shared pattern as the other parameterless chart getters, with its own key.
    /// </summary>
    public Task<TrainingRequiredChartDto> GetTrainingRequiredChartAsync()
        => Shared("chart-training-required", _innerClient.GetTrainingRequiredChartAsync);

    // Request coalescing: concurrent callers share one in-flight request per key.
    private readonly ConcurrentDictionary<string, Task> _inFlight = new();

    #endregion
}
