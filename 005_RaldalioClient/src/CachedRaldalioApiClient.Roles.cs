/*
 * Wraps an inner API client, answering a few reads from a cache (meeting places, role lists and
 * details, grouped permissions and bundles) and passing every other call straight through. Each
 * cached read has one shape: build a key, return the cached value on a hit, otherwise await the
 * inner client, store the result with a time-to-live and return it. Writes that can make cached
 * data stale call the inner client first and then remove entries by key or by pattern, so a write
 * that throws leaves the cache as it was. Four queue and dashboard reads go through Shared under a
 * fixed string key instead.
 */
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.DTOs.Geocoding;
using Raldalio.Application.DTOs.Maintenance;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.Interfaces;

namespace Raldalio.Client;

/// <summary>
/// Caching decorator for <see cref="IRaldalioApiClient"/>, following the same
/// pattern as CachedFileMakerClient.
/// </summary>
public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    // ========================================
    // System
    // ========================================

    public async Task<MaintenanceStatusDto?> GetMaintenanceStatusAsync()
    {
        // Not cached — must be real-time so users see planned maintenance instantly.
        return await _innerClient.GetMaintenanceStatusAsync();
    }

    // ========================================
    // Meeting Places (cached)
    // ========================================

    public async Task<List<MeetingPlaceDto>> GetMeetingPlacesAsync(int serviceClientId)
    {
        // Per-client list key; client 12 gives "MeetingPlaces:Client:12", so each client's list is
        // stored and expires apart from the global list and single places.
        var cacheKey = $"MeetingPlaces:Client:{serviceClientId}";

        // On a hit the stored list is returned with no call to the inner client, until
        // TransactionalDataTTL runs out or a meeting-place write clears the prefix.
        if (_cache.TryGet<List<MeetingPlaceDto>>(cacheKey, out var places))
            return places!;

        var result = await _innerClient.GetMeetingPlacesAsync(serviceClientId);
        // The list is stored whatever it holds, so an empty list is cached too and served until
        // expiry or removal.
        _cache.Set(cacheKey, result, TransactionalDataTTL);
        return result;
    }

    public async Task<List<MeetingPlaceDto>> GetGlobalMeetingPlacesAsync()
    {
        // The global list sits under one fixed key with no id, since this read takes no argument.
        if (_cache.TryGet<List<MeetingPlaceDto>>("MeetingPlaces:Global", out var places))
            return places!;

        var result = await _innerClient.GetGlobalMeetingPlacesAsync();
        _cache.Set("MeetingPlaces:Global", result, TransactionalDataTTL);
        return result;
    }

    // Geocoding — not cached. Each call is a one-off user action (typing an
    // address).
    public Task<List<AddressSuggestionDto>> GeocodeAutocompleteAsync(string query) =>
        _innerClient.GeocodeAutocompleteAsync(query);

    /// <summary>
    /// Like the other pass-throughs, this returns the inner client's task directly without awaiting
    /// it, so any fault surfaces when the caller awaits.
    /// </summary>
    public Task<(decimal? Latitude, decimal? Longitude)> GeocodeResolveAsync(string address) =>
        _innerClient.GeocodeResolveAsync(address);

    public Task<AddressDetailsDto> GeocodeDetailsAsync(string address) =>
        _innerClient.GeocodeDetailsAsync(address);

    public async Task<int> CreateGlobalMeetingPlaceAsync(MeetingPlaceRequest request)
    {
        var id = await _innerClient.CreateGlobalMeetingPlaceAsync(request);
        // Removes every key matching "MeetingPlaces:*", which takes in the per-client lists, the
        // global list and the single-place entries built here, so no meeting-place read serves a
        // copy from before the create.
        _cache.RemoveByPattern("MeetingPlaces:*");
        return id;
    }

    public async Task<MeetingPlaceDto?> GetMeetingPlaceAsync(int id)
    {
        // Single-place key; id 7 gives "MeetingPlaces:7", which shares the prefix with the list
        // keys and so falls under the same pattern removal.
        var cacheKey = $"MeetingPlaces:{id}";

        if (_cache.TryGet<MeetingPlaceDto>(cacheKey, out var place))
            return place;

        var result = await _innerClient.GetMeetingPlaceAsync(id);
        // Only a found place is stored; a null for a missing id is not cached, so each later
        // lookup of that id goes to the inner client again.
        if (result != null)
            _cache.Set(cacheKey, result, TransactionalDataTTL);
        return result;
    }

    public async Task<int> CreateMeetingPlaceAsync(int serviceClientId, MeetingPlaceRequest request)
    {
        var id = await _innerClient.CreateMeetingPlaceAsync(serviceClientId, request);
        // The new place belongs to one client, yet the whole prefix is cleared rather than just
        // that client's list key.
        _cache.RemoveByPattern("MeetingPlaces:*");
        return id;
    }

    public async Task UpdateMeetingPlaceAsync(int id, MeetingPlaceRequest request)
    {
        await _innerClient.UpdateMeetingPlaceAsync(id, request);
        // An update can change the single-place entry and any list holding that place, so every
        // meeting-place key is dropped.
        _cache.RemoveByPattern("MeetingPlaces:*");
    }

    // ========================================
    // Person notes — never cached
    // ========================================

    public Task<PersonNotesDto> GetPersonNotesAsync(int userId) =>
        _innerClient.GetPersonNotesAsync(userId);

    /// <summary>
    /// Person note writes pass through and touch no cache entries, since their reads are not cached
    /// either.
    /// </summary>
    public Task<PersonNoteDto> CreatePersonNoteAsync(int userId, SavePersonNoteRequest request) =>
        _innerClient.CreatePersonNoteAsync(userId, request);

    public Task UpdatePersonNoteAsync(int userId, int noteId, SavePersonNoteRequest request) =>
        _innerClient.UpdatePersonNoteAsync(userId, noteId, request);

    public Task DeletePersonNoteAsync(int userId, int noteId) =>
        _innerClient.DeletePersonNoteAsync(userId, noteId);

    /// <summary>
    /// Revealing an access code reads the live value and stores nothing.
    /// </summary>
    public Task<string> RevealAccessCodeAsync(int placeId, int codeId) =>
        _innerClient.RevealAccessCodeAsync(placeId, codeId);

    public async Task SaveAccessCodesAsync(int placeId, SaveAccessCodesRequest request)
    {
        await _innerClient.SaveAccessCodesAsync(placeId, request);
        // Access codes are saved against a place id, so this clears the whole meeting-place prefix
        // like the other place writes.
        _cache.RemoveByPattern("MeetingPlaces:*");
    }

    public async Task DeleteMeetingPlaceAsync(int id)
    {
        await _innerClient.DeleteMeetingPlaceAsync(id);
        // After a delete the removed place could still sit in a list or single entry, so all
        // meeting-place keys go.
        _cache.RemoveByPattern("MeetingPlaces:*");
    }

    public async Task ReplaceHomeMeetingPlaceAsync(int deleteId, int newHomeId)
    {
        await _innerClient.ReplaceHomeMeetingPlaceAsync(deleteId, newHomeId);
        // Two places change at once, the deleted one and the new home, so the whole prefix is
        // cleared rather than two single keys.
        _cache.RemoveByPattern("MeetingPlaces:*");
    }

    // ========================================
    // Roles - Queries (cached)
    // ========================================

    public async Task<List<RoleUsageDto>> GetRolesWithDetailsAsync()
    {
        // Role keys come from CacheKeys rather than inline strings like the meeting-place keys.
        var cacheKey = CacheKeys.RolesWithDetails;
        if (_cache.TryGet<List<RoleUsageDto>>(cacheKey, out var cached))
            return cached!;

        var result = await _innerClient.GetRolesWithDetailsAsync();
        // Role lists are kept for ReferenceDataTTL, not the TransactionalDataTTL used for meeting
        // places.
        _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    public async Task<RoleDetailDto?> GetRoleDetailsAsync(int roleId)
    {
        // One entry per role id, built by CacheKeys.Role.
        var cacheKey = CacheKeys.Role(roleId);
        if (_cache.TryGet<RoleDetailDto>(cacheKey, out var cached))
            return cached;

        var result = await _innerClient.GetRoleDetailsAsync(roleId);
        // As with single meeting places, a null detail is not stored, so an unknown role id
        // reaches the inner client on every call.
        if (result != null)
            _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    public async Task<List<PermissionGroupDto>> GetPermissionsGroupedAsync()
    {
        var cacheKey = CacheKeys.PermissionsGrouped;
        if (_cache.TryGet<List<PermissionGroupDto>>(cacheKey, out var cached))
            return cached!;

        var result = await _innerClient.GetPermissionsGroupedAsync();
        // Grouped permissions are kept for a fixed 24 hours, set here as a literal rather than
        // through ReferenceDataTTL.
        _cache.Set(cacheKey, result, TimeSpan.FromHours(24));
        return result;
    }

    // ========================================
    // Roles - Commands (invalidate cache)
    // ========================================

    public async Task UpdateRolePermissionsAsync(int roleId, List<string> permissions)
    {
        // The write goes first; if it throws, the removals below never run.
        await _innerClient.UpdateRolePermissionsAsync(roleId, permissions);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
        // This also clears the users pattern, as MoveHoldersAsync does; the other role commands
        // here clear the permissions pattern alone.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
    }

    public async Task DeleteRoleAsync(int roleId)
    {
        await _innerClient.DeleteRoleAsync(roleId);
        // Deleting a role clears the permissions pattern only.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
    }

    public async Task<int> CreateRoleAsync(CreateRoleRequest request)
    {
        var id = await _innerClient.CreateRoleAsync(request);
        // The id is returned only after the removal has run, so a read the caller makes next does
        // not meet entries from before the create that the pattern matches.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
        return id;
    }

    public async Task UpdateRoleAsync(int roleId, UpdateRoleRequest request)
    {
        await _innerClient.UpdateRoleAsync(roleId, request);
        // Same order as the other role commands: inner write, then one permissions-pattern
        // removal.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
    }

    public async Task UpdatePositionReachAsync(int roleId, UpdatePositionReachRequest request)
    {
        await _innerClient.UpdatePositionReachAsync(roleId, request);
        // Position reach edits take the same single permissions-pattern removal as role edits.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
    }

    public async Task UpdatePositionAdministersAsync(int roleId, UpdatePositionAdministersRequest request)
    {
        await _innerClient.UpdatePositionAdministersAsync(roleId, request);
        // Administers edits follow the same path as reach edits above.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
    }

    /// <summary>
    /// Who-sees-what reads pass through uncached; only the save below touches the cache.
    /// </summary>
    public Task<WhoSeesWhatDto> GetWhoSeesWhatAsync() =>
        _innerClient.GetWhoSeesWhatAsync();

    public Task<WhoSeesWhatPersonDto> GetWhoSeesWhatPersonAsync(int userId) =>
        _innerClient.GetWhoSeesWhatPersonAsync(userId);

    /// <summary>
    /// The search defaults to null and is handed to the inner client unchanged.
    /// </summary>
    public Task<WhoSeesWhatPeopleDto> GetWhoSeesWhatPeopleAsync(string? search = null) =>
        _innerClient.GetWhoSeesWhatPeopleAsync(search);

    public async Task SaveWhoSeesWhatAsync(SaveWhoSeesWhatRequest request)
    {
        await _innerClient.SaveWhoSeesWhatAsync(request);
        // Saving who-sees-what clears the permissions pattern after the inner write succeeds.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
    }

    public async Task<RoleDetailDto> CloneRoleAsync(int roleId, CloneRoleRequest request)
    {
        // The cloned role's detail is returned as the inner client gave it; it is not stored under
        // the new role's key.
        var result = await _innerClient.CloneRoleAsync(roleId, request);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
        return result;
    }

    public async Task<MoveHoldersResultDto> MoveHoldersAsync(int roleId, MoveHoldersRequest request)
    {
        var result = await _innerClient.MoveHoldersAsync(roleId, request);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
        // Moving holders clears users entries as well as permissions, and the result is returned
        // only after both removals.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllUsers);
        return result;
    }

    public async Task<List<BundleDto>> GetBundlesAsync()
    {
        var cacheKey = CacheKeys.Bundles;
        // Bundles live under one key, which UpdatePositionKeySetAsync also removes directly.
        if (_cache.TryGet<List<BundleDto>>(cacheKey, out var cached))
            return cached!;

        var result = await _innerClient.GetBundlesAsync();
        // Stored with ReferenceDataTTL like the role lists.
        _cache.Set(cacheKey, result, ReferenceDataTTL);
        return result;
    }

    /// <summary>
    /// Positions are read live on each call.
    /// </summary>
    public Task<List<PositionSummaryDto>> GetPositionsAsync() =>
        _innerClient.GetPositionsAsync();

    /// <summary>
    /// The reference list reads pass through uncached; the only cache entries list edits drop are
    /// the picker copies handled in DropPickerCopy.
    /// </summary>
    public Task<List<ReferenceListDto>> GetReferenceListsAsync() =>
        _innerClient.GetReferenceListsAsync();

    public Task<ReferenceListDetailDto> GetReferenceListAsync(string key) =>
        _innerClient.GetReferenceListAsync(key);

    public async Task<ReferenceListDetailDto> AddReferenceValueAsync(
        string key, AddReferenceValueRequest request)
    {
        var result = await _innerClient.AddReferenceValueAsync(key, request);
        // The picker copy is dropped only after the inner add succeeds; a failed add throws first
        // and leaves it in place.
        DropPickerCopy(key);
        return result;
    }

    public async Task<ReferenceListDetailDto> RenameReferenceValueAsync(
        string key, int id, RenameReferenceValueRequest request)
    {
        var result = await _innerClient.RenameReferenceValueAsync(key, id, request);
        // Rename takes the same path as add: inner write, picker drop, then the fresh detail.
        DropPickerCopy(key);
        return result;
    }

    public async Task<ReferenceListDetailDto> RetireReferenceValueAsync(string key, int id)
    {
        var result = await _innerClient.RetireReferenceValueAsync(key, id);
        // Retire follows the same order as add and rename.
        DropPickerCopy(key);
        return result;
    }

    public async Task<ReferenceListDetailDto> RestoreReferenceValueAsync(string key, int id)
    {
        var result = await _innerClient.RestoreReferenceValueAsync(key, id);
        // Restore follows the same order too, so all four list edits share one invalidation step.
        DropPickerCopy(key);
        return result;
    }

    /// <summary>
    /// A list edit changes the live dropdowns. Drop the copy the picker lookups
    /// cache under their own keys so the new value shows without the wait for
    /// that cache to expire on its own.
    /// </summary>
    private void DropPickerCopy(string key)
    {
        // The key match ignores case, so "Language" or "LANGUAGE" drops the "Languages" entry and
        // "ethnicity" maps to "Ethnicities"; any other list key drops nothing.
        if (string.Equals(key, "language", StringComparison.OrdinalIgnoreCase))
            _cache.Remove(CacheKeys.ReferenceData("Languages"));
        else if (string.Equals(key, "ethnicity", StringComparison.OrdinalIgnoreCase))
            _cache.Remove(CacheKeys.ReferenceData("Ethnicities"));
    }

    // Not cached: a lookup that must be current.
    public Task<IrdHolderDto?> FindIrdHolderAsync(string irdNumber) =>
        _innerClient.FindIrdHolderAsync(irdNumber);

    /// <summary>
    /// The NHI lookup passes through like the IRD one, so every call reaches the inner client.
    /// </summary>
    public Task<NhiHolderDto?> FindNhiHolderAsync(string nhi) =>
        _innerClient.FindNhiHolderAsync(nhi);

    // Not cached here. The detail comes back fresh so the dialog shows what
    // the edit actually left in place.
    public Task<ReferenceListDetailDto> SetReferenceSuccessorAsync(
        string key, int id, SetReferenceSuccessorRequest request) =>
        _innerClient.SetReferenceSuccessorAsync(key, id, request);

    /// <summary>
    /// Returns the inner client's fresh detail after the column write, as the successor call above
    /// does.
    /// </summary>
    public Task<ReferenceListDetailDto> SetReferenceSettingAsync(
        string key, int id, string column, SetReferenceSettingRequest request) =>
        _innerClient.SetReferenceSettingAsync(key, id, column, request);

    // Not cached: small grid, read on the admin page and after each write.
    public Task<ServiceTypeAssessmentsDto> GetServiceTypeAssessmentsAsync() =>
        _innerClient.GetServiceTypeAssessmentsAsync();

    /// <summary>
    /// Each service-type write returns the whole assessment grid from the inner client, so the page
    /// gets the state after the write without a second read.
    /// </summary>
    public Task<ServiceTypeAssessmentsDto> UpdateServiceTypeAssessmentAsync(
        int serviceTypeId, UpdateServiceTypeAssessmentRequest request) =>
        _innerClient.UpdateServiceTypeAssessmentAsync(serviceTypeId, request);

    /// <summary>
    /// The reissue flag is passed through as given.
    /// </summary>
    public Task<ServiceTypeAssessmentsDto> SetServiceTypeReissueAsync(
        int serviceTypeId, bool supersedes) =>
        _innerClient.SetServiceTypeReissueAsync(serviceTypeId, supersedes);

    /// <summary>
    /// The ServicePurchase value is handed on unchanged and nothing is cached.
    /// </summary>
    public Task<ServiceTypeAssessmentsDto> SetServiceTypeHazardAsync(
        int serviceTypeId, ServicePurchase optional) =>
        _innerClient.SetServiceTypeHazardAsync(serviceTypeId, optional);

    // ==============================================================================
    // Position access bundles.
    // Fetched live (never cached), like the rest of the Access screen.
    // ==============================================================================

    public async Task<PositionBundlesDto> GetPositionBundlesAsync(int roleId)
    {
        // Awaited and handed straight on; nothing is read from or written to the cache.
        return await _innerClient.GetPositionBundlesAsync(roleId);
    }

    public async Task<PositionBundlesDto> UpdatePositionBundlesAsync(
        int roleId, UpdatePositionBundlesRequest request)
    {
        // Bundle changes are written first, and the result is held until the removal below has
        // run.
        var result = await _innerClient.UpdatePositionBundlesAsync(roleId, request);
        // Clears the permissions pattern, in line with the other position commands.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
        return result;
    }

    public Task<PermissionEditorDto> GetPermissionEditorAsync() =>
        _innerClient.GetPermissionEditorAsync();

    /// <summary>
    /// Key set changes reach both the permissions entries and the bundle list.
    /// </summary>
    public async Task<KeySetResultDto> UpdatePositionKeySetAsync(
        int roleId, UpdateKeySetRequest request)
    {
        var result = await _innerClient.UpdatePositionKeySetAsync(roleId, request);
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
        // Also removes the bundles entry, so the next GetBundlesAsync call refetches instead of
        // serving its copy until ReferenceDataTTL runs out.
        _cache.Remove(CacheKeys.Bundles);
        return result;
    }

    /// <summary>
    /// Band defaults are keyed by the authority level string and pass through with no cache
    /// removal.
    /// </summary>
    public Task<KeySetResultDto> UpdateBandDefaultsAsync(
        string authorityLevel, UpdateKeySetRequest request) =>
        _innerClient.UpdateBandDefaultsAsync(authorityLevel, request);

    /// <summary>
    /// Passes the permission key through with no cache step.
    /// </summary>
    public Task KeepPermissionWithAdministratorsAsync(string key) =>
        _innerClient.KeepPermissionWithAdministratorsAsync(key);

    /// <summary>
    /// Position holders are read live on each call.
    /// </summary>
    public Task<List<PositionHolderDto>> GetPositionHoldersAsync(int roleId) =>
        _innerClient.GetPositionHoldersAsync(roleId);

    // ==============================================================================
    // Record access - fetched live (never cached).
    // ==============================================================================

    public Task<RecordAccessDto> GetRecordAccessAsync() =>
        _innerClient.GetRecordAccessAsync();

    /// <summary>
    /// The update returns the record access state from the inner client; no cache entry is
    /// involved.
    /// </summary>
    public Task<RecordAccessDto> UpdateRecordAccessAsync(UpdateRecordAccessRequest request) =>
        _innerClient.UpdateRecordAccessAsync(request);

    // ==============================================================================
    // Tiered note gating.
    // Fetched live (never cached), like the record access reads.
    // ==============================================================================

    public Task<NoteTiersDto> GetNoteTiersAsync() =>
        _innerClient.GetNoteTiersAsync();

    /// <summary>
    /// Note tier updates return the fresh tiers from the inner client.
    /// </summary>
    public Task<NoteTiersDto> UpdateNoteTiersAsync(UpdateNoteTiersRequest request) =>
        _innerClient.UpdateNoteTiersAsync(request);

    // ==============================================================================
    // Tiered sign-off thresholds.
    // Fetched live (never cached), like the record / note tier screens.
    // ==============================================================================

    public Task<ApprovalTiersDto> GetApprovalTiersAsync() =>
        _innerClient.GetApprovalTiersAsync();

    /// <summary>
    /// Approval tier updates likewise return fresh state, read and write both uncached.
    /// </summary>
    public Task<ApprovalTiersDto> UpdateApprovalTiersAsync(UpdateApprovalTiersRequest request) =>
        _innerClient.UpdateApprovalTiersAsync(request);

    // ==============================================================================
    // Alert switches and choosers - fetched live (never cached), like the record
    // access screens.
    // ==============================================================================

    public Task<AlertSwitchBoardDto> GetAlertSwitchesAsync() =>
        _innerClient.GetAlertSwitchesAsync();

    /// <summary>
    /// The kind string and user id go to the inner client unchanged.
    /// </summary>
    public Task<AlertWhereDto> GetAlertWhereAsync(string kind, int userId) =>
        _innerClient.GetAlertWhereAsync(kind, userId);

    /// <summary>
    /// Returns the switch board as the inner client reports it after the update.
    /// </summary>
    public Task<AlertSwitchBoardDto> UpdateAlertSwitchesAsync(UpdateAlertSwitchesRequest request) =>
        _innerClient.UpdateAlertSwitchesAsync(request);

    /// <summary>
    /// The current user's switches are read live, with no key, on each call.
    /// </summary>
    public Task<MyAlertSwitchesDto> GetMyAlertSwitchesAsync() =>
        _innerClient.GetMyAlertSwitchesAsync();

    // ==============================================================================
    // Record access - per-person trail and active requests (never cached).
    // ==============================================================================

    public Task<ProfileRecordAccessDto> GetProfileRecordAccessAsync(int userId) =>
        _innerClient.GetProfileRecordAccessAsync(userId);

    /// <summary>
    /// Sending a request returns that person's refreshed access record from the inner client.
    /// </summary>
    public Task<ProfileRecordAccessDto> SendAccessRequestAsync(
        int userId, SendAccessRequestRequest request) =>
        _innerClient.SendAccessRequestAsync(userId, request);

    /// <summary>
    /// The reason text is passed through as given and the refreshed record comes back.
    /// </summary>
    public Task<ProfileRecordAccessDto> GiveAccessReasonAsync(int userId, string reason) =>
        _innerClient.GiveAccessReasonAsync(userId, reason);

    /// <summary>
    /// Withdraw takes only the request id and returns no data.
    /// </summary>
    public Task WithdrawAccessRequestAsync(int requestId) =>
        _innerClient.WithdrawAccessRequestAsync(requestId);

    /// <summary>
    /// Giving back access also works by request id alone.
    /// </summary>
    public Task GiveBackAccessAsync(int requestId) =>
        _innerClient.GiveBackAccessAsync(requestId);

    /// <summary>
    /// The request queue is read live on each call.
    /// </summary>
    public Task<AccessRequestQueueDto> GetAccessRequestQueueAsync() =>
        _innerClient.GetAccessRequestQueueAsync();

    /// <summary>
    /// The decision request goes to the inner client unchanged.
    /// </summary>
    public Task DecideAccessRequestAsync(int requestId, DecideAccessRequestRequest request) =>
        _innerClient.DecideAccessRequestAsync(requestId, request);

    /// <summary>
    /// Ending a request works by request id alone, like withdraw.
    /// </summary>
    public Task EndAccessRequestAsync(int requestId) =>
        _innerClient.EndAccessRequestAsync(requestId);

    /// <summary>
    /// Access request settings are read live.
    /// </summary>
    public Task<AccessRequestSettingsDto> GetAccessRequestSettingsAsync() =>
        _innerClient.GetAccessRequestSettingsAsync();

    /// <summary>
    /// The update returns the settings as the inner client reports them afterwards.
    /// </summary>
    public Task<AccessRequestSettingsDto> UpdateAccessRequestSettingsAsync(
        UpdateAccessRequestSettingsRequest request) =>
        _innerClient.UpdateAccessRequestSettingsAsync(request);

    // ==============================================================================
    // Plan review settings — server-driven policy, never cached (must be live)
    // ==============================================================================

    public Task<PlanReviewSettingsDto> GetPlanReviewSettingsAsync() =>
        _innerClient.GetPlanReviewSettingsAsync();

    /// <summary>
    /// Review settings updates pass through and return the fresh settings.
    /// </summary>
    public Task<PlanReviewSettingsDto> UpdatePlanReviewSettingsAsync(UpdatePlanReviewSettingsRequest request) =>
        _innerClient.UpdatePlanReviewSettingsAsync(request);

    // Alert settings are server-driven and live — never cached.
    public Task<PlanAlertSettingsDto> GetPlanAlertSettingsAsync() =>
        _innerClient.GetPlanAlertSettingsAsync();

    /// <summary>
    /// Alert settings updates return fresh settings, with no cache step.
    /// </summary>
    public Task<PlanAlertSettingsDto> UpdatePlanAlertSettingsAsync(UpdatePlanAlertSettingsRequest request) =>
        _innerClient.UpdatePlanAlertSettingsAsync(request);

    /// <summary>
    /// Writes a plan review alert dismissal down to the server.
    /// </summary>
    public Task DismissPlanAlertAsync(int clientId, DismissPlanAlertRequest request) =>
        _innerClient.DismissPlanAlertAsync(clientId, request);

    // ==============================================================================
    // Plan review queue
    // ==============================================================================

    public Task<JournalReviewQueueDto> GetJournalReviewQueueAsync() =>
        Shared("journal-review", _innerClient.GetJournalReviewQueueAsync);

    /// <summary>
    /// The single journal detail is fetched directly, unlike the queue read above that goes through
    /// Shared; a null passes back to the caller as is.
    /// </summary>
    public Task<JournalReviewDetailDto?> GetJournalReviewDetailAsync(int journalId) =>
        _innerClient.GetJournalReviewDetailAsync(journalId);

    /// <summary>
    /// releaseHeld defaults to false; the id collection is passed as given, and no cache removal
    /// happens here.
    /// </summary>
    public Task<JournalDecisionResultDto> ApproveJournalsAsync(
        IReadOnlyCollection<int> journalIds, bool releaseHeld = false) =>
        _innerClient.ApproveJournalsAsync(journalIds, releaseHeld);

    /// <summary>
    /// The return note and releaseHeld flag go to the inner client unchanged.
    /// </summary>
    public Task ReturnJournalAsync(int journalId, string note, bool releaseHeld = false) =>
        _innerClient.ReturnJournalAsync(journalId, note, releaseHeld);

    /// <summary>
    /// The pin flag sets or clears the pin; nothing cached is touched.
    /// </summary>
    public Task PinJournalAsync(int journalId, bool pinned) =>
        _innerClient.PinJournalAsync(journalId, pinned);

    /// <summary>
    /// Note pins pass through the same way as journal pins.
    /// </summary>
    public Task PinNoteAsync(int noteId, bool pinned) =>
        _innerClient.PinNoteAsync(noteId, pinned);

    /// <summary>
    /// Undo returns the same result shape as approve.
    /// </summary>
    public Task<JournalDecisionResultDto> UndoJournalDecisionAsync(
        IReadOnlyCollection<int> journalIds) =>
        _innerClient.UndoJournalDecisionAsync(journalIds);

    // ==============================================================================
    // Caseload feed
    // ==============================================================================

    public Task<CaseloadFeedDto> GetCaseloadFeedAsync() =>
        Shared("caseload-feed", _innerClient.GetCaseloadFeedAsync);

    /// <summary>
    /// The pins read goes through Shared under its own key, separate from the feed's.
    /// </summary>
    public Task<CaseloadPinsDto> GetCaseloadPinsAsync() =>
        Shared("caseload-pins", _innerClient.GetCaseloadPinsAsync);

    /// <summary>
    /// A single caseload journal is fetched directly; a null passes back as is.
    /// </summary>
    public Task<JournalReviewDetailDto?> GetCaseloadJournalAsync(int journalId) =>
        _innerClient.GetCaseloadJournalAsync(journalId);

    // ==============================================================================
    // SM dashboard snapshot — shared like the feed
    // ==============================================================================

    public Task<SmDashboardDto> GetSmDashboardAsync() =>
        Shared("sm-dashboard", _innerClient.GetSmDashboardAsync);

    // ==============================================================================
    // Organisation settings: missing file records
    // ==============================================================================

    public Task<MissingRecordsDto> GetMissingRecordsAsync() =>
        _innerClient.GetMissingRecordsAsync();

    /// <summary>
    /// Required record settings are read live.
    /// </summary>
    public Task<RequiredRecordSettingsDto> GetRequiredRecordSettingsAsync() =>
        _innerClient.GetRequiredRecordSettingsAsync();

    /// <summary>
    /// The update returns the settings from the inner client with no cache step.
    /// </summary>
    public Task<RequiredRecordSettingsDto> UpdateRequiredRecordSettingsAsync(
        UpdateRequiredRecordSettingsRequest request) =>
        _innerClient.UpdateRequiredRecordSettingsAsync(request);

    /// <summary>
    /// Coming-up settings are read live, like the required record settings.
    /// </summary>
    public Task<ComingUpSettingsDto> GetComingUpSettingsAsync() =>
        _innerClient.GetComingUpSettingsAsync();

    /// <summary>
    /// Returns the updated settings as the inner client reports them.
    /// </summary>
    public Task<ComingUpSettingsDto> UpdateComingUpSettingsAsync(
        UpdateComingUpSettingsRequest request) =>
        _innerClient.UpdateComingUpSettingsAsync(request);

    // Not cached: a stale cover board is exactly the failure this page exists
    // to stop. Reads pass through to the inner client.
    public Task<LeaveCoverBoardDto> GetLeaveCoverBoardAsync() =>
        _innerClient.GetLeaveCoverBoardAsync();

    /// <summary>
    /// managerUserId may be null and is passed with the date range unchanged.
    /// </summary>
    public Task<LeaveCoverAskOptionsDto> GetLeaveCoverAskOptionsAsync(
        int? managerUserId, DateTime from, DateTime to) =>
        _innerClient.GetLeaveCoverAskOptionsAsync(managerUserId, from, to);
}
